/*
 * Shows the license for this machine and lets the user activate or revoke it. When the window
 * loads, LoadLicenseStatus asks LisansManager for the stored license and fills in the hardware ID.
 * The form then switches between a read-only active view, which shows the deactivate button, and
 * an editable view, which shows the activate button. After each successful activation or
 * revocation, LoadLicenseStatus runs again so the screen matches the stored state. The two copy
 * buttons put the hardware ID or a sorted list of hardware components on the clipboard. Every
 * handler catches exceptions and reports them in a message box.
 */
using System;
using System.Linq;
using System.Windows;
using PdfOptimizer.Helpers;
using PdfOptimizer.Entities;

namespace PdfOptimizer
{
    public partial class LicenseWindow : Window
    {
        public LicenseWindow()
        {
            InitializeComponent();
            
            // Pencere sürükleme
            this.MouseDown += (s, e) =>
            {
                // DragMove throws if the left button is not down, so the check both limits
                // dragging to the left button and avoids that exception.
                if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                    this.DragMove();
            };

            // Pencere yüklenince lisans durumunu kontrol et
            this.Loaded += (s, e) =>
            {
                // This runs at Loaded time, after the named controls from the XAML exist.
                LoadLicenseStatus();
                HardwareIdTextBox.Text = LisansManager.GetFormattedHardwareId();
            };
        }

        /// <summary>
        /// Holds the result of the most recent status check. It is written and read only inside
        /// LoadLicenseStatus.
        /// </summary>
        private LisansBilgisi _currentLicense;

        private void LoadLicenseStatus()
        {
            try
            {
                _currentLicense = LisansManager.LisansDurumuKontrolEt();
                
                // A null result and a license that fails GecerliMi both lead to the unlicensed,
                // editable view.
                if (_currentLicense != null && _currentLicense.GecerliMi())
                {
                    LisansDurumuText.Text = "Lisans Aktif ✓";
                    LisansDurumuText.Foreground = new System.Windows.Media.SolidColorBrush(
                        (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#4CAF50"));
                    
                    // The date is shown as day.month.year, followed by the remaining days from
                    // KalanGun.
                    SonKullanmaTarihiText.Text = $"Son Kullanma Tarihi: {_currentLicense.SonKullanmaTarihi:dd.MM.yyyy} ({_currentLicense.KalanGun()} gün kaldı)";
                    FirmaKullaniciText.Text = $"{_currentLicense.FirmaAdi} - {_currentLicense.KullaniciAdi}";
                    
                    LisansAnahtariTextBox.Text = _currentLicense.LisansAnahtari;
                    FirmaAdiTextBox.Text = _currentLicense.FirmaAdi;
                    KullaniciAdiTextBox.Text = _currentLicense.KullaniciAdi;
                    
                    // The fields are locked while a license is active so the shown values cannot
                    // be edited. The else branch enables them again.
                    LisansAnahtariTextBox.IsEnabled = false;
                    FirmaAdiTextBox.IsEnabled = false;
                    KullaniciAdiTextBox.IsEnabled = false;
                    
                    ActivateButton.Visibility = Visibility.Collapsed;
                    DeactivateButton.Visibility = Visibility.Visible;
                }
                else
                {
                    LisansDurumuText.Text = "Lisans Bulunamadı";
                    LisansDurumuText.Foreground = new System.Windows.Media.SolidColorBrush(
                        (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#f44336"));
                    
                    // This branch clears only the summary texts and leaves the textbox contents in
                    // place. That is why the deactivate handler empties the textboxes itself
                    // before reloading.
                    SonKullanmaTarihiText.Text = "";
                    FirmaKullaniciText.Text = "";
                    
                    LisansAnahtariTextBox.IsEnabled = true;
                    FirmaAdiTextBox.IsEnabled = true;
                    KullaniciAdiTextBox.IsEnabled = true;
                    
                    ActivateButton.Visibility = Visibility.Visible;
                    DeactivateButton.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                // If the check throws, the controls keep whatever state they had before.
                MessageBox.Show($"Lisans durumu kontrol edilirken hata: {ex.Message}", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void CopyHardwareId_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Copies whatever the textbox currently holds, which was set from
                // GetFormattedHardwareId when the window loaded.
                Clipboard.SetText(HardwareIdTextBox.Text);
                MessageBox.Show("Hardware ID panoya kopyalandı!", "Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Kopyalama hatası: {ex.Message}", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void CopyComponents_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var components = HardwareIdHelper.GetAllHardwareComponents();
                // Sorting by key gives a stable order whatever the collection order. For example,
                // entries CPU=x and BIOS=y become "BIOS=y;CPU=x".
                var componentsString = string.Join(";", components.OrderBy(x => x.Key).Select(x => $"{x.Key}={x.Value}"));
                Clipboard.SetText(componentsString);
                MessageBox.Show("Hardware bileşenleri panoya kopyalandı!\n\nBu bilgiyi satıcıya göndererek lisans anahtarı alabilirsiniz.\n\nKopyalanan format:\nBIOS=...;CPU=...;HDD=...;MAC=...;Mainboard=...;OS=...", "Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Kopyalama hatası: {ex.Message}", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ActivateButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The inputs are trimmed, so a field holding only whitespace counts as empty.
                // Fields are checked in order: key, company, user. The first empty one stops the
                // handler with a warning.
                var lisansAnahtari = LisansAnahtariTextBox.Text.Trim();
                var firmaAdi = FirmaAdiTextBox.Text.Trim();
                var kullaniciAdi = KullaniciAdiTextBox.Text.Trim();

                if (string.IsNullOrEmpty(lisansAnahtari))
                {
                    MessageBox.Show("Lütfen lisans anahtarı girin!", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (string.IsNullOrEmpty(firmaAdi))
                {
                    MessageBox.Show("Lütfen firma adı girin!", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (string.IsNullOrEmpty(kullaniciAdi))
                {
                    MessageBox.Show("Lütfen kullanıcı adı girin!", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Lisansı aktive et
                bool success = LisansManager.LisansAktiveEt(lisansAnahtari, firmaAdi, kullaniciAdi);
                
                // On success the status is read back from LisansManager rather than taken from the
                // inputs. On failure the form stays editable and keeps what was typed.
                if (success)
                {
                    MessageBox.Show("Lisans başarıyla aktive edildi!", "Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
                    LoadLicenseStatus();
                }
                else
                {
                    MessageBox.Show("Lisans anahtarı geçersiz veya bu bilgisayar için uygun değil!\n\nLütfen:\n- Lisans anahtarının doğru olduğundan emin olun\n- Hardware ID'nizin lisansa kayıtlı olduğunu kontrol edin", "Aktivasyon Başarısız", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Aktivasyon hatası: {ex.Message}", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        private void DeactivateButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Choosing No, or closing the dialog, leaves the license untouched.
                var result = MessageBox.Show("Lisansı iptal etmek istediğinizden emin misiniz?\n\nBu işlem geri alınamaz!", "Onay", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                
                if (result == MessageBoxResult.Yes)
                {
                    bool success = LisansManager.LisansIptalEt();
                    if (success)
                    {
                        MessageBox.Show("Lisans başarıyla iptal edildi!", "Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
                        // The textboxes are emptied here because LoadLicenseStatus's unlicensed
                        // branch does not clear them.
                        LisansAnahtariTextBox.Text = "";
                        FirmaAdiTextBox.Text = "";
                        KullaniciAdiTextBox.Text = "";
                        LoadLicenseStatus();
                    }
                    else
                    {
                        MessageBox.Show("Lisans iptal edilirken hata oluştu!", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"İptal hatası: {ex.Message}", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
