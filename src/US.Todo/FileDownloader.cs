/*
 * Checks a configured web folder for a newer build and, if the user agrees, downloads and launches
 * it. The constructor starts a worker thread that reads the version XML into cvi. If a newer
 * version is found, the worker asks the user on the UI thread and opens a modal progress window
 * bound to this object. Download then starts a second thread that streams the file into memory and
 * saves it under the common application data folder. The UI hears about progress, completion and
 * failure through Dispatcher-marshalled calls and PropertyChanged; a successful download starts
 * the file and shuts the application down.
 */
using System;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Xml;
using System.Net;
using System.Windows;
using System.IO;
using System.Diagnostics;
using System.Windows.Controls;
using System.Threading;
using Microsoft.Win32;
using System.Collections;
using US.OpenServer;
using US.Todo.Views;
using System.Reflection;

namespace US.Todo
{
    public class FileDownloader : INotifyPropertyChanged
    {
        #region Private Constants
        /// <summary>
        /// Read once from the "UpdateUrl" app setting and joined to file names with plain
        /// concatenation, so the setting must end with a path separator.
        /// </summary>
        private static readonly string WEB_DIRECTORY = System.Configuration.ConfigurationManager.AppSettings["UpdateUrl"];
        private const string VERSION_FILE   = "Versions.xml";
        /// <summary>
        /// Only the first element with this tag is read; its attributes carry the version number,
        /// the size and the file names.
        /// </summary>
        private const string KEY            = "todo";
        private const string NUMBER_VALUE   = "number";
        private const string SIZE_VALUE     = "size";
        private const string FILE_VALUE     = "file";
        private const string FILEX64_VALUE  = "filex64";
        #endregion

        #region Private Variables
        /// <summary>
        /// Set by Cancel and polled by the download loop before each read.
        /// </summary>
        private bool cancel;
        /// <summary>
        /// When false, check errors and the "no updates" case stay silent.
        /// </summary>
        private bool isManualRequest;
        /// <summary>
        /// Assigned both while reading the version file and while downloading.
        /// </summary>
        private Stream responseStream;
        private Logger logger;
        /// <summary>
        /// Stays null unless GetLatestVersionInfo finds a strictly newer version; DownloadThread
        /// reads it without a null check.
        /// </summary>
        private CurrentVersionInfo cvi;
        /// <summary>
        /// Assigned just before ShowDialog, so DownloadFailed can close it later.
        /// </summary>
        private DownloadLatestVersionWindow window;
        #endregion

        #region Constructor

        /// <summary>
        /// Creating the object is enough to start a check; the version query runs at once on a new
        /// thread.
        /// </summary>
        public FileDownloader(Logger logger, bool isManualRequest = false)
        {

            this.logger = logger;
            this.isManualRequest = isManualRequest;
            new Thread(UpdateVersionThread).Start();
        }
        #endregion

