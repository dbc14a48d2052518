using System;
using System.Windows;
using MediaController.ViewModels;
using MediaController.Views;
using MediaController.Utils;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MediaController
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
            : base()
        {
            // Runs before startup so that a second launch is handled before any window is created.
            WpfSingleInstance.Make("MediaController", this);
        }

        private void OnStartup(object sender, StartupEventArgs e)
        {
            //** Make sure labels and buttons don't have the dotted focus box!
            FrameworkElement.FocusVisualStyleProperty.OverrideMetadata(
                typeof(ContentControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

            Application.Current.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(Current_DispatcherUnhandledException);

            // Shares the application resources with ResourceDictionaryUtil before any view is
            // built.
            ResourceDictionaryUtil.Resources = base.Resources;

            MainView view = new MainView();
            MainViewModel mainViewModel = new MainViewModel();
            // Set the View model for the main view
            view.DataContext = mainViewModel;

            view.Show();
        }

        private void OnExit(object sender, ExitEventArgs e)
        {
            UserSettings.Instance.SaveSettings();
        }

        void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                // MainWindow can be null if the failure happens before the main view is shown.
                MainViewModel mainViewModel = Current.MainWindow.DataContext as MainViewModel;
                if (mainViewModel != null)
                {
                    mainViewModel.SetError(e.Exception);
                    // Marked handled once the main view reports it, so it does not end the
                    // application.
                    e.Handled = true;
                }
            }
            catch(Exception ex)
            {
                FileLogger.Instance.Log(LogLevel.Critical, ex);
            }
            // An exception that could not be reported is logged and ends the application.
            if (!e.Handled)
                FileLogger.Instance.Log(LogLevel.Critical, e.Exception);
        }
    }
}
