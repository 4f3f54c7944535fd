using System;
using System.IO;
using System.Text;

namespace PdfOptimizer.Helpers
{
    /// <summary>
    /// Uygulama günlüklerini ve hata raporlarını yazan helper sınıfı
    /// Dosyalar uygulama klasöründeki Logs klasörüne yazılır
    /// </summary>
    public static class Logger
    {
        private static readonly object _kilit = new object();

        // Logs klasörü uygulama klasöründe (lisans dosyası gibi)
        private static string LogDirectory
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs"); }
        }

        /// <summary>
        /// Bilgi satırı yazar
        /// </summary>
        public static void Info(string message)
        {
            Yaz("INFO", message);
        }

        /// <summary>
        /// Uyarı satırı yazar
        /// </summary>
        public static void Warning(string message)
        {
            Yaz("WARNING", message);
        }

        /// <summary>
        /// Hata satırı yazar; istisnanın türü, mesajı ve yığın izi eklenir
        /// </summary>
        public static void Error(string message, Exception ex)
        {
            Yaz("ERROR", ex == null ? message : message + Environment.NewLine + ex.GetType().FullName + ": " + ex.Message + Environment.NewLine + ex.StackTrace);
        }

        /// <summary>
        /// Ayrı bir hata raporu dosyası yazar: Logs/yyyyMMddHHmmssff.log
        /// </summary>
        public static void CrashReport(Exception ex, string context)
        {
            DateTime now = DateTime.Now;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Hata raporu - " + now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            sb.AppendLine("Bağlam: " + context);
            // ToString iç istisnaları ve yığın izlerini de içerir
            sb.AppendLine(ex == null ? string.Empty : ex.ToString());

            DosyayaEkle(string.Format("{0:yyyyMMddHHmmssff}.log", now), sb.ToString());
        }

        private static void Yaz(string level, string message)
        {
            DateTime now = DateTime.Now;
            DosyayaEkle(string.Format("{0:yyyyMMdd}.log", now),
                string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", now, level, message, Environment.NewLine));
        }

        private static void DosyayaEkle(string fileName, string text)
        {
            // İş parçacıkları (Task.Run) ve UI aynı anda yazabilir
            lock (_kilit)
            {
                try
                {
                    Directory.CreateDirectory(LogDirectory);
                    File.AppendAllText(Path.Combine(LogDirectory, fileName), text);
                }
                catch
                {
                    // Günlük yazılamadı - işlem bozulmasın
                }
            }
        }
    }
}
