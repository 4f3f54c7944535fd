/*
 * Sets up application-wide crash handling and start/exit logging. After the base startup runs, it
 * attaches handlers for exceptions on any thread and on the UI dispatcher. Each handler writes a
 * crash report through Logger and shows the exception message in a message box.
 */
using System;
using System.Windows;
using PdfOptimizer.Helpers;

namespace PdfOptimizer
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            
            // This handler sees exceptions from any thread. The runtime still ends the process
            // afterwards, because this event offers no way to mark an exception as handled.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            DispatcherUnhandledException += App_DispatcherUnhandledException;
            
            Logger.Info("PDF Optimizer başlatıldı");
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object. A thrown value that is not an Exception is
            // neither logged nor shown.
            var exception = e.ExceptionObject as Exception;
            if (exception != null)
            {
                Logger.CrashReport(exception, "İşlenmeyen uygulama hatası");
                MessageBox.Show(
                    "Kritik bir hata oluştu:\n" + exception.Message + "\n\nHata raporu kaydedildi.",
                    "Kritik Hata",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error
                );
            }
        }

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            Logger.CrashReport(e.Exception, "İşlenmeyen UI hatası");
            MessageBox.Show(
                "Bir hata oluştu:\n" + e.Exception.Message + "\n\nHata raporu kaydedildi.",
                "Hata",
                MessageBoxButton.OK,
                MessageBoxImage.Error
            );
            // Marking the exception handled keeps the application running after a UI-thread error
            // instead of shutting it down.
            e.Handled = true;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Logger.Info("PDF Optimizer kapatıldı");
            base.OnExit(e);
        }
    }
}
