using System.Windows;
using System.Windows.Controls;

namespace AcsCompatibilityTestTool.Wizard
{
    /// <summary>
    /// The setup page. A PasswordBox's password cannot be bound, so it is copied between the box
    /// and the view model here.
    /// </summary>
    public partial class TestSetupView : UserControl
    {
        public TestSetupView()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            PasswordBox.Password = ((TestSetupViewModel)DataContext).Password ?? string.Empty;
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            ((TestSetupViewModel)DataContext).Password = PasswordBox.Password;
        }
    }
}
