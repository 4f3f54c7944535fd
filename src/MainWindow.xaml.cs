/*
 * Provides the main window of a PDF tool that merges, splits and compresses PDF files with
 * PdfSharp, and checks a licence once at startup. The window is its own data context, so the XAML
 * binds to the file-path properties, and each setter raises change notifications for the path and
 * its display name. Navigation buttons call SwitchView, which shows exactly one of five panels.
 * File choices arrive through open dialogs or drag-and-drop and are stored in FilesToMerge,
 * FileToSplit or FileToCompress. Each action handler validates its input, asks for an output path,
 * runs the PDF work on a background task while a SplashWindow shows progress, then reports the
 * result and opens the output with the shell.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using System.Collections.ObjectModel;
using System.ComponentModel;
using PdfOptimizer.Helpers;

namespace PdfOptimizer
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        // Ortak Özellikler
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for one property name; the null-conditional call means nothing
        /// happens while no binding has subscribed yet.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // Uygulama Görünüm Durumu - Basit bir enum kullanıyoruz
        private enum AppView
        {
            /// <summary>
            /// Each value matches one panel handled in SwitchView; a new value also needs its own
            /// case there, or no panel will show for it.
            /// </summary>
            Dashboard,
            Merge,
            Split,
            Compress,
            About
        }

        // PDF Birleştirme Özellikleri
        public ObservableCollection<string> FilesToMerge { get; set; } = new ObservableCollection<string>();

        // PDF Bölme Özellikleri
        private string _fileToSplit;
        /// <summary>
        /// The setter also raises a change for FileToSplitDisplayName, because that computed
        /// property has no setter of its own and the bound label would otherwise keep showing the
        /// old name.
        /// </summary>
        public string FileToSplit
        {
            get => _fileToSplit;
            set
            {
                _fileToSplit = value;
                OnPropertyChanged(nameof(FileToSplit));
                OnPropertyChanged(nameof(FileToSplitDisplayName));
            }
        }

        /// <summary>
        /// Starts empty rather than null; ParsePageRange returns null for empty or whitespace text,
        /// and that null is treated as an invalid range.
        /// </summary>
        private string _splitPageRange = "";
        public string SplitPageRange
        {
            get => _splitPageRange;
            set
            {
                _splitPageRange = value;
                OnPropertyChanged(nameof(SplitPageRange));
            }
        }

        /// <summary>
        /// Requested number of parts for the equal-parts split; SplitFile_Click lowers it to the
        /// page count and divides by it, so it is expected to be at least 1.
        /// </summary>
        private int _splitPartsCount = 2;
        public int SplitPartsCount
        {
            get => _splitPartsCount;
            set
            {
                _splitPartsCount = value;
                OnPropertyChanged(nameof(SplitPartsCount));
            }
        }

        /// <summary>
        /// Chosen from the radio buttons in SplitFile_Click; Range is the fallback when neither the
        /// individual-pages nor the equal-parts radio button is checked.
        /// </summary>
        private enum SplitOption
        {
            Individual,
            Range,
            EqualParts
        }

        // PDF Sıkıştırma Özelliği
        private string _fileToCompress;
        /// <summary>
        /// Like FileToSplit, the setter also notifies FileToCompressDisplayName so the bound label
        /// follows the new path.
        /// </summary>
        public string FileToCompress
        {
            get => _fileToCompress;
            set
            {
                _fileToCompress = value;
                OnPropertyChanged(nameof(FileToCompress));
                OnPropertyChanged(nameof(FileToCompressDisplayName));
            }
        }

        // Gösterim için dosya adı
        public string FileToSplitDisplayName => string.IsNullOrEmpty(FileToSplit) ? "PDF dosyasını buraya tıklayın veya sürükleyip bırakın" : Path.GetFileName(FileToSplit);
        /// <summary>
        /// For a null or empty path the prompt text is shown; otherwise only the file name, for
        /// example "report.pdf" from a full path.
        /// </summary>
        public string FileToCompressDisplayName => string.IsNullOrEmpty(FileToCompress) ? "PDF dosyasını buraya tıklayın veya sürükleyip bırakın" : Path.GetFileName(FileToCompress);

        // Sıkıştırma Seçenekleri
        private enum CompressionLevel
        {
            High,    // Maksimum sıkıştırma
            Medium,  // Dengeli
            Low      // Az sıkıştırma
        }
        
        /// <summary>
        /// Startup order matters: the named XAML elements exist only after InitializeComponent, and
        /// SwitchView touches them at the end.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // Using the window itself as the data context lets bindings reach FilesToMerge and the
            // file-path properties directly.
            this.DataContext = this;
            // The temp folder is prepared here for the batch merge; the path chosen is not stored,
            // and MergeFiles_Click repeats the same C:\ or Documents choice itself.
            InitializeTempDirectory();

            // Lisans kontrolü
            CheckLicense();

            // CheckLicense may already have requested application shutdown and returned; the
            // constructor still continues and shows the dashboard.
            SwitchView(AppView.Dashboard);
        }

        /// <summary>
        /// Program başlangıcında lisans kontrolü yapar
        /// </summary>
        private void CheckLicense()
        {
            // Any exception during the check is logged by the catch below and not rethrown, so the
            // window still opens when the check itself fails.
            try
            {
                // A licence counts as usable only when this result is non-null and GecerliMi
                // returns true; both conditions are tested below.
                var lisans = Helpers.LisansManager.LisansDurumuKontrolEt();

                // Lisans yoksa veya süresi dolmuşsa uyari goster ve lisans penceresini ac
                if (lisans == null || !lisans.GecerliMi())
                {
                    Logger.Warning("Geçerli lisans bulunamadı. Lisans penceresi açılıyor...");

                    var licenseWindow = new LicenseWindow();
                    // ShowDialog blocks until the licence window closes, so the second check below
                    // sees whatever that window changed.
                    licenseWindow.ShowDialog();

                    // Lisans penceresi kapatıldıktan sonra tekrar kontrol et
                    lisans = Helpers.LisansManager.LisansDurumuKontrolEt();
                    // The same two conditions are tested again; failing either one a second time
                    // leads to the shutdown path.
                    if (lisans == null || !lisans.GecerliMi())
                    {
                        // Lisans yoksa programı kapat
                        MessageBox.Show(
                            "PDF Optimizer'ı kullanabilmek için geçerli bir lisans gereklidir.\n\nProgram kapatılacak.",
                            "Lisans Gerekli",
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);

                        Logger.Warning("Geçerli lisans olmadan program kapatılıyor.");
                        // Shutdown is requested and the method returns early, so neither the info
                        // log nor the expiry warning below runs.
                        Application.Current.Shutdown();
                        return;
                    }
                }

                // Lisans aktif, log yaz
                Logger.Info($"Lisans aktif. Firma: {lisans.FirmaAdi}, Kullanıcı: {lisans.KullaniciAdi}, Kalan Gün: {lisans.KalanGun()}");

                // Süre dolmadan önce uyarı (30 gün)
                if (lisans.KalanGun() <= 30 && lisans.KalanGun() > 0)
                {
                    // Shown only when KalanGun returns a value from 1 to 30; for example 12 shows
                    // this warning, while 45 or 0 shows nothing.
                    MessageBox.Show(
                        $"Lisansınızın süresi dolmak üzere!\n\nKalan gün sayısı: {lisans.KalanGun()}\n\nLütfen lisansınızı yenileyin.",
                        "Lisans Uyarısı",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                // The error is only logged; the window keeps running without a licence decision in
                // this case.
                Logger.Error("Lisans kontrolü sırasında hata oluştu", ex);
            }
        }

        /// <summary>
        /// Makes sure the temp folder exists at startup, trying the fixed C:\ path first and a
        /// folder under the user's Documents folder second.
        /// </summary>
        private void InitializeTempDirectory()
        {
            string tempPath = @"C:\PdfOptimizer\Temp";
            try
            {
                // Creation happens only when the folder is missing, so an existing folder and its
                // contents are left as they are.
                if (!Directory.Exists(tempPath))
                {
                    Directory.CreateDirectory(tempPath);
                    Logger.Info("Temp klasör oluşturuldu: " + tempPath);
                }
            }
            catch (UnauthorizedAccessException)
            {
                // C:\ sürücüsüne yazma izni yoksa alternatif klasör kullan
                tempPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "PdfOptimizer_Temp");
                // Only an access-denied error leads to this fallback under
                // Environment.SpecialFolder.Personal; any other failure goes to the general catch
                // below and is only logged.
                if (!Directory.Exists(tempPath))
                {
                    Directory.CreateDirectory(tempPath);
                    Logger.Warning("C:\\ yazma izni yok, alternatif klasör oluşturuldu: " + tempPath);
                }
            }
            catch (Exception ex)
            {
                // Logged with the path that failed, so a later batch merge will try to create the
                // folder again itself.
                Logger.Error("Temp klasör oluşturulamadı: " + tempPath, ex);
            }
        }
        
        // Görünüm geçiş metodu
        private void SwitchView(AppView view)
        {
            // Tüm görünümleri gizle
            DashboardView.Visibility = Visibility.Collapsed;
            // Every panel is collapsed first, so exactly one panel is visible after the switch; a
            // value with no case leaves all of them collapsed.
            MergeView.Visibility = Visibility.Collapsed;
            SplitView.Visibility = Visibility.Collapsed;
            CompressView.Visibility = Visibility.Collapsed;
            AboutView.Visibility = Visibility.Collapsed;
            
            // İstenen görünümü göster
            switch (view)
            {
                case AppView.Dashboard:
                    DashboardView.Visibility = Visibility.Visible;
                    break;
                    
                case AppView.Merge:
                    MergeView.Visibility = Visibility.Visible;
                    break;
                    
                case AppView.Split:
                    SplitView.Visibility = Visibility.Visible;
                    break;
                    
                case AppView.Compress:
                    CompressView.Visibility = Visibility.Visible;
                    break;
                    
                case AppView.About:
                    AboutView.Visibility = Visibility.Visible;
                    break;
            }
        }

        #region Navigation
        /// <summary>
        /// Each sidebar button maps to one AppView value; the panels keep their state, so file
        /// selections survive switching views.
        /// </summary>
        private void GoToDashboard_Click(object sender, RoutedEventArgs e) => SwitchView(AppView.Dashboard);
        private void GoToMerge_Click(object sender, RoutedEventArgs e) => SwitchView(AppView.Merge);
        private void GoToSplit_Click(object sender, RoutedEventArgs e) => SwitchView(AppView.Split);
        private void GoToCompress_Click(object sender, RoutedEventArgs e) => SwitchView(AppView.Compress);
        private void GoToAbout_Click(object sender, RoutedEventArgs e) => SwitchView(AppView.About);
        #endregion

        /// <summary>
        /// Lisans Bilgileri butonuna tıklandığında lisans penceresini açar
        /// </summary>
        private void OpenLicenseWindow_Click(object sender, RoutedEventArgs e)
        {
            // Opened modally with no check of the result here; any licence state it changes is not
            // re-read by this window after startup.
            var licenseWindow = new LicenseWindow();
            licenseWindow.ShowDialog();
        }

        #region Drag and Drop

        /// <summary>
        /// Shared DragEnter handler for all drop zones: it shows the copy cursor only for file
        /// drops and leaves the extension check to the Drop handlers.
        /// </summary>
        private void FileDrop_DragEnter(object sender, DragEventArgs e)
        {
            // Dragged text or other data formats get DragDropEffects.None, which shows the no-drop
            // cursor.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            
            // Marking the event handled stops routed parent elements from overriding the chosen
            // effect.
            e.Handled = true;
        }

        /// <summary>
        /// Adds every dropped .pdf file to the merge list in drop order, skipping paths that are
        /// already listed.
        /// </summary>
        private void MergeFile_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                // The extension check ignores case, so "A.PDF" is accepted, while a folder or
                // "a.docx" is filtered out.
                var pdfFiles = files.Where(f => Path.GetExtension(f).Equals(".pdf", StringComparison.OrdinalIgnoreCase));
                
                foreach (var file in pdfFiles)
                {
                    // Contains compares whole path strings, so the same file reached through a
                    // path written differently can still be added twice.
                    if (!FilesToMerge.Contains(file))
                    {
                        FilesToMerge.Add(file);
                    }
                }
            }
        }

        /// <summary>
        /// Takes only the first dropped .pdf file; other files are ignored, and a drop with no PDF
        /// keeps the current selection.
        /// </summary>
        private void SplitFile_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                // FirstOrDefault yields null when no name ends in .pdf, which the check below
                // treats as nothing dropped.
                var pdfFile = files.FirstOrDefault(f => Path.GetExtension(f).Equals(".pdf", StringComparison.OrdinalIgnoreCase));
                
                if (pdfFile != null)
                {
                    FileToSplit = pdfFile;
                }
            }
        }

        /// <summary>
        /// Same single-file rule as the split drop, but the result sets FileToCompress.
        /// </summary>
        private void CompressFile_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                var pdfFile = files.FirstOrDefault(f => Path.GetExtension(f).Equals(".pdf", StringComparison.OrdinalIgnoreCase));
                
                if (pdfFile != null)
                {
                    FileToCompress = pdfFile;
                }
            }
        }
        #endregion

        #region PDF Merge Methods
        
        /// <summary>
        /// Multi-select dialog; chosen files are appended after the ones already listed, with
        /// duplicates skipped as in the drop handler.
        /// </summary>
        private void SelectMergeFiles_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Multiselect = true,
                Filter = "PDF Dosyaları (*.pdf)|*.pdf",
                Title = "Birleştirilecek PDF Dosyalarını Seçin"
            };

            if (dialog.ShowDialog() == true)
            {
                foreach (string file in dialog.FileNames)
                {
                    if (!FilesToMerge.Contains(file))
                    {
                        FilesToMerge.Add(file);
                    }
                }
            }
        }

        /// <summary>
        /// Clears only the list; the other views keep their selected files.
        /// </summary>
        private void ClearMergeList_Click(object sender, RoutedEventArgs e)
        {
            FilesToMerge.Clear();
        }

        /// <summary>
        /// Moves the selected file one place earlier; list order is the page order of the merged
        /// output.
        /// </summary>
        private void MoveFileUp_Click(object sender, RoutedEventArgs e)
        {
            int index = MergeFilesList.SelectedIndex;
            // Index 0 is already first and -1 means no selection; both cases do nothing.
            if (index > 0)
            {
                var item = FilesToMerge[index];
                FilesToMerge.RemoveAt(index);
                FilesToMerge.Insert(index - 1, item);
                // Re-selecting the moved item lets repeated clicks keep moving the same file, for
                // example from index 3 to 2 and then to 1.
                MergeFilesList.SelectedIndex = index - 1;
            }
        }

        /// <summary>
        /// Mirror of MoveFileUp_Click, moving the selected file one place later.
        /// </summary>
        private void MoveFileDown_Click(object sender, RoutedEventArgs e)
        {
            int index = MergeFilesList.SelectedIndex;
            // The last index (Count - 1) cannot move down, and -1 means nothing is selected.
            if (index >= 0 && index < FilesToMerge.Count - 1)
            {
                var item = FilesToMerge[index];
                FilesToMerge.RemoveAt(index);
                FilesToMerge.Insert(index + 1, item);
                MergeFilesList.SelectedIndex = index + 1;
            }
        }

        /// <summary>
        /// Removes the selected file and keeps a selection on the item that slid into its place.
        /// </summary>
        private void RemoveSelectedFile_Click(object sender, RoutedEventArgs e)
        {
            int index = MergeFilesList.SelectedIndex;
            if (index >= 0)
            {
                FilesToMerge.RemoveAt(index);
                if (FilesToMerge.Count > 0)
                {
                    // The index is clamped to the new end; for example, removing index 2 from
                    // three files leaves two, so index 1 is selected.
                    MergeFilesList.SelectedIndex = index < FilesToMerge.Count ? index : FilesToMerge.Count - 1;
                }
            }
        }

        /// <summary>
        /// Merges FilesToMerge in list order into one PDF. Up to 100 files are merged straight into
        /// one document; more files go through temp batch files merged level by level, which keeps
        /// each PdfSharp document small.
        /// </summary>
        private async void MergeFiles_Click(object sender, RoutedEventArgs e)
        {
            // At least two files are required; an empty or single-entry list returns with a
            // message before any dialog opens.
            if (FilesToMerge.Count < 2)
            {
                MessageBox.Show(
                    "Lütfen birleştirmek için en az iki PDF dosyası seçin.",
                    "Yetersiz Dosya",
                    MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);
                return;
            }

            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "PDF Dosyası (*.pdf)|*.pdf",
                Title = "Birleştirilmiş PDF'yi Kaydet",
                FileName = "birlestirilmis.pdf"
            };

            // Cancelling the save dialog ends the method with nothing done.
            if (saveFileDialog.ShowDialog() == true)
            {
                // The list is copied before the background task starts, so the task never reads
                // the ObservableCollection the UI binds to.
                var filesToMerge = FilesToMerge.ToList();
                var splash = new SplashWindow();
                splash.Show();
                splash.UpdateMessage("PDF dosyaları birleştiriliyor...");

                try
                {
                    Logger.Info($"Birleştirme başlatıldı: {filesToMerge.Count} dosya");

                    // The PDF work runs on a thread-pool thread so the window stays responsive;
                    // exceptions thrown inside rethrow at the await and reach the outer catch.
                    await Task.Run(() =>
                    {
                        try
                        {
                            int totalFiles = filesToMerge.Count;
                            // This is the limit for the direct merge; in the batch branch the same
                            // variable is reused as the level-one batch size of 50.
                            int batchSize = 100;

                            Logger.Info($"Batch size: {batchSize}, Total files: {totalFiles}");

                            // 100'den az dosya varsa normal birleştir
                            if (totalFiles <= batchSize)
                            {
                                // For example, 40 files open one after another, and every page is
                                // imported into a single output document.
                                Logger.Info("Normal birleştirme modu başlatıldı");

                                using (var outPdf = new PdfSharp.Pdf.PdfDocument())
                                {
                                    int current = 0;

                                    foreach (var fileName in filesToMerge)
                                    {
                                        try
                                        {
                                            Logger.Info($"Dosya işleniyor [{current + 1}/{totalFiles}]: {System.IO.Path.GetFileName(fileName)}");

                                            // Import mode is what allows pages of this document to
                                            // be added to another PdfDocument; the input file is
                                            // closed again after each file.
                                            using (var inFile = PdfReader.Open(fileName, PdfDocumentOpenMode.Import))
                                            {
                                                Logger.Info($"  Sayfa sayısı: {inFile.PageCount}");

                                                foreach (var page in inFile.Pages)
                                                {
                                                    outPdf.AddPage(page);
                                                }
                                            }
                                        }
                                        catch (Exception fileEx)
                                        {
                                            Logger.Error($"Dosya işlenirken hata [{current + 1}]: {fileName}", fileEx);
                                            // Wrapping the exception adds the failing file name to
                                            // the message shown to the user, and the first bad
                                            // file stops the whole merge.
                                            throw new Exception($"Dosya işlenirken hata: {System.IO.Path.GetFileName(fileName)}", fileEx);
                                        }

                                        current++;

                                        // After every 10th file a full collection runs, waiting
                                        // for finalizers in between, to free memory held by closed
                                        // input documents.
                                        if (current % 10 == 0)
                                        {
                                            GC.Collect();
                                            GC.WaitForPendingFinalizers();
                                            GC.Collect();
                                        }

                                        // Percentage of files done, rounded down: for example, 7
                                        // of 20 files gives 35.
                                        int progress = (int)((double)current / totalFiles * 100);
                                        splash.UpdateProgress(progress, $"{current}/{totalFiles} dosya birleştirildi...");
                                    }

                                    Logger.Info($"Çıktı dosyası kaydediliyor: {saveFileDialog.FileName}");
                                    // Save runs only after every file was added; on an error
                                    // nothing is written to the chosen path.
                                    outPdf.Save(saveFileDialog.FileName);
                                    Logger.Info("Normal birleştirme tamamlandı");
                                }
                            }
                            else
                            {
                                // 100'den fazla dosya varsa hierarchical batch merge (parçala-birleştir)
                                Logger.Info("Hierarchical batch birleştirme modu başlatıldı");

                                // Optimize edilmiş batch boyutları - PdfSharp stabilite limiti
                                batchSize = 50; // İlk batch boyutu: 50 dosya
                                // Each higher level merges up to this many files from the level
                                // below; for example, 1,200 inputs give 24 level-one batches, then
                                // 3 level-two groups, then 1 level-three file.
                                int mergeGroupSize = 10; // Her seferinde 10 dosyayı birleştir

                                // The same C:\ path with the same Documents fallback as
                                // InitializeTempDirectory; the folder is created here again
                                // because cleanup after a batch merge deletes it.
                                string tempDir = @"C:\PdfOptimizer\Temp";

                                // Temp klasörü oluştur - yazma izni yoksa alternatif kullan
                                try
                                {
                                    // CreateDirectory does nothing when the folder already exists,
                                    // so no existence check is needed.
                                    Directory.CreateDirectory(tempDir);
                                }
                                catch (UnauthorizedAccessException)
                                {
                                    // C:\ sürücüsüne yazma izni yoksa kullanıcı documents klasörü kullan
                                    tempDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "PdfOptimizer_Temp");
                                    Directory.CreateDirectory(tempDir);
                                    Logger.Warning($"C:\\ yazma izni yok, alternatif klasör kullanıldı: {tempDir}");
                                }

                                Logger.Info($"Geçici klasör: {tempDir}");
                                Logger.Info($"Batch size: {batchSize}, Merge group size: {mergeGroupSize}");

                                // Collects every temp file written at any level so the finally
                                // block can delete them all, even after a failure partway through.
                                List<string> allTempFiles = new List<string>();

                                try
                                {
                                    // LEVEL 1: İlk batch'leri oluştur (50'şer dosya)
                                    Logger.Info("=== LEVEL 1: İlk batch'ler oluşturuluyor ===");
                                    // Level one cuts the ordered input into consecutive runs of 50
                                    // and writes each run to its own temp PDF, which keeps page
                                    // order intact.
                                    List<string> level1Batches = new List<string>();

                                    // With more than 100 inputs there are always at least three
                                    // batches: for example, 101 files give runs of 50, 50 and 1.
                                    for (int i = 0; i < totalFiles; i += batchSize)
                                    {
                                        int end = Math.Min(i + batchSize, totalFiles);
                                        // The start index is part of the name (L1_batch_0,
                                        // L1_batch_50, …), so names stay unique within one merge.
                                        string batchFile = Path.Combine(tempDir, $"L1_batch_{i}.pdf");

                                        Logger.Info($"Level 1 Batch {i / batchSize + 1} başlatıldı: {i}-{end}");

                                        using (var outPdf = new PdfSharp.Pdf.PdfDocument())
                                        {
                                            for (int j = i; j < end; j++)
                                            {
                                                try
                                                {
                                                    Logger.Info($"  L1 Dosya [{j + 1}/{totalFiles}]: {Path.GetFileName(filesToMerge[j])}");
                                                    using (var inFile = PdfReader.Open(filesToMerge[j], PdfDocumentOpenMode.Import))
                                                    {
                                                        foreach (var page in inFile.Pages)
                                                        {
                                                            outPdf.AddPage(page);
                                                        }
                                                    }
                                                }
                                                catch (Exception fileEx)
                                                {
                                                    Logger.Error($"L1 Dosya hatası [{j + 1}]: {filesToMerge[j]}", fileEx);
                                                    throw new Exception($"Dosya işlenirken hata: {Path.GetFileName(filesToMerge[j])}", fileEx);
                                                }

                                                // Progress güncelle (L1 = 0-70%)
                                                int progress1 = (int)((double)(j + 1) / totalFiles * 70);
                                                splash.UpdateProgress(progress1, $"Dosyalar işleniyor: {j + 1}/{totalFiles}");

                                                // Counts files inside the current batch, so a
                                                // lighter collection runs after the 10th, 20th, …
                                                // file of each batch.
                                                if ((j - i + 1) % 10 == 0)
                                                {
                                                    GC.Collect();
                                                    GC.WaitForPendingFinalizers();
                                                }
                                            }

                                            Logger.Info($"L1 Batch kaydediliyor: {Path.GetFileName(batchFile)}");
                                            outPdf.Save(batchFile);
                                        }

                                        // The batch path is added to both lists only after a
                                        // successful save, so the level list and the cleanup list
                                        // stay in step.
                                        level1Batches.Add(batchFile);
                                        allTempFiles.Add(batchFile);

                                        // A full collection after each saved batch frees the whole
                                        // batch document before the next one is built.
                                        GC.Collect();
                                        GC.WaitForPendingFinalizers();
                                        GC.Collect();
                                    }

                                    Logger.Info($"Level 1 tamamlandı. Toplam batch: {level1Batches.Count}");

                                    // LEVEL 2+: Hierarchical olarak birleştir
                                    List<string> currentLevelFiles = level1Batches;
                                    // Level numbers continue from 2 and appear in group file names
                                    // and in the progress calculation.
                                    int level = 2;

                                    // Runs until one file remains; since level one always yields
                                    // at least three batches, the loop runs at least once and the
                                    // final file is always a group file.
                                    while (currentLevelFiles.Count > 1)
                                    {
                                        Logger.Info($"=== LEVEL {level}: {currentLevelFiles.Count} dosya birleştiriliyor ===");
                                        List<string> nextLevelFiles = new List<string>();

                                        // Groups are consecutive slices of up to 10 files, keeping
                                        // the order from level one; for example, 24 files give
                                        // groups starting at 0, 10 and 20 with 10, 10 and 4 files.
                                        for (int i = 0; i < currentLevelFiles.Count; i += mergeGroupSize)
                                        {
                                            int end = Math.Min(i + mergeGroupSize, currentLevelFiles.Count);
                                            // Level number and group start index together keep
                                            // names unique across levels, for example L2_group_10
                                            // and L3_group_0.
                                            string groupFile = Path.Combine(tempDir, $"L{level}_group_{i}.pdf");

                                            Logger.Info($"Level {level} Group {i / mergeGroupSize + 1}: Birleştiriliyor ({i}-{end})");

                                            using (var outPdf = new PdfSharp.Pdf.PdfDocument())
                                            {
                                                for (int j = i; j < end; j++)
                                                {
                                                    Logger.Info($"  L{level} [{j + 1}/{currentLevelFiles.Count}]: {Path.GetFileName(currentLevelFiles[j])}");

                                                    try
                                                    {
                                                        using (var inFile = PdfReader.Open(currentLevelFiles[j], PdfDocumentOpenMode.Import))
                                                        {
                                                            foreach (var page in inFile.Pages)
                                                            {
                                                                outPdf.AddPage(page);
                                                            }
                                                        }
                                                    }
                                                    catch (Exception mergeEx)
                                                    {
                                                        Logger.Error($"L{level} Merge hatası [{j + 1}]: {currentLevelFiles[j]}", mergeEx);
                                                        throw new Exception($"Batch merge hatası: {Path.GetFileName(currentLevelFiles[j])}", mergeEx);
                                                    }

                                                    // Progress güncelle (L1-6+)
                                                    int progress = 70 + ((level - 2) * 5); // Her seviye için %5
                                                    // Each level adds up to 5 points above 70 + 5 ×
                                                    // (level − 2); for example, file 5 of 10 at level 3
                                                    // gives 75 + 2 = 77.
                                                    int levelProgress = (int)((double)(j + 1) / currentLevelFiles.Count * 5);
                                                    // The value is capped at 95, which the final copy
                                                    // step then uses, so deep merges never show a
                                                    // finished bar early.
                                                    splash.UpdateProgress(Math.Min(progress + levelProgress, 95), $"Level {level}: {j + 1}/{currentLevelFiles.Count} birleştiriliyor...");

                                                    // A collection runs after every input at these
                                                    // levels, since each input here is already a large
                                                    // merged batch.
                                                    GC.Collect();
                                                    GC.WaitForPendingFinalizers();
                                                }

                                                Logger.Info($"L{level} Group kaydediliyor: {Path.GetFileName(groupFile)}");
                                                outPdf.Save(groupFile);
                                            }

                                            nextLevelFiles.Add(groupFile);
                                            allTempFiles.Add(groupFile);

                                            GC.Collect();
                                            GC.WaitForPendingFinalizers();
                                            GC.Collect();
                                        }

                                        Logger.Info($"Level {level} tamamlandı. Sonraki seviye dosya sayısı: {nextLevelFiles.Count}");
                                        // The new, smaller list becomes the input of the next
                                        // pass; for example, 24 → 3 → 1 files.
                                        currentLevelFiles = nextLevelFiles;
                                        level++;
                                    }

                                    // Son dosyayı kopyala
                                    Logger.Info($"Final dosya kaydediliyor: {saveFileDialog.FileName}");
                                    splash.UpdateProgress(95, "Final dosya kaydediliyor...");
                                    // The last group file is copied to the chosen path,
                                    // overwriting any existing file; the temp original is deleted
                                    // in the finally block.
                                    File.Copy(currentLevelFiles[0], saveFileDialog.FileName, true);
                                    Logger.Info("Hierarchical birleştirme tamamlandı");
                                }
                                catch (Exception ex)
                                {
                                    Logger.Error("Hierarchical batch işlemi sırasında hata", ex);
                                    // The error is logged at this level and rethrown unchanged so
                                    // the task's own catch and the UI handler still see it.
                                    throw;
                                }
                                finally
                                {
                                    // Geçici dosyaları temizle
                                    splash.UpdateProgress(98, "Geçici dosyalar temizleniyor...");
                                    Logger.Info($"Temizlenecek toplam dosya: {allTempFiles.Count}");

                                    // Deletion is per file with its own catch, so one locked file
                                    // does not stop the others from being removed.
                                    foreach (var tempFile in allTempFiles)
                                    {
                                        try
                                        {
                                            if (File.Exists(tempFile))
                                            {
                                                File.Delete(tempFile);
                                                Logger.Info($"Silindi: {Path.GetFileName(tempFile)}");
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Logger.Warning($"Dosya silinemedi: {tempFile} - {ex.Message}");
                                        }
                                    }

                                    try
                                    {
                                        if (Directory.Exists(tempDir))
                                        {
                                            // The recursive delete removes the whole temp folder,
                                            // including any other files in it, and does so after
                                            // both a success and a failure.
                                            Directory.Delete(tempDir, true);
                                            Logger.Info($"Geçici klasör silindi: {tempDir}");
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Warning($"Klasör silinemedi: {tempDir} - {ex.Message}");
                                    }

                                    Logger.Info("Temizlik tamamlandı");
                                }
                            }
                        }
                        catch (Exception innerEx)
                        {
                            // Every task failure, from either branch, is logged as a crash report
                            // before it is rethrown to the awaiting UI code.
                            Logger.CrashReport(innerEx, $"Birleştirme Task hatası. Dosya sayısı: {filesToMerge.Count}");
                            throw;
                        }
                    });

                    // This runs on the UI thread after the await, so the splash window and message
                    // boxes are used on their own thread here.
                    splash.Close();
                    // The count comes from the bound list, which equals the merged count because
                    // the list cannot change while the modal steps run.
                    Logger.Info($"{FilesToMerge.Count} PDF dosyası birleştirildi: {saveFileDialog.FileName}");
                    MessageBox.Show(
                        $"{FilesToMerge.Count} dosya başarıyla birleştirildi!",
                        "Birleştirme Tamamlandı",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                    
                    // Open the merged file
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(saveFileDialog.FileName) { UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    // Closing the splash before the message box keeps the error dialog from being
                    // hidden behind the progress window.
                    splash.Close();
                    Logger.CrashReport(ex, $"PDF birleştirme hatası. Dosya sayısı: {FilesToMerge.Count}\nKayıt yolu: {saveFileDialog.FileName}");
                    MessageBox.Show(
                        $"Birleştirme sırasında bir hata oluştu:\n{ex.Message}\n\nDetaylı log: Logs/{DateTime.Now:yyyyMMddHHmmssff}.log",
                        "Birleştirme Hatası",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
            }
        }
        #endregion

        #region PDF Split Methods
        /// <summary>
        /// Single-file dialog; cancelling leaves the current FileToSplit unchanged.
        /// </summary>
        private void SelectSplitFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Filter = "PDF Dosyaları (*.pdf)|*.pdf",
                Title = "Bölünecek PDF Dosyasını Seçin"
            };

            if (dialog.ShowDialog() == true)
            {
                FileToSplit = dialog.FileName;
            }
        }

        /// <summary>
        /// Also clears the page range, so a new file starts without the range typed for the
        /// previous one.
        /// </summary>
        private void ClearSplitFile_Click(object sender, RoutedEventArgs e)
        {
            FileToSplit = null;
            SplitPageRange = "";
        }

        /// <summary>
        /// Splits FileToSplit in one of three modes. Individual and EqualParts write several files
        /// next to the chosen save path, using its name as a prefix, while Range writes the
        /// selected pages to the chosen path itself.
        /// </summary>
        private async void SplitFile_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(FileToSplit))
            {
                MessageBox.Show(
                    "Lütfen bölmek için bir PDF dosyası seçin.",
                    "Dosya Seçilmedi",
                    MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);
                return;
            }

            // The radio buttons are read here, on the UI thread, because WPF controls cannot be
            // read from the background task below.
            var selectedOption = SplitIndividualPagesRadio.IsChecked == true ? SplitOption.Individual :
                                SplitEqualPartsRadio.IsChecked == true ? SplitOption.EqualParts :
                                SplitOption.Range;

            var saveFileDialog = new SaveFileDialog
            {
                Filter = "PDF Dosyası (*.pdf)|*.pdf",
                Title = "Çıktı Konumunu Seçin",
                FileName = Path.GetFileNameWithoutExtension(FileToSplit) + "_bolunmus.pdf"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                // For Individual and EqualParts the chosen file name is used only for its folder
                // and base name; for example, "C:\out\doc_bolunmus.pdf" yields C:\out and
                // doc_bolunmus.
                string outputDirectory = Path.GetDirectoryName(saveFileDialog.FileName);
                string baseFileName = Path.GetFileNameWithoutExtension(saveFileDialog.FileName);

                var splash = new SplashWindow();
                splash.Show();
                splash.UpdateMessage("PDF dosyası bölünüyor...");

                try
                {
                    // The task reads FileToSplit, SplitPageRange and SplitPartsCount through their
                    // properties, not through controls, so no dispatcher call is needed for them.
                    await Task.Run(() =>
                    {
                        // One import-mode reader serves every mode; its pages can be added to any
                        // number of new output documents.
                        using (var inputDocument = PdfReader.Open(FileToSplit, PdfDocumentOpenMode.Import))
                        {
                            if (selectedOption == SplitOption.Individual)
                            {
                                // Her sayfayı ayrı dosya olarak kaydet
                                for (int i = 0; i < inputDocument.PageCount; i++)
                                {
                                    // Each page gets its own document, named with a 1-based
                                    // suffix: page index 0 becomes doc_page_1.pdf.
                                    using (var outputDocument = new PdfDocument())
                                    {
                                        outputDocument.AddPage(inputDocument.Pages[i]);
                                        string outputPath = Path.Combine(outputDirectory, $"{baseFileName}_page_{i + 1}.pdf");
                                        outputDocument.Save(outputPath);
                                    }

                                    // Progress güncelle
                                    int progress = (int)(((double)(i + 1) / inputDocument.PageCount) * 100);
                                    splash.UpdateProgress(progress, $"{i + 1}/{inputDocument.PageCount} sayfa işlendi...");
                                }
                            }
                            else if (selectedOption == SplitOption.Range)
                            {
                                // Belirtilen sayfa aralığını çıkart
                                var pages = ParsePageRange(SplitPageRange, inputDocument.PageCount);
                                // An unparseable or empty selection stops here, before any output
                                // is written.
                                if (pages == null || pages.Count == 0)
                                {
                                    // This lambda runs off the UI thread, so the splash is closed
                                    // through its own Dispatcher and the message box is shown
                                    // through the window's Dispatcher.
                                    splash.Dispatcher.Invoke(() => splash.Close());
                                    Logger.Warning($"Geçersiz sayfa aralığı: {SplitPageRange}");
                                    Dispatcher.Invoke(() => MessageBox.Show(
                                        "Geçersiz sayfa aralığı belirtildi. Lütfen '1-3', '5', '1,3,5-7' gibi formatlar kullanın.",
                                        "Geçersiz Aralık",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Error));
                                    // Returning from the lambda completes the task normally; the
                                    // code after the await parses the range again, finds it
                                    // invalid and returns without opening the folder.
                                    return;
                                }

                                int totalSelectedPages = pages.Count;
                                int processedPages = 0;

                                using (var outputDocument = new PdfDocument())
                                {
                                    foreach (var pageIndex in pages)
                                    {
                                        // ParsePageRange returns sorted, distinct 0-based indexes,
                                        // so the output keeps the original page order even for
                                        // text like "5,1-3".
                                        outputDocument.AddPage(inputDocument.Pages[pageIndex]);
                                        processedPages++;

                                        // Progress güncelle
                                        int progress = (int)(((double)processedPages / totalSelectedPages) * 100);
                                        splash.UpdateProgress(progress, $"{processedPages}/{totalSelectedPages} sayfa çıkarılıyor...");
                                    }

                                    // Only this mode writes to the exact path chosen in the save
                                    // dialog.
                                    outputDocument.Save(saveFileDialog.FileName);
                                }
                            }
                            else if (selectedOption == SplitOption.EqualParts)
                            {
                                // PDF'yi eşit parçalara böl; parça sayısı sayfa sayısını aşmaz (boş parça kaydedilemez)
                                int totalPages = inputDocument.PageCount;
                                // The number of parts is capped at the page count so no part is
                                // empty; for example, 5 pages with 8 requested gives 5 one-page
                                // parts.
                                int parts = Math.Min(SplitPartsCount, totalPages);

                                Logger.Info($"PDF eşit parçalara bölünüyor: {totalPages} sayfa, {parts} parça");

                                // The first remainder parts take one extra page: 10 pages in 3
                                // parts gives pagesPerPart 3 and remainder 1, so the parts have 4,
                                // 3 and 3 pages.
                                int pagesPerPart = totalPages / parts;
                                int remainder = totalPages % parts;
                                int currentPage = 0;

                                for (int partNum = 0; partNum < parts; partNum++)
                                {
                                    // Bu parçaya kaç sayfa dahil olacak
                                    int pagesInThisPart = pagesPerPart + (partNum < remainder ? 1 : 0);

                                    // The log shows 1-based page numbers; for the 10-page example,
                                    // part 2 covers pages 5 to 7.
                                    Logger.Info($"Part {partNum + 1}/{parts}: Sayfa {currentPage + 1} - {currentPage + pagesInThisPart} ({pagesInThisPart} sayfa)");

                                    using (var outputDocument = new PdfDocument())
                                    {
                                        for (int i = 0; i < pagesInThisPart; i++)
                                        {
                                            // currentPage is the 0-based start of this part; it
                                            // only moves forward, so the parts cover every page
                                            // exactly once.
                                            outputDocument.AddPage(inputDocument.Pages[currentPage + i]);
                                        }

                                        string outputPath = Path.Combine(outputDirectory, $"{baseFileName}_part_{partNum + 1}_of_{parts}.pdf");
                                        outputDocument.Save(outputPath);
                                        Logger.Info($"Part {partNum + 1} kaydedildi: {Path.GetFileName(outputPath)}");
                                    }

                                    // After the last part currentPage equals totalPages, because
                                    // the part sizes add up to the page count.
                                    currentPage += pagesInThisPart;

                                    // Progress güncelle
                                    int progress = (int)(((double)(partNum + 1) / parts) * 100);
                                    splash.UpdateProgress(progress, $"{partNum + 1}/{parts} parça oluşturuldu...");

                                    // Her 2 parçada bir GC çalıştır
                                    if (partNum % 2 == 0)
                                    {
                                        // partNum % 2 == 0 means the collection runs after the
                                        // 1st, 3rd, 5th, … part.
                                        GC.Collect();
                                        GC.WaitForPendingFinalizers();
                                    }
                                }
                            }
                        }
                    });

                    // After the await, the code runs on the UI thread again, including the
                    // early-return case of an invalid range.
                    splash.Close();
                    
                    // Success message with appropriate text
                    using (var doc = PdfReader.Open(FileToSplit, PdfDocumentOpenMode.Import))
                    {
                        // The source file is opened again here, on the UI thread, only to read the
                        // page count for the success message.
                        if (selectedOption == SplitOption.Individual)
                        {
                            Logger.Info($"PDF {doc.PageCount} sayfaya bölündü: {FileToSplit}");
                            MessageBox.Show(
                                $"Dosya başarıyla {doc.PageCount} sayfaya bölündü.",
                                "Bölme Tamamlandı",
                                MessageBoxButton.OK,
                                MessageBoxImage.Information);
                        }
                        else if (selectedOption == SplitOption.EqualParts)
                        {
                            // The same Math.Min cap as in the split loop, so the reported part
                            // count matches the number of files written.
                            Logger.Info($"PDF {Math.Min(SplitPartsCount, doc.PageCount)} eşit parçaya bölündü: {FileToSplit}");
                            MessageBox.Show(
                                $"Dosya başarıyla {Math.Min(SplitPartsCount, doc.PageCount)} eşit parçaya bölündü.",
                                "Bölme Tamamlandı",
                                MessageBoxButton.OK,
                                MessageBoxImage.Information);
                        }
                        else
                        {
                            // Parsing the range again lets this code spot the invalid-range case,
                            // whose message was already shown inside the task.
                            var pages = ParsePageRange(SplitPageRange, doc.PageCount);
                            if (pages == null || pages.Count == 0)
                            {
                                // Returning here also skips opening the output folder, since no
                                // file was written for an invalid range.
                                return;
                            }
                            Logger.Info($"{pages.Count} sayfa çıkarıldı: {saveFileDialog.FileName}");
                            MessageBox.Show(
                                $"{pages.Count} sayfa başarıyla çıkarıldı.",
                                "Bölme Tamamlandı",
                                MessageBoxButton.OK,
                                MessageBoxImage.Information);
                        }
                    }
                    
                    // Open the output directory
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(outputDirectory) { UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    splash.Close();
                    Logger.Error("PDF bölme hatası", ex);
                    MessageBox.Show(
                        $"Bölme sırasında bir hata oluştu: {ex.Message}",
                        "Bölme Hatası",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
            }
        }

        // Sayfa aralığı metnini parse et: "1-3,5,7-9" -> [0,1,2,4,6,7,8] (0-based)
        private List<int> ParsePageRange(string range, int maxPage)
        {
            // A SortedSet removes duplicate pages and keeps ascending order: for example,
            // "5,1-3,2" gives 0,1,2,4.
            var pages = new SortedSet<int>();

            // Null, empty or whitespace-only text gives null, not an empty list; callers treat
            // both as an invalid range.
            if (string.IsNullOrWhiteSpace(range))
                return null;

            try
            {
                // No trimming is done, but int.Parse accepts leading and trailing white space, so
                // "1 - 3, 5" still parses.
                var parts = range.Split(',');
                foreach (var part in parts)
                {
                    // Any part with a hyphen counts as a range; a part such as "-2" splits into an
                    // empty start, which makes int.Parse throw, so the whole result becomes null.
                    if (part.Contains('-'))
                    {
                        // Aralık: "1-3"
                        var bounds = part.Split('-');
                        // Only the first two pieces are read, so "1-3-9" behaves like "1-3".
                        int start = int.Parse(bounds[0]);
                        int end = int.Parse(bounds[1]);

                        // A reversed range such as "5-2" adds nothing, because the loop does not
                        // run when start is greater than end.
                        for (int i = start; i <= end; i++)
                        {
                            // Page numbers outside 1..maxPage are skipped, not rejected: with
                            // maxPage 5, "0-2,9" gives indexes 0 and 1.
                            if (i > 0 && i <= maxPage)
                                pages.Add(i - 1); // 0-based
                        }
                    }
                    else
                    {
                        // Tek sayfa: "5"
                        int pageNum = int.Parse(part);
                        // A single number gets the same bounds check; "7" on a 5-page file adds
                        // nothing and can leave the result empty.
                        if (pageNum > 0 && pageNum <= maxPage)
                            pages.Add(pageNum - 1); // 0-based
                    }
                }
            }
            catch
            {
                // Any parse error, for example "a" or an empty part from "1,,3", makes the whole
                // range invalid instead of keeping the parts that did parse.
                return null;
            }

            // All parts may have parsed while no page fell in range; that returns an empty list,
            // which callers also reject.
            return pages.ToList();
        }
        #endregion

        #region PDF Compress Methods
        /// <summary>
        /// Single-file dialog; cancelling keeps the current FileToCompress.
        /// </summary>
        private void SelectCompressFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Filter = "PDF Dosyaları (*.pdf)|*.pdf",
                Title = "Sıkıştırılacak PDF Dosyasını Seçin"
            };

            if (dialog.ShowDialog() == true)
            {
                FileToCompress = dialog.FileName;
            }
        }

        private void ClearCompressFile_Click(object sender, RoutedEventArgs e)
        {
            // Only the path is cleared; the compression checkboxes keep their state.
            FileToCompress = null;
        }

        /// <summary>
        /// Writes a compressed copy of FileToCompress to a chosen path, with either
        /// AdvancedPdfCompression or PdfSharp save options, then reports the size change. The
        /// source file is read and never overwritten by this method.
        /// </summary>
        private async void CompressFile_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(FileToCompress))
            {
                MessageBox.Show(
                    "Lütfen sıkıştırmak için bir PDF dosyası seçin.",
                    "Dosya Seçilmedi",
                    MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);
                return;
            }

            var saveFileDialog = new SaveFileDialog
            {
                Filter = "PDF Dosyası (*.pdf)|*.pdf",
                Title = "Sıkıştırılmış PDF'yi Kaydet",
                FileName = Path.GetFileNameWithoutExtension(FileToCompress) + "_compressed.pdf"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                var splash = new SplashWindow();
                splash.Show();
                splash.UpdateMessage("PDF Compressed...");

                try
                {
                    // The original size is read before the work starts; a missing file throws here
                    // and goes to the catch below.
                    long originalSize = new FileInfo(FileToCompress).Length;
                    // The checkbox is read on the UI thread, before the background task starts.
                    bool useAdvancedCompression = UseAdvancedCompressionCheck.IsChecked == true;

                    // Progress updates are sent from this background thread; the splash is closed
                    // only after the await, back on the UI thread.
                    await Task.Run(() =>
                    {
                        if (useAdvancedCompression)
                        {
                            // GELİŞMİŞ SIKIŞTIRMA: iTextSharp ile agresif sıkıştırma
                            splash.UpdateProgress(20, "Gelişmiş sıkıştırma başlatılıyor...");

                            // The grayscale checkbox is read through Dispatcher.Invoke because
                            // this code runs off the UI thread, where WPF controls cannot be
                            // accessed.
                            bool success = Helpers.AdvancedPdfCompression.CompressWithITextSharp(
                                FileToCompress,
                                saveFileDialog.FileName,
                                convertToGrayscale: Dispatcher.Invoke(() => ConvertToGrayscaleCheck.IsChecked == true));

                            // A false result is turned into an exception so it takes the same
                            // catch path as other failures, and the size report is skipped.
                            if (!success)
                            {
                                throw new Exception("iTextSharp sıkıştırma başarısız oldu");
                            }

                            splash.UpdateProgress(100, "İşlem tamamlandı!");
                        }
                        else
                        {
                            // STANDART SIKIŞTIRMA: PdfSharp ile temel sıkıştırma
                            splash.UpdateProgress(20, "PDF dosyası açılıyor...");

                            // Modify mode loads the document so it can be written out again with
                            // new options; saving to the new path below leaves the source file
                            // unchanged.
                            using (var document = PdfSharp.Pdf.IO.PdfReader.Open(FileToCompress, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Modify))
                            {
                                // The options below only change how PdfSharp encodes the file when
                                // it saves; they take effect in the Save call.
                                splash.UpdateProgress(40, "Dosya optimize ediliyor...");

                                // MAKSIMUM SIKISTIRMA AYARLARI
                                var options = document.Options;

                                // En yüksek sıkıştırma seviyesi (BestCompression)
                                options.FlateEncodeMode = PdfSharp.Pdf.PdfFlateEncodeMode.BestCompression;

                                // JPEG görseller için her zaman Flate kodlayıcı kullan
                                options.UseFlateDecoderForJpegImages = PdfSharp.Pdf.PdfUseFlateDecoderForJpegImages.Always;

                                // İçerik akışlarını sıkıştır
                                options.CompressContentStreams = true;

                                // Sıkıştırmayı kapatma
                                options.NoCompression = false;

                                // CCITT sıkıştırma (siyah-beyaz görseller için)
                                options.EnableCcittCompressionForBilevelImages = true;

                                splash.UpdateProgress(60, "Dosya optimize ediliyor...");

                                // Gri tonlamaya çevir seçeneği işaretliyse
                                if (Dispatcher.Invoke(() => ConvertToGrayscaleCheck.IsChecked == true))
                                {
                                    // NOT: PdfSharp'ta direkt grayscale conversion yok
                                }

                                splash.UpdateProgress(80, "Dosya kaydediliyor...");
                                // Saving under the chosen name produces the output that FileInfo
                                // measures afterwards.
                                document.Save(saveFileDialog.FileName);
                            }

                            splash.UpdateProgress(100, "İşlem tamamlandı!");
                        }
                    });

                    splash.Close();

                    long newSize = new FileInfo(saveFileDialog.FileName).Length;
                    // Percentage saved relative to the original: 2,000,000 bytes down to 1,500,000
                    // gives 25.00; an output larger than the input gives a negative value.
                    double reduction = 100 - ((double)newSize / originalSize * 100);

                    // The label reuses the flag read before the task, so it names the path that
                    // actually ran.
                    string method = useAdvancedCompression ? "Gelişmiş (iTextSharp)" : "Standart (PdfSharp)";
                    Logger.Info($"PDF sıkıştırıldı ({method}): {FileToCompress} -> {saveFileDialog.FileName} (Boyut azaltma: %{reduction:F2})");
                    
                    MessageBox.Show(
                        $"Sıkıştırma tamamlandı! ({method})\n\nDosya boyutu %{reduction:F2} oranında azaltıldı.",
                        "Sıkıştırma Başarılı",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);

                    // Sonuç dosyasını aç
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(saveFileDialog.FileName) { UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    splash.Close();
                    Logger.Error("PDF sıkıştırma hatası", ex);
                    MessageBox.Show(
                        $"Sıkıştırma sırasında bir hata oluştu: {ex.Message}",
                        "Sıkıştırma Hatası",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
            }
        }
        #endregion
    }
}
