using System.Windows;

namespace PdfOptimizer
{
    public partial class SplashWindow : Window
    {
        public SplashWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Mesaj satırını günceller; Task.Run içinden de çağrılabilir
        /// </summary>
        public void UpdateMessage(string message)
        {
            Dispatcher.Invoke(() => MessageText.Text = message);
        }

        /// <summary>
        /// İlerleme çubuğunu (0-100) ve mesajı günceller; Task.Run içinden de çağrılabilir
        /// </summary>
        public void UpdateProgress(int progress, string message)
        {
            Dispatcher.Invoke(() =>
            {
                ProgressBar.Value = progress;
                MessageText.Text = message;
            });
        }
    }
}
