/*
 * Writes a crash report with an inner exception and checks that one new report file holds the
 * context and both messages.
 */
using System;
using System.IO;
using System.Linq;
using PdfOptimizer.Helpers;
using Xunit;

namespace PdfOptimizer.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void CrashReport_WritesReportWithContextAndMessage()
        {
            string logs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
            DateTime before = DateTime.Now.AddSeconds(-1);

            Logger.CrashReport(new InvalidOperationException("dosya bozuk", new IOException("iç hata")), "Birleştirme Task hatası");

            // Sixteen '?' match only yyyyMMddHHmmssff report names, not eight-digit daily logs;
            // the one-second margin and Single require exactly one new matching report.
            string report = Directory.GetFiles(logs, "????????????????.log")
                .Where(f => File.GetLastWriteTime(f) >= before)
                .Select(File.ReadAllText)
                .Single(t => t.Contains("Birleştirme Task hatası"));
            Assert.Contains("dosya bozuk", report);
            Assert.Contains("iç hata", report);
        }
    }
}
