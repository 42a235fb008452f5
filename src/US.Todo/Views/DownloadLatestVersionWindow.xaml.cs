/*
 * Dialog that shows a FileDownloader's progress by binding to it directly. The download starts
 * when the window loads, and Cancel stops it before closing with false.
 */
namespace US.Todo.Views
{
    /// <summary>
    /// Interaction logic for DownloadLatestVersionWindow.xaml
    /// </summary>
    public partial class DownloadLatestVersionWindow
    {
        private FileDownloader fileDownloader;

        public DownloadLatestVersionWindow(FileDownloader fileDownloader)
        {
            this.fileDownloader = fileDownloader;
            // The downloader is the data context, so the XAML's bindings read the downloader's own
            // properties.
            DataContext = fileDownloader;
            InitializeComponent();
        }

        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            fileDownloader.Cancel();
            DialogResult = false;
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            fileDownloader.Download();
        }
    }
}
