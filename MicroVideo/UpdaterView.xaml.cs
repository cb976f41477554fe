/*
 * Checks a web server for a newer build of the running program, downloads it and starts its
 * installer. UpdaterView runs the check on a background thread at load and posts the result to the
 * UI thread. From then on, btnOk's caption carries the state: 下载 means download and 安装 means
 * install, and the click handler branches on that text. downSaveFile links the two clicks, since
 * the download stores the path and the install reads it. UpdaterUtility reads the version and the
 * download file name from an AutoUpdaterInfo.Xml on the configured domain; it also formats byte
 * counts and builds the login token that CourseTocView puts in its URL.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.IO;
using System.Web;
using System.Xml;
using System.Net;
using System.Text;
using System.Windows.Documents;
using System.Threading;
using System.Net.Mail;
using System.Diagnostics;
using System.Reflection;
using System.Xaml;
using Ionic.Zip;
using System.Configuration;
using CustomControl;
using ZalneNix;


namespace MicroVideo
{
    /// <summary>
    /// UpdaterView.xaml 的交互逻辑
    /// </summary>
    public partial class UpdaterView : Window
    {
        /// <summary>
        /// Full local path of the downloaded file. The download branch sets it and the install
        /// branch reads it, so installing only works after a download in the same window.
        /// </summary>
        private string downSaveFile;

        public UpdaterView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The button stays disabled until CheckVersion reports. The check runs on its own thread
        /// so the window appears without waiting on the network.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ProgressBar1.Visibility = System.Windows.Visibility.Hidden;
            btnOk.IsEnabled = false;

            Thread bgThread = new Thread(new ThreadStart(CheckVersion));
            bgThread.Start();
        }
        private void CheckVersion()
        {
            // RemoteVersion returns an empty string when the server can't be read. That fails
            // TryParse below and leads to the no-update message.
            var local = UpdaterUtility.LocalVersion();
            // Compared as versions, not as text: 1.10.0.0 is newer than 1.9.0.0.
            Version remote;
            if (Version.TryParse(UpdaterUtility.RemoteVersion(), out remote) && remote > new Version(local))
            {
                // BeginInvoke passes the control updates to the UI thread, since CheckVersion runs
                // on the background thread.
                this.Dispatcher.BeginInvoke(new Action(delegate
                {
                    lblStatus.Content = "存在可用的更新程序，可以下载更新！";
                    btnOk.IsEnabled = true;
                    btnOk.Content = "下载";
                }));
            }
            else
            {
                // Both branches set the caption to the download text; only the enabled state
                // differs.
                this.Dispatcher.BeginInvoke(new Action(delegate
                {
                    lblStatus.Content = "暂时没有可用的更新程序！";
                    btnOk.IsEnabled = false;
                    btnOk.Content = "下载";
                }));
            }
        }
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (btnOk.Content.ToString() == "下载")
                {
                    string url = UpdaterUtility.DownloadFileUrl();
                    // The saved file is named after the last path segment of the URL and placed in
                    // a Download folder under the user's temp directory.
                    string downFile = url.Substring(url.LastIndexOf('/') + 1);
                    string tempPath = Path.Combine(Path.GetTempPath(), "Download");
                    if (!Directory.Exists(tempPath))
                    {
                        Directory.CreateDirectory(tempPath);
                    }
                    downSaveFile = Path.Combine(tempPath, downFile);

                    // Disabled while downloading, so a second click can't start another download
                    // to the same file.
                    btnOk.IsEnabled = false;
                    ProgressBar1.Visibility = System.Windows.Visibility.Visible;
                    WebClient Client = new WebClient();
                    // WebClient raises its completion and progress events through the
                    // synchronization context of the thread that started the download. Here that
                    // is the UI thread, so these handlers can set controls directly.
                    Client.DownloadFileCompleted += new AsyncCompletedEventHandler((s, e_AsyncCompletedEventArgs) =>
                    {
                        if (e_AsyncCompletedEventArgs.Error == null)
                        {
                            lblStatus.Content = "程序已经下载完成，你可以安装更新程序了！";
                            ProgressBar1.Visibility = System.Windows.Visibility.Hidden;
                            btnOk.IsEnabled = true;
                            btnOk.Content = "安装";
                        }
                        else
                        {
                            // On failure the caption goes back to the download text, so the next
                            // click retries the download.
                            lblStatus.Content = e_AsyncCompletedEventArgs.Error.Message;
                            ProgressBar1.Visibility = System.Windows.Visibility.Hidden;
                            btnOk.IsEnabled = true;
                            btnOk.Content = "下载";
                        }
                    });
                    Client.DownloadProgressChanged += new DownloadProgressChangedEventHandler((s, e_DownloadProgressChangedEventArgs) =>
                    {
                        lblStatus.Content = string.Format("文件正在下载... （{0} / {1}）", UpdaterUtility.FileSizeString(e_DownloadProgressChangedEventArgs.BytesReceived), UpdaterUtility.FileSizeString(e_DownloadProgressChangedEventArgs.TotalBytesToReceive));
                        ProgressBar1.Value = e_DownloadProgressChangedEventArgs.ProgressPercentage;
                    });
                    Client.DownloadFileAsync(new Uri(url), downSaveFile);
                }
                else if (btnOk.Content.ToString() == "安装")
                {
                    string appPath = "";

                    FileInfo fileInfo = new FileInfo(downSaveFile);
                    // An .exe is run as it is; a file with any other extension is treated as a zip
                    // archive.
                    if (!string.IsNullOrEmpty(fileInfo.Extension) && fileInfo.Extension.ToLower() == ".exe")
                    {
                        appPath = downSaveFile;
                    }
                    else
                    {
                        // The archive is extracted beside itself into a folder named after it
                        // without the extension, so Download\setup.zip goes to Download\setup.
                        // Existing files there are overwritten.
                        string ExtractFolder = downSaveFile.Substring(0, downSaveFile.LastIndexOf('.'));
                        ReadOptions OptimizedReadWithExplicitEncoding = new ReadOptions();
                        // Entry names are decoded with Encoding.Default, which is the system code
                        // page on .NET Framework.
                        OptimizedReadWithExplicitEncoding.Encoding = Encoding.Default;
                        using (ZipFile zip = ZipFile.Read(downSaveFile, OptimizedReadWithExplicitEncoding))
                        {
                            foreach (ZipEntry entry in zip)
                            {
                                entry.Extract(ExtractFolder, ExtractExistingFileAction.OverwriteSilently);
                            }
                        }

                        List<string> filelist = new List<string>();
                        string fileParttern = "*.exe";
                        // SearchFiles lists a folder's own matches before those of its subfolders,
                        // so the .exe nearest the top is taken. .msi files are looked for only
                        // when no .exe exists.
                        UpdaterUtility.SearchFiles(ExtractFolder, fileParttern, ref filelist);
                        if (filelist.Count > 0)
                        {
                            appPath = filelist[0];
                        }
                        else
                        {
                            fileParttern = "*.msi";
                            UpdaterUtility.SearchFiles(ExtractFolder, fileParttern, ref filelist);
                            if (filelist.Count > 0)
                            {
                                appPath = filelist[0];
                            }
                        }
                    }
                    // If no installer was found, nothing happens and the window stays as it is.
                    if (!string.IsNullOrEmpty(appPath))
                    {
                        this.Hide();
                        System.Diagnostics.Process.Start(appPath);

                        // Ends every process named after the entry assembly's main module without
                        // its extension, this one included. A module named App.exe gives App, and
                        // then App.vshost.
                        Assembly curAssemblyEntry = Assembly.GetEntryAssembly();
                        string appName = curAssemblyEntry.ManifestModule.Name.Substring(0, curAssemblyEntry.ManifestModule.Name.LastIndexOf('.'));
                        foreach (Process p in Process.GetProcessesByName(appName))
                        {
                            p.Kill();
                        }
                        appName += ".vshost";
                        foreach (Process p in Process.GetProcessesByName(appName))
                        {
                            p.Kill();
                        }
                    }
                    
                }

            }
            catch (Exception ex)
            {
                // Any exception in either branch, such as a bad URL or an unreadable archive, is
                // shown in a message box.
                MessageBox.Show(ex.Message, "出错信息", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }

    public static class UpdaterUtility
    {
        /// <summary>
        /// Returns the file version resource of the entry assembly's file as a string; CheckVersion
        /// parses it with new Version.
        /// </summary>
        public static string LocalVersion()
        {
            Assembly curAssembly = Assembly.GetEntryAssembly();
            return FileVersionInfo.GetVersionInfo(curAssembly.Location).FileVersion;
        }

        public static string RemoteVersion()
        {
            string remoteVersion = "";

            AppSettings settings = new AppSettings();
            string updaterPath = System.Configuration.ConfigurationManager.AppSettings["UpdaterPath"];
            if (string.IsNullOrEmpty(updaterPath))
                updaterPath = "updater";

            string strXmlPath = string.Format("http://{0}/{1}/AutoUpdaterInfo.Xml", settings.Domain, updaterPath);
            try
            {
                XmlTextReader Reader = new XmlTextReader(strXmlPath);
                // With DTD processing set to Ignore, a DOCTYPE in the file is skipped instead of
                // raising an error.
                Reader.DtdProcessing = DtdProcessing.Ignore;
                while (Reader.Read())
                {
                    if (Reader.Name == "Version")
                    {
                        remoteVersion = Reader.ReadInnerXml();
                        break;
                    }
                }
                Reader.Close();
            }
            catch
            {
            }
            return remoteVersion;
        }

        /// <summary>
        /// Uses the same lookup as RemoteVersion but reads the DownloadFile element, whose text is
        /// appended to the same base, so a value of setup.zip points beside the XML file. Returns
        /// empty when the file or the element can't be read.
        /// </summary>
        public static string DownloadFileUrl()
        {
            string url = "";

            AppSettings settings = new AppSettings();
            string updaterPath = System.Configuration.ConfigurationManager.AppSettings["UpdaterPath"];
            if (string.IsNullOrEmpty(updaterPath))
                updaterPath = "updater";

            string strXmlPath = string.Format("http://{0}/{1}/AutoUpdaterInfo.Xml", settings.Domain, updaterPath);
            try
            {
                XmlTextReader Reader = new XmlTextReader(strXmlPath);
                Reader.DtdProcessing = DtdProcessing.Ignore;
                while (Reader.Read())
                {
                    if (Reader.Name == "DownloadFile")
                    {
                        url = string.Format("http://{0}/{1}/{2}", settings.Domain, updaterPath, Reader.ReadInnerXml());
                        break;
                    }
                }
                Reader.Close();
            }
            catch
            {
            }
            return url;
        }

        /// <summary>
        /// Works depth-first: files in folder that match the pattern are added before it recurses
        /// into each subfolder. Results accumulate in filelist, which this method never clears.
        /// </summary>
        public static void SearchFiles(string folder, string fileParttern, ref List<string> filelist)
        {
            DirectoryInfo dir = new DirectoryInfo(folder);
            foreach (FileInfo file in dir.GetFiles(fileParttern))
            {
                filelist.Add(file.FullName);
            }
            foreach (DirectoryInfo subdir in dir.GetDirectories())
            {
                SearchFiles(subdir.FullName, fileParttern, ref filelist);
            }
        }

        /// <summary>
        /// Units step by 1024 and each threshold is strict: 1024 gives 1024.00 Bytes, 1536 gives
        /// 1.50 KB and 5242880 gives 5.00 MB. The current culture decides the decimal separator.
        /// </summary>
        public static string FileSizeString(long bytes)
        {
            if (bytes > (1024 * 1024 * 1024))
            {
                return string.Format("{0:0.00} GB", (((float)bytes) / (1024 * 1024 * 1024)));
            }
            else if (bytes > (1024 * 1024))
            {
                return string.Format("{0:0.00} MB", (((float)bytes) / (1024 * 1024)));
            }
            else if (bytes > 1024)
            {
                return string.Format("{0:0.00} KB", (((float)bytes)) / 1024);
            }
            else
            {
                return string.Format("{0:0.00} Bytes", bytes);
            }

        }

        /// <summary>
        /// Packs a LoginInfo into XML: the user name encrypted by DESEncrypt, the password as
        /// stored and IssueDate set to now. The XML is then turned into UTF-8 bytes, Base64 and
        /// finally URL encoding, so the +, / and = of Base64 survive in a query string.
        /// </summary>
        public static string GetLoginToken()
        {
            string loginToken = "";
            using (StringWriter output = new StringWriter())
            {
                AppSettings _Settings = new AppSettings();
                LanvorioHelperLibrary.DESEncrypt DESCipher = new LanvorioHelperLibrary.DESEncrypt();
                LanvorioHelperLibrary.LoginInfo loginInfo = new LanvorioHelperLibrary.LoginInfo();
                ZalneNix.LoginInfoSettings loginInfoSettings = new ZalneNix.LoginInfoSettings();
                loginInfoSettings.Read();
                // Credentials come from LoginInfoSettings when it holds a domain and from
                // AppSettings otherwise, the same choice myCourse_Click makes for the domain.
                if (!string.IsNullOrEmpty(loginInfoSettings.Domain))
                {
                    loginInfo.UserName = DESCipher.EncryptString(loginInfoSettings.UserName);
                    loginInfo.Password = loginInfoSettings.PassWord;
                    loginInfo.IssueDate = DateTime.Now;
                }
                else
                {
                    loginInfo.UserName = DESCipher.EncryptString(_Settings.UserName);
                    loginInfo.Password = _Settings.PassWord;
                    loginInfo.IssueDate = DateTime.Now;
                }

                System.Xml.Serialization.XmlSerializer xmlSerialize = new System.Xml.Serialization.XmlSerializer(typeof(LanvorioHelperLibrary.LoginInfo));
                //序列化对象  
                xmlSerialize.Serialize(output, loginInfo);
                string strValue = output.ToString();
                // If serialization produces nothing, the token stays an empty string.
                if (!string.IsNullOrEmpty(strValue))
                {
                    loginToken = HttpUtility.UrlEncode(Convert.ToBase64String(Encoding.UTF8.GetBytes(strValue)));
                }
            }
            return loginToken;
        }
    }
}
