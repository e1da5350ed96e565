using System.Windows.Controls;

namespace AcsCompatibilityTestTool.Wizard
{
    /// <summary>
    /// The page shown while the tests run.
    /// </summary>
    public partial class ExecutingTestsView : UserControl
    {
        public ExecutingTestsView()
        {
            InitializeComponent();
        }
    }
}
