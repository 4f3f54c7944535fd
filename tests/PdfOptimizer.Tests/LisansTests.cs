/*
 * Covers license activation, reading a stored record, cancellation, key validation, validity rules
 * and hardware ID format. Tests touching DLL/license.lic share one non-parallel collection and
 * remove the file after each test, so each one starts with no license.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PdfOptimizer.Entities;
using PdfOptimizer.Helpers;
using Xunit;

namespace PdfOptimizer.Tests
{
    // DLL/license.lic dosyasına dokunan testler aynı koleksiyonda, sırayla çalışır
    [CollectionDefinition("LisansDosyasi", DisableParallelization = true)]
    public class LisansDosyasiCollection { }

    [Collection("LisansDosyasi")]
    public class LisansManagerTests : IDisposable
    {
        private static readonly string LicenseFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DLL", "license.lic");

        // İmzası doğrulanmayan, biçimi doğru anahtar
        private static string ImzasizAnahtar(string payload) =>
            Convert.ToBase64String(Encoding.UTF8.GetBytes(payload)) + "." + Convert.ToBase64String(new byte[64]);

        /// <summary>
        /// xUnit calls this after every test in the class, so a record written by one test never
        /// reaches the next.
        /// </summary>
        public void Dispose()
        {
            if (File.Exists(LicenseFile))
                File.Delete(LicenseFile);
        }

        [Theory]
        [InlineData("")]
        [InlineData("ABCD-EFGH-IJKL-MNOP")]
        public void LisansAktiveEt_InvalidKey_ReturnsFalseAndWritesNoFile(string key)
        {
            // Both an empty key and a dash-grouped key without the payload.signature shape must
            // fail before any license file is written.
            Assert.False(LisansManager.LisansAktiveEt(key, "Firma", "Kullanıcı"));
            Assert.False(File.Exists(LicenseFile));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void LisansDurumuKontrolEt_StoredRecordWithUnsignedKey_ReadsBackInactive(bool yeniFormat)
        {
            string key = ImzasizAnahtar("2099-12-31|BIOS=a;CPU=b;HDD=c;MAC=d;Mainboard=e;OS=f");
            // Record fields are joined with '|'; the new format adds the six hardware components
            // as their own field after the code, the old format leaves it out, so 6 or 0 stored
            // components are expected back.
            string components = yeniFormat ? "BIOS=a;CPU=b;HDD=c;MAC=d;Mainboard=e;OS=f|" : "";
            string record = $"{key}|ABCDEF|{components}2026-01-01 10:00:00|2099-12-31 23:59:59|2026-01-01 10:00:00|Acme Ltd|Ayşe|True";
            Directory.CreateDirectory(Path.GetDirectoryName(LicenseFile));
            // The stored file is the Base64 of the UTF-8 record.
            File.WriteAllText(LicenseFile, Convert.ToBase64String(Encoding.UTF8.GetBytes(record)));

            LisansBilgisi lisans = LisansManager.LisansDurumuKontrolEt();

            Assert.Equal(key, lisans.LisansAnahtari);
            Assert.Equal("Acme Ltd", lisans.FirmaAdi);
            Assert.Equal("Ayşe", lisans.KullaniciAdi);
            Assert.Equal(yeniFormat ? 6 : 0, lisans.HardwareComponents.Count);
            // The key's signature does not verify, so the record's fields are read back but the
            // license is reported inactive and invalid.
            Assert.False(lisans.AktifMi);
            Assert.False(lisans.GecerliMi());
        }

        [Fact]
        public void LisansIptalEt_RemovesLicenseFile()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(LicenseFile));
            File.WriteAllText(LicenseFile, "kayit");

            Assert.True(LisansManager.LisansIptalEt());
            Assert.False(File.Exists(LicenseFile));
        }

        /// <summary>
        /// The last entry carries this machine's own components and a far expiry, so only the
        /// signature check can reject it.
        /// </summary>
        public static TheoryData<string> HataliAnahtarlar => new TheoryData<string>
        {
            "noktasiz-anahtar",
            "a.b.c",
            "!!!.???",
            // Biçimi doğru, bu makinenin bileşenleriyle, ama imzası doğrulanmayan anahtar
            ImzasizAnahtar("2099-12-31|" + string.Join(";", HardwareIdHelper.GetAllHardwareComponents().Select(x => x.Key + "=" + x.Value)))
        };

        [Theory]
        [MemberData(nameof(HataliAnahtarlar))]
        public void ValidateLicenseKey_RefusesMalformedOrUnsignedKeys(string key)
        {
            // 'noktasiz-anahtar' and 'a.b.c' fail the two-part split, '!!!.???' throws in Base64
            // decoding, and the unsigned key fails verification, all before expiryDate is
            // assigned, so it stays MinValue.
            Assert.False(CryptoHelper.ValidateLicenseKey(key, null, HardwareIdHelper.GetAllHardwareComponents(), out DateTime expiry));
            Assert.Equal(DateTime.MinValue, expiry);
        }
    }

    public class LisansBilgisiTests
    {
        private static LisansBilgisi AktifLisans(DateTime sonKullanma, DateTime sonKontrol) => new LisansBilgisi
        {
            LisansAnahtari = "anahtar",
            AktifMi = true,
            SonKullanmaTarihi = sonKullanma,
            SonKontrolTarihi = sonKontrol
        };

        [Fact]
        public void GecerliMi_FollowsClockRollbackAndExpiryRules()
        {
            DateTime now = DateTime.Now;
            // A last-check time 30 minutes ahead is still tolerated, while 2 hours ahead counts as
            // the clock having been set back.
            Assert.True(AktifLisans(now.AddDays(10), now.AddMinutes(30)).GecerliMi());
            // Saat bir saatten fazla geri alınmış
            Assert.False(AktifLisans(now.AddDays(10), now.AddHours(2)).GecerliMi());
            // Süresi dolmuş
            Assert.False(AktifLisans(now.AddMinutes(-1), now.AddDays(-1)).GecerliMi());
        }

        [Fact]
        public void KalanGun_CountsWholeDaysAndIsZeroAfterExpiry()
        {
            DateTime now = DateTime.Now;
            // Ten days plus one hour yields 10, so partial days are dropped; a date three days
            // past yields 0 rather than a negative count.
            Assert.Equal(10, AktifLisans(now.AddDays(10).AddHours(1), now).KalanGun());
            Assert.Equal(0, AktifLisans(now.AddDays(-3), now).KalanGun());
        }
    }

    public class HardwareIdHelperTests
    {
        [Fact]
        public void FormattedHardwareId_IsHardwareIdInFourGroups()
        {
            // Ordinal sorting places MAC before Mainboard because uppercase 'A' sorts before
            // lowercase 'a', which matches the expected array order.
            Assert.Equal(new[] { "BIOS", "CPU", "HDD", "MAC", "Mainboard", "OS" },
                new SortedSet<string>(HardwareIdHelper.GetAllHardwareComponents().Keys, StringComparer.Ordinal));

            string id = HardwareIdHelper.GetHardwareId();
            // The sixteen uppercase hex characters are the first 8 bytes of the SHA-256 hash.
            Assert.Matches("^[0-9A-F]{16}$", id);
            Assert.Equal(string.Join("-", id.Substring(0, 4), id.Substring(4, 4), id.Substring(8, 4), id.Substring(12, 4)),
                HardwareIdHelper.GetFormattedHardwareId());
        }
    }
}
