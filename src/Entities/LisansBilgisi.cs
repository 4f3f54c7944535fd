using System;
using System.Collections.Generic;

namespace PdfOptimizer.Entities
{
    /// <summary>
    /// Lisans bilgisi entity sınıfı
    /// </summary>
    public class LisansBilgisi
    {
        /// <summary>
        /// Lisans anahtarı
        /// </summary>
        public string LisansAnahtari { get; set; }

        /// <summary>
        /// Donanım ID'si
        /// </summary>
        public string HardwareId { get; set; }

        /// <summary>
        /// Lisans oluşturulduğundaki donanım bileşenleri
        /// </summary>
        public Dictionary<string, string> HardwareComponents { get; set; }

        /// <summary>
        /// Lisans aktivasyon tarihi
        /// </summary>
        public DateTime AktivasyonTarihi { get; set; }

        /// <summary>
        /// Lisansın son kullanma tarihi
        /// </summary>
        public DateTime SonKullanmaTarihi { get; set; }

        /// <summary>
        /// Lisansın son kontrol tarihi
        /// </summary>
        public DateTime SonKontrolTarihi { get; set; }

        /// <summary>
        /// Lisansı alan firmanın adı
        /// </summary>
        public string FirmaAdi { get; set; }

        /// <summary>
        /// Lisansı alan kişinin adı
        /// </summary>
        public string KullaniciAdi { get; set; }

        /// <summary>
        /// Lisansın aktif olup olmadığı
        /// </summary>
        public bool AktifMi { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public LisansBilgisi()
        {
            // Every string and the dictionary start non-null, so serializing a fresh object writes
            // empty fields, not "null" text.
            LisansAnahtari = string.Empty;
            HardwareId = string.Empty;
            HardwareComponents = new Dictionary<string, string>();
            AktivasyonTarihi = DateTime.MinValue;
            SonKullanmaTarihi = DateTime.MinValue;
            SonKontrolTarihi = DateTime.MinValue;
            FirmaAdi = string.Empty;
            KullaniciAdi = string.Empty;
            AktifMi = false;
        }

        /// <summary>
        /// Lisansın geçerli olup olmadığını kontrol eder
        /// </summary>
        public bool GecerliMi()
        {
            if (!AktifMi)
                return false;

            if (string.IsNullOrEmpty(LisansAnahtari))
                return false;

            // Son kontrol tarihi anlamlıysa kontrol et
            if (SonKontrolTarihi != DateTime.MinValue && DateTime.Now < SonKontrolTarihi.AddHours(-1))
            {
                // Sistem saati geri alınmış: zaman manipülasyonu şüphesi
                return false;
            }

            // The license is still valid at the exact expiry instant and fails only once Now is
            // past it.
            return !(SonKullanmaTarihi < DateTime.Now);
        }

        /// <summary>
        /// Lisansın kalan gün sayısını hesaplar
        /// </summary>
        public int KalanGun()
        {
            if (DateTime.Now > SonKullanmaTarihi)
                return 0;

            // TimeSpan.Days truncates, so 1 day 23 hours left reports 1. Under 24 hours left
            // reports 0 while GecerliMi still returns true.
            return (SonKullanmaTarihi - DateTime.Now).Days;
        }
    }
}
