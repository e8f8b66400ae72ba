/*
 * Registers the runtime license keys for the chart and Syncfusion controls, then on startup
 * installs a process-wide handler that reports unhandled exceptions in a message box. It also
 * makes the app shut down when its main window closes, and sets the language for all WPF elements
 * to the current culture. Any exception thrown while starting is shown to the user instead of
 * crashing the app.
 */
using Syncfusion.Licensing;
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Markup;
using SciChart.Charting.Visuals;

namespace AnalyzerMain
{
    /// <summary>
    /// Main application. Creates and launches the windows.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The constructor runs before OnStartup and before any window exists, so the licenses are
        /// registered before the first chart or Syncfusion control is built.
        /// </summary>
        public App()
        {
            // SciCharts license key 
            SciChartSurface.SetRuntimeLicenseKey("<SCICHART_LICENSE_KEY>");

            SyncfusionLicenseProvider.RegisterLicense("<SYNCFUSION_LICENSE_KEY_1>");
            SyncfusionLicenseProvider.RegisterLicense("<SYNCFUSION_LICENSE_KEY_2>");
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // The handler is attached before base.OnStartup, so it covers exceptions from any code
            // that runs during or after startup.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledExceptionEventHandler);
            Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;

            try
            {
                // WPF formats bound numbers and dates as en-US unless Language is set. Overriding
                // the metadata for FrameworkElement makes every element default to the user's
                // culture instead.
                FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));

                // base.OnStartup raises the Startup event, so exceptions from Startup handlers end
                // up in the catch blocks below.
                base.OnStartup(e);
            }
            catch (FileNotFoundException exc)
            {
                MessageBox.Show("File not found at startup: " + exc.Message);
            }
            catch (Exception exc)
            {
                MessageBox.Show("Problem at startup: " + exc.Message);
            }
        }

        private static void UnhandledExceptionEventHandler(object sender, UnhandledExceptionEventArgs e)
        {
            // The handler only reports the error. The exception is still unhandled, so the runtime
            // goes on to end the process after the box closes.
            Exception exc = e.ExceptionObject as Exception;
            MessageBox.Show("Error: " + exc.Message, "Unhandled Thread Exception", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