        #region Thread Functions

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so this thread blocks until the question and the modal
        /// progress window have both closed.
        /// </summary>
        private void UpdateVersionThread()
        {
            try
            {
                GetLatestVersionInfo();

                if (cvi != null)
                {
                    Application.Current.Dispatcher.Invoke(new OnNewVersionAvailableDelegate(OnNewVersionAvailable));
                }
                else if(this.isManualRequest)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        MessageBox.Show("There are no updates at this time.");
                    });
                }
            }
            catch (Exception ex)
            {
                // A check at start stays silent; one the user asked for shows why it failed.
                if (this.isManualRequest)
                    Application.Current.Dispatcher.Invoke(() => MessageBoxExtensions.Show(ex));
            }
        }

        /// <summary>
        /// Runs on the UI thread and blocks in ShowDialog until the progress window closes.
        /// </summary>
        private void OnNewVersionAvailable()
        {
            try
            {
                MessageBoxResult result = MessageBoxExtensions.AskQuestion("A new version is available.\r\n\r\nWould you like to download and install the latest version?");
                if (result == MessageBoxResult.Yes)
                {
                    // Set before the window is created so its progress range is in bytes from the
                    // start.
                    Maximum = cvi.Size;

                    this.window = new DownloadLatestVersionWindow(this);
                    this.window.Owner = Application.Current.MainWindow;
                    this.window.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBoxExtensions.Show(ex);
            }
        }

        private delegate void OnNewVersionAvailableDelegate();


        #endregion

        #region Private Functions

        private void GetLatestVersionInfo()
        {

            try
            {
                // Cleared first so a failed or non-newer check always leaves null behind.
                cvi = null;

                WebRequest request = WebRequest.Create(WEB_DIRECTORY + VERSION_FILE);
                XmlDocument xdoc = new XmlDocument();
                using (WebResponse response = request.GetResponse())
                using (responseStream = response.GetResponseStream())
                {
                    xdoc.Load(responseStream);
                }

                XmlNodeList todoNodes = xdoc.GetElementsByTagName(KEY);

                // A document without the element counts as a failure and goes to the catch below.
                if (todoNodes.Count < 1)
                    throw new Exception("Element 'todo' not found.");

                Hashtable attributes = new Hashtable();

                for (int i = 0; i < todoNodes[0].Attributes.Count; ++i)
                {
                    attributes.Add(todoNodes[0].Attributes[i].Name, todoNodes[0].Attributes[i].Value);
                }

                // A missing number attribute yields null, and Split then throws into the catch.
                string newVersionNumber = (string)attributes[NUMBER_VALUE];

                string[] newVersionParts = newVersionNumber.Split('.');

                Assembly assembly = Assembly.GetExecutingAssembly();
                Version version = assembly.GetName().Version;

                string[] currentVersionParts = version.ToString().Split('.');

                if (newVersionParts.Length == 4 && currentVersionParts.Length == 4)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        if (Convert.ToInt32(newVersionParts[i]) > Convert.ToInt32(currentVersionParts[i]))
                        {
                            cvi = new CurrentVersionInfo();
                            cvi.Number = newVersionNumber;
                            // A missing size attribute gives null, which Convert.ToInt32 turns
                            // into 0.
                            cvi.Size = Convert.ToInt32((string)attributes[SIZE_VALUE]);
                            cvi.X86FileName = (string)attributes[FILE_VALUE];

                            // The 64-bit file is optional; without it, FileName falls back to the
                            // x86 file.
                            if(attributes.ContainsKey(FILEX64_VALUE))
                                cvi.X64FileName = (string)attributes[FILEX64_VALUE];

                            break;
                        }

                        if (Convert.ToInt32(newVersionParts[i]) < Convert.ToInt32(currentVersionParts[i]))
                            break;
                    }
                }
            }
            catch (Exception)
            {
                if (this.isManualRequest)
                    throw;
            }
        }

        /// <summary>
        /// Each call starts a new thread, and cvi must already be set.
        /// </summary>
        public void Download()
        {
            new Thread(DownloadThread).Start();
        }

        public void Cancel()
        {
            this.cancel = true;
        }

        /// <summary>
        /// The inner catch passes download and save errors to DownloadFailed; the outer catch only
        /// logs.
        /// </summary>
        private void DownloadThread()
        {
            byte[] data;
            byte[] buffer;
            int bytesReceived;
            int numberOfBytesRead;

            try
            {
                try
                {
                    buffer = new byte[4096];
                    bytesReceived = 0;

                    WebRequest request = WebRequest.Create(WEB_DIRECTORY + cvi.FileName);
                    using (WebResponse response = request.GetResponse())
                    {
                        lock (this)
                            responseStream = response.GetResponseStream();

                        // The expected size is only the starting capacity, and the stream grows if
                        // more bytes arrive.
                        using (MemoryStream memoryStream = new MemoryStream(cvi.Size))
                        {
                            numberOfBytesRead = 0;
                            do
                            {
                                // A cancel returns before the next read, so no file is written and
                                // neither DownloadComplete nor DownloadFailed runs.
                                if (this.cancel)
                                    return;

                                // Read returns 0 at the end of the stream; that last pass writes
                                // nothing but still reports progress. For a 10,000-byte file read
                                // in full 4096-byte chunks, the reports are 4096, 8192, 10000 and
                                // 10000.
                                numberOfBytesRead = responseStream.Read(buffer, 0, buffer.Length);
                                memoryStream.Write(buffer, 0, numberOfBytesRead);

                                bytesReceived += numberOfBytesRead;

                                UpdateProgress(bytesReceived);

                            } while (numberOfBytesRead != 0);

                            data = memoryStream.ToArray();
                        }
                    }

                    // USPath.Initialize must have run; otherwise the path is null and
                    // CreateDirectory below throws.
                    string fileName = USPath.CommonApplicationDataPath + "\\" + cvi.FileName;

                    if (!Directory.Exists(USPath.CommonApplicationDataPath))
                        Directory.CreateDirectory(USPath.CommonApplicationDataPath);

                    FileInfo fi = new FileInfo(fileName);

                    // An earlier copy is deleted because FileMode.CreateNew throws if the file
                    // exists.
                    if (fi.Exists)
                        fi.Delete();

                    using(FileStream fs = new FileStream(fileName, FileMode.CreateNew))
                    {
                        fs.Write(data, 0, data.Length);
                    }

                    DownloadComplete(fileName);
                }
                catch (Exception ex)
                {
                    DownloadFailed(ex);
                }
            }
            catch (Exception ex)
            {
                logger.Log(ex);
            }
        }
        #endregion

        #region Thread Marshler Functions
        /// <summary>
        /// Off the UI thread, it re-invokes itself through the Dispatcher and returns; Invoke
        /// waits, so the download thread pauses for each update.
        /// </summary>
        private void UpdateProgress(int bytesReceived)
        {
            try
            {
                // If we have manaully created this thread then we need to marshal the results to
                // the progress monitor's thread.
                if (!Application.Current.Dispatcher.CheckAccess())
                {
                    Application.Current.Dispatcher.Invoke(new UpdateProgressDelegate(UpdateProgress), bytesReceived);
                    return;
                }

                // Holds the byte count, not a percentage, and is read against Maximum, which was
                // set to the expected size.
                this.PercentComplete = bytesReceived;
                OnPropertyChanged("PercentComplete");

                this.StatusMessage = bytesReceived.ToString() + " bytes received";
                OnPropertyChanged("StatusMessage");
            }
            catch (Exception ex)
            {
                logger.Log(ex);
            }
        }

        private delegate void UpdateProgressDelegate(int bytesReceived);

        /// <summary>
        /// Starts the saved file and then shuts the application down; if Process.Start throws, the
        /// error is logged and the application keeps running.
        /// </summary>
        private void DownloadComplete(string fileName)
        {
            try
            {
                // If we have manaully created this thread then we need to marshal the results to
                // the progress monitor's thread.
                if (!Application.Current.Dispatcher.CheckAccess())
                {
                    Application.Current.Dispatcher.Invoke(new DownloadCompleteDelegate(DownloadComplete), fileName);
                    return;
                }

                ProcessStartInfo psi = new ProcessStartInfo(fileName);
                Process.Start(psi);

                 Application.Current.Shutdown();

            }
            catch (Exception ex)
            {
                logger.Log(ex);
            }
        }

        /// <summary>
        /// Shows the error on the UI thread and closes the progress window, which was assigned
        /// before Download could be reached.
        /// </summary>
        private void DownloadFailed(Exception ex)
        {
            try
            {
                // If we have manaully created this thread then we need to marshal the results to
                // the progress monitor's thread.
                if (!Application.Current.Dispatcher.CheckAccess())
                {
                    Application.Current.Dispatcher.Invoke(new DownloadFailedDelegate(DownloadFailed), ex);
                    return;
                }

                MessageBoxExtensions.Show(ex);
                window.Close();
            }
            catch (Exception)
            {
                // Logs the download exception passed in, not the one that ended the display.
                logger.Log(ex);
            }
        }


        private delegate void DownloadCompleteDelegate(string fileName);
        private delegate void DownloadFailedDelegate(Exception ex);
        #endregion

        #region Properties

        public int PercentComplete { get; set; }
        /// <summary>
        /// Stays 100 until OnNewVersionAvailable sets it to the expected size.
        /// </summary>
        public int Maximum
        {
            get
            {
                return maximum;
            }

            set
            {
                maximum = value;
            }
        }
        private int maximum = 100;

        /// <summary>
        /// DefaultValue does not set the property, so it stays null until the first progress
        /// update.
        /// </summary>
        [System.ComponentModel.DefaultValue("Downloading...")]
        public string StatusMessage { get; set; }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }

    /// <summary>
    /// Holds the attributes of the remote version entry that GetLatestVersionInfo found newer.
    /// </summary>
    public class CurrentVersionInfo
    {
        public string Number;
        public int Size;
        public string X86FileName;
        public string X64FileName;

        public string FileName
        {
            // Without a 64-bit name the x86 file is used. With both names, a 64-bit process gets
            // X64FileName and a 32-bit process gets X86FileName.
            get { return string.IsNullOrEmpty(X64FileName) ? X86FileName : (Environment.Is64BitProcess ? X64FileName : X86FileName); }
        }
    }
}
