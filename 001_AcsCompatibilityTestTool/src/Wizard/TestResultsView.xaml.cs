using System.Windows.Controls;

namespace AcsCompatibilityTestTool.Wizard
{
    /// <summary>
    /// The results page: the summary, the device information and one row per test.
    /// </summary>
    public partial class TestResultsView : UserControl
    {
        public TestResultsView()
        {
            InitializeComponent();
        }
    }
}
