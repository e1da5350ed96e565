using System.Windows;
using System.Windows.Controls;

namespace AcsCompatibilityTestTool.Wizard
{
    /// <summary>
    /// The wizard: the current page's view (chosen by its view model's type), its warning and the
    /// wizard's buttons.
    /// </summary>
    public partial class CttWizardControl : UserControl
    {
        public CttWizardControl()
        {
            InitializeComponent();
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this)?.Close();
        }
    }
}
