using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace PdfOptimizer.Helpers
{
    /// <summary>
    /// Lisans anahtarını doğrulayan helper sınıfı
    /// Anahtar biçimi: Base64(PAYLOAD).Base64(İMZA)
    /// PAYLOAD: "yyyy-MM-dd|BIOS=...;CPU=...;HDD=...;MAC=...;Mainboard=...;OS=..." (UTF-8)
    /// İMZA: PAYLOAD'ın satıcının özel anahtarıyla ECDSA P-256 / SHA-256 imzası (IEEE P1363, r||s)
    /// </summary>
    public static class CryptoHelper
    {
        // Satıcının açık anahtarı (SubjectPublicKeyInfo, Base64). Özel anahtar yalnızca satıcıdadır.
        private const string PUBLIC_KEY = "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEwLvszGyuCL8WGNkg/mdYlW6I/Sw7EH7CUuseJ8HU90FtEnUyP3/q941ejaskME+ozVJroS/GacZ6w3UV4hXsrA==";

        // Her karşılaştırmada 6 bileşenden en az bu kadarı tutmalı
        private const int MIN_MATCHING_COMPONENTS = 4;

        /// <summary>
        /// Lisans anahtarını doğrular: imza, son kullanma tarihi ve donanım bileşenleri
        /// storedComponents null veya boşsa yalnızca mevcut bileşenler karşılaştırılır
        /// </summary>
        public static bool ValidateLicenseKey(string licenseKey, Dictionary<string, string> storedComponents, Dictionary<string, string> currentComponents, out DateTime expiryDate)
        {
            expiryDate = DateTime.MinValue;

            try
            {
                string[] keyParts = licenseKey.Split('.');
                if (keyParts.Length != 2)
                    return false;

                byte[] payload = Convert.FromBase64String(keyParts[0]);
                byte[] signature = Convert.FromBase64String(keyParts[1]);

                using (ECDsa ecdsa = ECDsa.Create())
                {
                    ecdsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(PUBLIC_KEY), out _);
                    if (!ecdsa.VerifyData(payload, signature, HashAlgorithmName.SHA256))
                        return false;
                }

                string[] payloadParts = Encoding.UTF8.GetString(payload).Split('|');
                if (payloadParts.Length != 2)
                    return false;

                // Lisans, son kullanma gününün sonuna kadar geçerlidir
                DateTime expiry = DateTime.ParseExact(payloadParts[0], "yyyy-MM-dd", CultureInfo.InvariantCulture).AddDays(1).AddTicks(-1);
                Dictionary<string, string> keyComponents = payloadParts[1].Split(';')
                    .Select(x => x.Split('=', 2))
                    .Where(x => x.Length == 2)
                    .ToDictionary(x => x[0], x => x[1]);

                expiryDate = expiry;
                if (expiry < DateTime.Now)
                    return false;

                if (!BilesenlerUyumlu(keyComponents, currentComponents))
                    return false;

                // Kayıtlı bileşenler: aktivasyonda null, eski (8 alanlı) kayıtta boş
                if (storedComponents != null && storedComponents.Count > 0 && !BilesenlerUyumlu(keyComponents, storedComponents))
                    return false;

                return true;
            }
            catch
            {
                // Bozuk anahtar (Base64, tarih, tekrarlı bileşen vb.)
                return false;
            }
        }

        private static bool BilesenlerUyumlu(Dictionary<string, string> keyComponents, Dictionary<string, string> components)
        {
            int matching = keyComponents.Count(x => components.TryGetValue(x.Key, out string value) && value == x.Value);
            return matching >= MIN_MATCHING_COMPONENTS;
        }
    }
}
