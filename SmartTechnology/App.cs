/*
 * Boots the WPF application: Main creates the App, registers the unhandled-exception handler and
 * the startup window through InitializeComponent, then runs the message loop. An exception that
 * escapes the dispatcher shuts the app down, either after a message box or silently.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;

namespace SmartTechnology
{
    public class App : System.Windows.Application
    {

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {                      
            //shutdown the dispatcher if not already done
            System.Windows.Threading.Dispatcher dispatcher = sender as System.Windows.Threading.Dispatcher;

            // Exception.ToString includes inner exceptions and stack traces, so the marker can
            // appear anywhere in the chain. Matching exceptions skip the message box, and only
            // they are marked handled.
            if (!e.Exception.ToString().Contains("SilentlyShutDown"))
            {
                string error_message = "You can reoprt this error by emailing the text below to http://support.vendor.example/Tickets/Submit\n\n\n\nException\n" + e.Exception.Message + "\n\nInnterException\n" + e.Exception.InnerException;
                MessageBox.Show(error_message, string.Format(string.Empty, string.Empty), MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
            else
            {
                e.Handled = true;
            }

            // Shutdown is queued in both branches whenever the sender is a Dispatcher, so an
            // unhandled dispatcher exception always ends the app.
            if( dispatcher != null )
                dispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);          
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        public void InitializeComponent()
        {
            DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(Application_DispatcherUnhandledException);
            StartupUri = new System.Uri("MainWindow.xaml", System.UriKind.Relative);
        }
        

        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCode()]
        public static void Main()
        {
            App app = new SmartTechnology.App();
            app.InitializeComponent();

            app.Run();
        }

    }
}
