/*
 * Startup initializes the shared global services through InitTools and then shows the
 * configuration window. Unhandled UI-thread exceptions are logged locally and remotely, shown in a
 * dialog, and then left unhandled.
 */
using System;
using System.Windows;
using CoreLibrary.Log;
using GlobalInst = CoreLibrary.GlobalInst;

namespace Configurer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            InitTools.Init();
            var conf = new ConfigWindow(false, false);
            conf.Show();
        }

        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            var ex = e.Exception;
            var exceptStr = Logger.TransformException(ex, "");
            GlobalInst.Logger.LogMsg(exceptStr, true, LogLevel.Error);
            GlobalInst.RemoteLog.LogException(ex, false, "");
            MessageBox.Show(exceptStr, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            System.Threading.Thread.Sleep(3000);
            // Leaving Handled false lets WPF's default handling continue after logging, so the
            // application still terminates.
            e.Handled = false;
        }
    }
}
