/*
 * Keeps one license record in two stores, an HKLM registry value and a license.lic file in a DLL
 * folder under the application base directory, and checks it against the current hardware.
 * LisansAktiveEt validates a new key, builds the record and writes it to both stores.
 * LisansDurumuKontrolEt reads the registry first and falls back to the file, revalidates the key
 * and, on success, writes the refreshed record back. Both stores share one pipe-separated text
 * format, encoded as Base64, produced by SerializeLisansBilgisi and read back by
 * ParseLisansBilgisi. Failures in the private helpers are caught and turned into an empty record
 * or a false result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using PdfOptimizer.Entities;

namespace PdfOptimizer.Helpers
{
    /// <summary>
    /// Lisans yönetimi işlemlerini yapan helper sınıfı
    /// Registry ve yerel dosya üzerinden lisans bilgilerini saklar ve kontrol eder
    /// </summary>
    public static class LisansManager
    {
        /// <summary>
        /// Relative path of the key under HKEY_LOCAL_MACHINE used by reading, writing and deleting;
        /// the license record is stored in its LicenseData value.
        /// </summary>
        private const string REGISTRY_KEY = @"SOFTWARE\MelnoVio\PdfOptimizer";
        private const string LICENSE_FILE = "license.lic";
        
        // DLL klasöründe lisans dosyası
        private static string LicenseFilePath
        {
            // Computed on every access, e.g. BaseDirectory\DLL\license.lic; the DLL folder is
            // created on demand by DosyayaKaydet.
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DLL", LICENSE_FILE); }
        }

        /// <summary>
        /// Lisans durumunu kontrol eder
        /// Registry'den okur, yoksa dosyadan okur
        /// </summary>
        public static LisansBilgisi LisansDurumuKontrolEt()
        {
            // RegistryOku always returns a record, so this initial value is replaced before it can
            // be returned.
            LisansBilgisi lisans = new LisansBilgisi();

            try
            {
                // 1. Registry'den oku
                lisans = RegistryOku();

                // 2. Registry'de yoksa dosyadan oku
                if (string.IsNullOrEmpty(lisans.LisansAnahtari))
                {
                    // The file is used only when the registry gives no key; the two sources are
                    // never merged field by field.
                    lisans = DosyadanOku();
                }

                // 3. Lisans anahtarı varsa doğrula
                if (!string.IsNullOrEmpty(lisans.LisansAnahtari))
                {
                    // Donanım bileşenlerini kontrol et
                    Dictionary<string, string> currentComponents = HardwareIdHelper.GetAllHardwareComponents();
                    DateTime expiryDate;
                    // Passes the components saved with the record (empty for old 8-field records)
                    // together with the current ones, and receives the expiry date taken from the
                    // key.
                    bool isValid = CryptoHelper.ValidateLicenseKey(
                        lisans.LisansAnahtari, 
                        lisans.HardwareComponents, // Lisans oluşturulduğundaki donanım bileşenleri
                        currentComponents, // Mevcut donanım bileşenleri
                        out expiryDate);

                    if (isValid)
                    {
                        lisans.AktifMi = true;
                        // The expiry comes from the key, not from the stored field, so the stored
                        // date is replaced on each successful check.
                        lisans.SonKullanmaTarihi = expiryDate;
                        // HardwareId'yi her kontrolde oku (donanım değişmiş olabilir)
                        lisans.HardwareId = HardwareIdHelper.GetHardwareId();
                        // Replacing the stored components means the next check compares against
                        // this machine's state as of now.
                        lisans.HardwareComponents = currentComponents;
                        
                        // SonKontrolTarihi'ni her zaman güncelle
                        lisans.SonKontrolTarihi = DateTime.Now;
                        
                        // Registry ve dosyaya kaydet (hata olsa bile lisans geçerli kalmalı)
                        RegistryKaydet(lisans);
                        // The save results are ignored, so the record is returned as active even
                        // if both writes fail.
                        DosyayaKaydet(lisans);
                    }
                    else
                    {
                        // Nothing is written back here; the record keeps the other fields that
                        // were read from storage.
                        lisans.AktifMi = false;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception yields a fresh record with an empty key and AktifMi false, which
                // GecerliMi treats as invalid.
                lisans = new LisansBilgisi();
            }

            // The SonKontrolTarihi set above is what GecerliMi later compares with the clock,
            // failing if the current time is more than an hour before it.
            return lisans;
        }

        /// <summary>
        /// Lisans anahtarını aktif eder ve kaydeder
        /// </summary>
        public static bool LisansAktiveEt(string lisansAnahtari, string firmaAdi, string kullaniciAdi)
        {
            try
            {
                if (string.IsNullOrEmpty(lisansAnahtari))
                    return false;

                // Donanım bileşenlerini al
                Dictionary<string, string> hardwareComponents = HardwareIdHelper.GetAllHardwareComponents();

                // Lisans anahtarını doğrula
                DateTime expiryDate;
                // Null is passed for the saved components because a new activation has no earlier
                // hardware record to compare with.
                bool isValid = CryptoHelper.ValidateLicenseKey(lisansAnahtari, null, hardwareComponents, out expiryDate);

                if (!isValid)
                    return false;

                // Lisans bilgisini oluştur
                LisansBilgisi lisans = new LisansBilgisi
                {
                    LisansAnahtari = lisansAnahtari,
                    HardwareId = HardwareIdHelper.GetHardwareId(),
                    HardwareComponents = hardwareComponents,
                    AktivasyonTarihi = DateTime.Now,
                    SonKullanmaTarihi = expiryDate,
                    SonKontrolTarihi = DateTime.Now,
                    FirmaAdi = firmaAdi,
                    KullaniciAdi = kullaniciAdi,
                    AktifMi = true
                };

                // Kaydet
                bool registryKayit = RegistryKaydet(lisans);
                bool dosyaKayit = DosyayaKaydet(lisans);

                // Activation succeeds if at least one of the two stores was written; both are
                // always attempted.
                return registryKayit || dosyaKayit;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Lisansı iptal eder (registry ve dosyadan siler)
        /// </summary>
        public static bool LisansIptalEt()
        {
            try
            {
                // Registry'den sil
                try
                {
                    // The key is opened only to test that it exists before the delete.
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(REGISTRY_KEY, true))
                    {
                        if (key != null)
                        {
                            // DeleteSubKeyTree removes the key together with any subkeys and
                            // values under it.
                            Registry.LocalMachine.DeleteSubKeyTree(REGISTRY_KEY);
                        }
                    }
                }
                catch
                {
                    // Registry'den silinemedi - sorun değil, dosyadan silinecek
                }

                // Dosyadan sil
                try
                {
                    if (File.Exists(LicenseFilePath))
                    {
                        File.Delete(LicenseFilePath);
                    }
                }
                catch
                {
                    // Dosyadan silinemedi - sorun değil
                }

                // Both inner blocks swallow their own errors, so this returns true even when
                // neither store could be removed.
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Donanım ID'sini kısa string olarak döndürür (geriye dönük uyumluluk için)
        /// </summary>
        public static string GetHardwareId()
        {
            // Thin pass-through kept so callers can reach the hardware helper through this class.
            return HardwareIdHelper.GetHardwareId();
        }

        /// <summary>
        /// Donanım ID'sini formatlanmış string olarak döndürür
        /// </summary>
        public static string GetFormattedHardwareId()
        {
            return HardwareIdHelper.GetFormattedHardwareId();
        }

        #region Registry İşlemleri

        /// <summary>
        /// Returns an empty default record when the key or value is missing, or when decoding or
        /// parsing throws.
        /// </summary>
        private static LisansBilgisi RegistryOku()
        {
            LisansBilgisi lisans = new LisansBilgisi();

            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(REGISTRY_KEY))
                {
                    if (key != null)
                    {
                        // GetValue yields null for a missing value, and the null-conditional call
                        // then leaves encryptedData null.
                        string encryptedData = key.GetValue("LicenseData")?.ToString();
                        if (!string.IsNullOrEmpty(encryptedData))
                        {
                            // Base64 decode
                            byte[] data = System.Convert.FromBase64String(encryptedData);
                            // The stored text is plain Base64 of UTF-8 bytes; this reverses the
                            // encoding done in RegistryKaydet.
                            string decryptedData = System.Text.Encoding.UTF8.GetString(data);

                            lisans = ParseLisansBilgisi(decryptedData);
                        }
                    }
                }
            }
            catch { }

            return lisans;
        }

        /// <summary>
        /// Returns true only after the value has been written; any exception, including from
        /// serialization, gives false.
        /// </summary>
        private static bool RegistryKaydet(LisansBilgisi lisans)
        {
            try
            {
                string serialized = SerializeLisansBilgisi(lisans);
                byte[] data = System.Text.Encoding.UTF8.GetBytes(serialized);
                string base64 = System.Convert.ToBase64String(data);

                // CreateSubKey opens the key or creates it when absent, so the first activation
                // needs no separate create step.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(REGISTRY_KEY))
                {
                    if (key != null)
                    {
                        key.SetValue("LicenseData", base64);
                        return true;
                    }
                }
            }
            catch { }

            return false;
        }

        #endregion

        #region Dosya İşlemleri

        /// <summary>
        /// Like RegistryOku, a missing file or bad content gives an empty default record instead of
        /// an error.
        /// </summary>
        private static LisansBilgisi DosyadanOku()
        {
            LisansBilgisi lisans = new LisansBilgisi();

            try
            {
                if (File.Exists(LicenseFilePath))
                {
                    // The whole file is read as a single Base64 string, matching what
                    // DosyayaKaydet writes.
                    string encryptedData = File.ReadAllText(LicenseFilePath);

                    // Base64 decode
                    byte[] data = System.Convert.FromBase64String(encryptedData);
                    string decryptedData = System.Text.Encoding.UTF8.GetString(data);

                    lisans = ParseLisansBilgisi(decryptedData);
                }
            }
            catch { }

            return lisans;
        }

        private static bool DosyayaKaydet(LisansBilgisi lisans)
        {
            try
            {
                string directory = Path.GetDirectoryName(LicenseFilePath);
                // Creates the DLL folder under the base directory if needed, so WriteAllText does
                // not fail on a missing path.
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                string serialized = SerializeLisansBilgisi(lisans);
                byte[] data = System.Text.Encoding.UTF8.GetBytes(serialized);
                string base64 = System.Convert.ToBase64String(data);

                // WriteAllText overwrites any earlier file, so the file holds only the latest
                // record.
                File.WriteAllText(LicenseFilePath, base64);
                return true;
            }
            catch { }

            return false;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Produces nine pipe-separated fields in this order: key, hardware id, components,
        /// activation, expiry, last check, company, user, active flag. With components CPU=A1 and
        /// DISK=B2 the third field is CPU=A1;DISK=B2; with none it is empty, as in key|hwid||...
        /// </summary>
        private static string SerializeLisansBilgisi(LisansBilgisi lisans)
        {
            // Basit bir serialization - custom separator ile
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(lisans.LisansAnahtari + "|");
            sb.Append(lisans.HardwareId + "|");
            
            // Donanım bileşenlerini serialize et (Key=Value;Key2=Value2 formatında)
            if (lisans.HardwareComponents != null && lisans.HardwareComponents.Count > 0)
            {
                string componentsStr = string.Join(";", 
                    System.Linq.Enumerable.Select(lisans.HardwareComponents, x => x.Key + "=" + x.Value));
                sb.Append(componentsStr + "|");
            }
            else
            {
                sb.Append("|");
            }
            
            // Dates are written to whole seconds, so sub-second precision is lost after a save and
            // reload.
            sb.Append(string.Format("{0:yyyy-MM-dd HH:mm:ss}|", lisans.AktivasyonTarihi));
            sb.Append(string.Format("{0:yyyy-MM-dd HH:mm:ss}|", lisans.SonKullanmaTarihi));
            sb.Append(string.Format("{0:yyyy-MM-dd HH:mm:ss}|", lisans.SonKontrolTarihi));
            sb.Append(lisans.FirmaAdi + "|");
            sb.Append(lisans.KullaniciAdi + "|");
            // A bool formats as True or False, which bool.TryParse in ParseLisansBilgisi accepts.
            sb.Append(string.Format("{0}", lisans.AktifMi));

            return sb.ToString();
        }

        /// <summary>
        /// Chooses the layout from the field count: nine or more fields are read as the current
        /// layout, exactly eight as the older layout without components, and fewer leave the
        /// default record.
        /// </summary>
        private static LisansBilgisi ParseLisansBilgisi(string data)
        {
            LisansBilgisi lisans = new LisansBilgisi();

            try
            {
                if (string.IsNullOrEmpty(data))
                    return lisans;

                // Custom separator ile parse et
                string[] parts = data.Split(new char[] { '|' });
                
                // Yeni format: 9 parça (HardwareComponents eklendi)
                if (parts.Length >= 9)
                {
                    lisans.LisansAnahtari = parts[0];
                    lisans.HardwareId = parts[1];
                    
                    // Donanım bileşenlerini parse et
                    if (!string.IsNullOrEmpty(parts[2]))
                    {
                        string[] components = parts[2].Split(new char[] { ';' });
                        foreach (string component in components)
                        {
                            // Only entries that split into exactly two pieces are kept; if a key
                            // repeats, the later value overwrites the earlier one through the
                            // indexer.
                            string[] keyValue = component.Split(new char[] { '=' });
                            if (keyValue.Length == 2)
                            {
                                lisans.HardwareComponents[keyValue[0]] = keyValue[1];
                            }
                        }
                    }
                    
                    DateTime aktivasyonTarihi;
                    // A failed TryParse leaves DateTime.MinValue; for SonKontrolTarihi that value
                    // makes GecerliMi skip its clock-rollback check.
                    DateTime.TryParse(parts[3], out aktivasyonTarihi);
                    lisans.AktivasyonTarihi = aktivasyonTarihi;
                    
                    DateTime sonKullanmaTarihi;
                    DateTime.TryParse(parts[4], out sonKullanmaTarihi);
                    lisans.SonKullanmaTarihi = sonKullanmaTarihi;
                    
                    DateTime sonKontrolTarihi;
                    DateTime.TryParse(parts[5], out sonKontrolTarihi);
                    lisans.SonKontrolTarihi = sonKontrolTarihi;
                    
                    lisans.FirmaAdi = parts[6];
                    lisans.KullaniciAdi = parts[7];

                    bool aktifMi;
                    // An unparseable flag leaves false, so the record is read back as inactive.
                    bool.TryParse(parts[8], out aktifMi);
                    lisans.AktifMi = aktifMi;
                }
                // Eski format: 8 parça (geriye dönük uyumluluk)
                else if (parts.Length >= 8)
                {
                    lisans.LisansAnahtari = parts[0];
                    lisans.HardwareId = parts[1];
                    // HardwareComponents boş kalacak (eski format)
                    
                    DateTime aktivasyonTarihi;
                    DateTime.TryParse(parts[2], out aktivasyonTarihi);
                    lisans.AktivasyonTarihi = aktivasyonTarihi;
                    
                    DateTime sonKullanmaTarihi;
                    DateTime.TryParse(parts[3], out sonKullanmaTarihi);
                    lisans.SonKullanmaTarihi = sonKullanmaTarihi;
                    
                    DateTime sonKontrolTarihi;
                    DateTime.TryParse(parts[4], out sonKontrolTarihi);
                    lisans.SonKontrolTarihi = sonKontrolTarihi;
                    
                    lisans.FirmaAdi = parts[5];
                    lisans.KullaniciAdi = parts[6];

                    bool aktifMi;
                    bool.TryParse(parts[7], out aktifMi);
                    lisans.AktifMi = aktifMi;
                }
            }
            catch { }

            // Exceptions inside the parse return whatever fields were filled in before the
            // failure.
            return lisans;
        }

        #endregion
    }
}
