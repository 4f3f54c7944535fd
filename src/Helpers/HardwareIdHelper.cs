using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace PdfOptimizer.Helpers
{
    /// <summary>
    /// Bilgisayarın donanım bileşenlerini okuyan ve Hardware ID üreten helper sınıfı
    /// </summary>
    public static class HardwareIdHelper
    {
        // Okunamayan bileşenin değeri (WMI yoksa veya değer boşsa)
        private const string UNKNOWN = "Unknown";

        /// <summary>
        /// Donanım bileşenlerini döndürür: BIOS, CPU, HDD, MAC, Mainboard, OS
        /// </summary>
        public static Dictionary<string, string> GetAllHardwareComponents()
        {
            return new Dictionary<string, string>
            {
                { "BIOS", WmiOku("Win32_BIOS", "SerialNumber") },
                { "CPU", WmiOku("Win32_Processor", "ProcessorId") },
                { "HDD", WmiOku("Win32_DiskDrive", "SerialNumber") },
                { "MAC", MacOku() },
                { "Mainboard", WmiOku("Win32_BaseBoard", "SerialNumber") },
                { "OS", WmiOku("Win32_OperatingSystem", "SerialNumber") }
            };
        }

        /// <summary>
        /// Donanım bileşenlerinden 16 haneli kısa Hardware ID üretir
        /// </summary>
        public static string GetHardwareId()
        {
            // Lisans penceresinin kopyaladığı format: anahtara göre sıralı Key=Value;...
            string components = string.Join(";", GetAllHardwareComponents().OrderBy(x => x.Key).Select(x => $"{x.Key}={x.Value}"));
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(components));
                return Convert.ToHexString(hash).Substring(0, 16);
            }
        }

        /// <summary>
        /// Hardware ID'yi dörtlü gruplar halinde döndürür (XXXX-XXXX-XXXX-XXXX)
        /// </summary>
        public static string GetFormattedHardwareId()
        {
            string id = GetHardwareId();
            return string.Join("-", Enumerable.Range(0, id.Length / 4).Select(i => id.Substring(i * 4, 4)));
        }

        private static string WmiOku(string wmiClass, string property)
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher($"SELECT {property} FROM {wmiClass}"))
                {
                    // Birden fazla kayıt varsa (örneğin diskler) ilki alınır
                    foreach (ManagementBaseObject obj in searcher.Get())
                    {
                        string value = obj[property]?.ToString().Trim();
                        return string.IsNullOrEmpty(value) ? UNKNOWN : value;
                    }
                }
            }
            catch
            {
                // WMI yok (Windows dışı) veya okunamadı
            }

            return UNKNOWN;
        }

        private static string MacOku()
        {
            try
            {
                NetworkInterface nic = NetworkInterface.GetAllNetworkInterfaces()
                    .FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
                string mac = nic?.GetPhysicalAddress().ToString();
                if (!string.IsNullOrEmpty(mac))
                    return mac;
            }
            catch
            {
                // Ağ arabirimleri okunamadı
            }

            return UNKNOWN;
        }
    }
}
