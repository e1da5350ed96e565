using System;
using System.Windows;

namespace AcsCompatibilityTestTool
{
    /// <summary>
    /// The main window: shows the wizard of its view model, and tells the wizard when it is
    /// shown and when the window is closed.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ((IMainWindowViewModel)DataContext).WizardControlViewModel.OnLoaded();
        }

        private void OnClosed(object sender, EventArgs e)
        {
            ((IMainWindowViewModel)DataContext).WizardControlViewModel.OnUnloaded();
        }
    }
}
