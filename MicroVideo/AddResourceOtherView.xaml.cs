/*
 * Lets a user describe a course resource, pick its table-of-contents entry, upload its file to the
 * web server in chunks and then save the resource record through the WCF client. btnOk_Click
 * validates the form, builds the encoded server path, opens the shared file stream and starts the
 * BackgroundWorker. On the worker, UploadFileToWeb posts base64 chunks and a final end request,
 * while ProgressChanged updates the UI. bw_RunWorkerCompleted resets the shared static upload
 * state and, on success, calls UploadResourceOther. The OK button's caption doubles as the upload
 * state, and setting View_Course_ResourceOther_Current before loading makes the window edit that
 * record.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Net;
using System.ComponentModel;
using System.Text;
using System.ServiceModel;
using ZalneNix.ServiceReferenceMv;
using ZalneNix;

namespace MicroVideo
{
    /// <summary>
    /// AddResourceOtherView.xaml 的交互逻辑
    /// </summary>
    public partial class AddResourceOtherView : Window, ITocView
    {
        /// <summary>
        /// Set by the table-of-contents picker or, in edit mode, from the loaded record; sent as
        /// TocId when the record is saved.
        /// </summary>
        private int tocId;
        /// <summary>
        /// Part of the server path OtherResources\courseId\mediaFileName built in btnOk_Click.
        /// </summary>
        private int courseId;
        /// <summary>
        /// Name sent as MediaFile: generated for each new upload, or taken from the existing record
        /// in edit mode.
        /// </summary>
        private string mediaFileName;
         /// <summary>
         /// Kept so btnTocPath_Click can reuse the picker while it is still loaded.
         /// </summary>
         public CourseTocView TocView { get; set; }
         /// <summary>
         /// When set before loading, the window fills its form from this record and works in edit
         /// mode; after a save it holds the record UploadResourceOther returned.
         /// </summary>
         public View_Course_ResourceOther View_Course_ResourceOther_Current { get; set; }

        /// <summary>
        /// Sent with the saved record; in edit mode it is taken from
        /// View_Course_ResourceOther_Current by Window_Loaded.
        /// </summary>
        public long ResourceOtherId { get; set; }
        /// <summary>
        /// Upper limit on chunk requests in flight; the worker waits for a reply once this many are
        /// running.
        /// </summary>
        public int MaxUploadThreads { get; set; }
        /// <summary>
        /// Empty means no error. Like Offset, Paused, UpFileName, fs and the server fields below,
        /// it is static, so every instance of this window shares it.
        /// </summary>
        public static string LastErrorMessage = "";
        /// <summary>
        /// Number of chunks the server has acknowledged; it is also the index sent as offset with
        /// the next chunk.
        /// </summary>
        public static int Offset;
        /// <summary>
        /// Set by the pause button or by a failed chunk, and cleared by the continue button; the
        /// worker sleeps while it is true.
        /// </summary>
        public static bool Paused;
        /// <summary>
        /// Base64 form of the server path; sent as fileinfo with every chunk, with the end request
        /// and with the cancel request.
        /// </summary>
        public static string UpFileName;
        public long bytesReadTotal;
        /// <summary>
        /// Opened by btnOk_Click, read by the worker and closed in bw_RunWorkerCompleted.
        /// </summary>
        public static FileStream fs;
        /// <summary>
        /// 0xE000 is 57,344 bytes per chunk, which becomes 76,460 base64 characters in the request
        /// body.
        /// </summary>
        private const int READ_BUFFER_LEN = 0xE000;
        private App _app = System.Windows.Application.Current as App;

        BackgroundWorker bw = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };

        public AddResourceOtherView()
        {
            InitializeComponent();
            // An object initializer runs after the constructor, so only a value set later replaces
            // this default of 1. With 1, each chunk is awaited before the next is read.
            MaxUploadThreads = MaxUploadThreads == 0 ? 1 : MaxUploadThreads;
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            bw.ProgressChanged += new ProgressChangedEventHandler((object sender, ProgressChangedEventArgs e) =>
            {
                // A failed chunk sets this and leaves the worker paused, so the button offers to
                // continue. The continue branch of btnOk_Click clears the message.
                if (LastErrorMessage.Length > 0)
                {
                    textMessage.Text = "错误：" + LastErrorMessage;
                    btnOk.Content = "继续上传";
                }
                else
                {
                    // Bytes sent are Offset whole chunks, capped at the file length because the
                    // last chunk is short. With a 100,000-byte file and Offset 2, 114,688 is shown
                    // as 100,000.
                    textMessage.Text = string.Format("正在上传文件... （{0} / {1}）",
                        UpdaterUtility.FileSizeString(READ_BUFFER_LEN * Offset > fs.Length ? fs.Length : READ_BUFFER_LEN * Offset),
                        UpdaterUtility.FileSizeString(fs.Length));
                    ProgressBar1.Value = e.ProgressPercentage;
                }
            });
            bw.DoWork += new DoWorkEventHandler((object sender, DoWorkEventArgs e) =>
            {
                // The argument is UpFileName, passed by RunWorkerAsync in btnOk_Click.
                UploadFileToWeb((string)e.Argument, (BackgroundWorker)sender, e);
            });
        }
        private static string sessionGUID;
        private static string serverDns;
        private static string password;
        /// <summary>
        /// Runs on the worker thread and reads fs chunk by chunk from its current position, posting
        /// each chunk as base64 with its index. After the last chunk it sends an end=1 request
        /// carrying the chunk count. Errors and pauses go through the shared statics, and
        /// cancellation is checked once per chunk. For an empty file the loop body never runs, so
        /// no request is sent at all.
        /// </summary>
        private void UploadFileToWeb(string fileDetails, BackgroundWorker w, DoWorkEventArgs e)
        {
            // Counts sends in flight: each completion decrements it, and each successful reply
            // increments it again, so it is 1 at every send when MaxUploadThreads is 1.
            int uploads_running = 1;

            byte[] byteReadBuffer = new Byte[READ_BUFFER_LEN];
            int bytesRead = fs.Read(byteReadBuffer, 0, READ_BUFFER_LEN);
            while (bytesRead > 0)
            {
                WebClient client = new WebClient();
                client.Headers["Content-Type"] = "application/x-www-form-urlencoded";
                // A fresh event for each chunk, so the wait below is for this chunk's reply only.
                AutoResetEvent send_done = new AutoResetEvent(false);

                client.UploadStringCompleted += (s, e_UploadStringCompleted) =>
                {
                    if (e_UploadStringCompleted.Error != null)
                    {
                        // The lock keeps the error updates of concurrent completions from
                        // interleaving.
                        lock (this)
                        {
                            LastErrorMessage = e_UploadStringCompleted.Error.Message.ToString();

                            // Pausing holds the worker in the sleep loop below until the user
                            // continues or cancels.
                            Paused = true;
                            Offset -= uploads_running;
                            if (Offset < 0) Offset = 0;
                        }
                    }
                    Interlocked.Decrement(ref uploads_running);
                    send_done.Set();
                };
                Uri uri = new Uri(serverDns + "Uploader/upload", UriKind.Absolute);
                // Form fields carry the chunk index as offset, the base64 server path as fileinfo
                // and the chunk bytes as base64 filestream.
                client.UploadStringAsync(uri, "POST", string.Format(@"SessionGUID={4}&fileinfo={0}&offset={2}&password={3}&type=2&end=0&filestream={1}", fileDetails, Convert.ToBase64String(byteReadBuffer, 0, bytesRead), Offset, password, sessionGUID));

                // wait for reply
                if (MaxUploadThreads == uploads_running)
                {
                    // With the default of 1 this wait always happens, so chunks go out strictly
                    // one after another.
                    send_done.WaitOne();
                }
                // After a failed chunk the upload restarts from the first byte. Offset and the
                // stream go back to 0, so once the user continues, the read below takes chunk 0
                // again.
                if (LastErrorMessage.Length > 0)
                {
                    uploads_running = 1;
                    Offset = 0;
                    fs.Seek(READ_BUFFER_LEN * Offset, SeekOrigin.Begin);
                }
                else
                {
                    Interlocked.Increment(ref uploads_running);
                    // Offset now counts this chunk as acknowledged, so the server's byte position
                    // is Offset × 57,344.
                    Interlocked.Increment(ref Offset);
                }

                // Example: 3 chunks of a 200,000-byte file give 172,032 / 200,000, or 86%. The cap
                // covers the short last chunk, which would otherwise push the total past 100.
                int percentage = (int)((float)(READ_BUFFER_LEN * Offset) / fs.Length * 100.0f);
                if (percentage > 100) percentage = 100;
                w.ReportProgress(percentage);
                // Idles in 100 ms steps; a cancel request also ends the wait.
                while (Paused && !w.CancellationPending)
                {
                    Thread.Sleep(100);
                }
                if (w.CancellationPending || e.Cancel)
                {
                    // Marking the result cancelled makes bw_RunWorkerCompleted take its cancel
                    // branch, and no end request is sent.
                    e.Cancel = true;
                    return;
                }

                bytesRead = fs.Read(byteReadBuffer, 0, READ_BUFFER_LEN);
                // A read of 0 bytes means end of file: the end request goes out here, and then the
                // while test ends the loop.
                if (bytesRead <= 0)
                {
                    WebClient client1 = new WebClient();
                    client1.Headers["Content-Type"] = "application/x-www-form-urlencoded";
                    Uri uri1 = new Uri(serverDns + "Uploader/upload", UriKind.Absolute);
                    // Sent and awaited here: a failure ends the worker with an error instead of
                    // the record being saved.
                    client1.UploadString(uri1, "POST", string.Format(@"SessionGUID={3}&fileinfo={0}&offset={1}&password={2}&type=2&end=1&filestream=", fileDetails, Offset, password, sessionGUID));
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread once UploadFileToWeb returns or throws, for example when the end
        /// request fails. Each branch resets Offset, the error text and the progress bar and closes
        /// fs, so the next click on OK starts fresh. Only the success branch saves the record, with
        /// the same fields as the no-upload save in btnOk_Click.
        /// </summary>
        void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A cancel that came after the last chunk was read still counts as cancelled: the
            // file was deleted and the window closed.
            if (e.Cancelled || bw.CancellationPending)
            {
                bytesReadTotal = 0;
                Offset = 0;
                LastErrorMessage = "";
                ProgressBar1.Value = 0;
                if (fs != null) fs.Close();
                textMessage.Text = "取消上传";
                btnOk.Content = "上传";
            }
            else if (e.Error != null)
            {
                bytesReadTotal = 0;
                Offset = 0;
                LastErrorMessage = "";
                ProgressBar1.Value = 0;
                if (fs != null) fs.Close();
                textMessage.Text = "错误：" + e.Error.Message;
                btnOk.Content = "上传";
            }
            else
            {
                bytesReadTotal = 0;
                Offset = 0;
                LastErrorMessage = "";
                ProgressBar1.Value = 0;
                ProgressBar1.Visibility = System.Windows.Visibility.Hidden;
                if (fs != null) fs.Close();
                textMessage.Text = "文件已经成功上传!";
                btnOk.Content = "上传";

                // mediaFileName is the name used in the server path sent with every chunk.
                Course_ResourceOther_Upload _upload = new Course_ResourceOther_Upload();
                _upload.ResourceOtherId = this.ResourceOtherId;
                _upload.TocId = tocId;
                _upload.UserId = ThisGlobal.UserProFile.UserId;
                _upload.HeadTitle = txtTitle.Text;
                _upload.KeyWord = txtKeyWord.Text;
                _upload.Description = txtNote.Text;
                _upload.MediaFile = mediaFileName;

                try
                {
                    using (new OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                    {
                        // Both calls run inside the scope's operation context, so what
                        // AddMessageHeader places there applies to UploadResourceOther.
                        AddInUtility.AddMessageHeader();
                        View_Course_ResourceOther_Current = ThisGlobal.WcfClient.UploadResourceOther(_upload);
                    }
                    // Setting DialogResult closes a window opened with ShowDialog and reports
                    // success to its caller.
                    DialogResult = true;
                }
                catch (Exception ex)
                {
                    // Here the file is already uploaded, but no record is saved and the window
                    // stays open.
                    System.Windows.MessageBox.Show(ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            // These run after every branch, so the status text and progress bar are hidden once
            // the worker ends.
            textMessage.Visibility = System.Windows.Visibility.Hidden;
            ProgressBar1.Visibility = System.Windows.Visibility.Hidden;
        }

        

        /// <summary>
        /// Opens a file picker for the resource file. In edit mode it first asks the server whether
        /// any Course_ResourceLearn_OtherRes row references this ResourceOtherId, and if one does
        /// it refuses.
        /// </summary>
        private void btnMediaFile_Click(object sender, RoutedEventArgs e)
        {
            // The caption is 更新 only in edit mode, set by Window_Loaded, until an upload starts.
            if (btnOk.Content.ToString() == "更新")
            {
                //检测该资源是否用在学案上，如果有就不允许更新
                try
                {
                    // If the check throws, the empty catch ignores the failure and the picker
                    // still opens.
                    LanvorioHelperLibrary.DESEncrypt _des = new LanvorioHelperLibrary.DESEncrypt();
                    string sql = string.Format(@"
SELECT      ResLearnId, ResourceOtherId
FROM         Course_ResourceLearn_OtherRes
WHERE      (ResourceOtherId = {0})", ResourceOtherId);
                    string userName;
                    using (new OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                    {
                        AddInUtility.AddMessageHeader();
                        // The SQL text is DES-encrypted before it goes to GetDataSet, and any row
                        // returned blocks the change.
                        System.Data.DataSet _ds = ThisGlobal.WcfClient.GetDataSet(out userName, _des.EncryptString(sql));
                        if (_ds != null && _ds.Tables.Count > 0 && _ds.Tables[0].Rows.Count > 0)
                        {
                            System.Windows.MessageBox.Show("该资源已经被同步学案引用，不允许更新资源内容！", "错误", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                    }
                }
                catch { }
                
            }


            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.AddExtension = true;
            dlg.Multiselect = false;
            dlg.Filter = "所有文件(*.*)|*.*";
            dlg.Title = "请选择资源文件";
            // Only the path is kept here; btnOk_Click checks again whether the file exists.
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtMediaFile.Text = dlg.FileName;
            }
        }


        /// <summary>
        /// Shows the table-of-contents picker modally and then copies its TocId, CourseId and path
        /// title, however the dialog was closed.
        /// </summary>
        private void btnTocPath_Click(object sender, RoutedEventArgs e)
        {
            if (TocView == null || !TocView.IsLoaded)
            {
                TocView = new CourseTocView() { Owner = this };
            }
            else
            {
                TocView.Owner = this;
            }
            TocView.ShowDialog();
            if (TocView != null)
            {
                tocId = TocView.TocId;
                // courseId becomes part of the server path built in btnOk_Click.
                courseId = TocView.CourseId;
                txtTocPath.Text = TocView.TocPathTitle;
                return;
            }

        }
        /// <summary>
        /// Validates the form and then branches. If no local file exists, it only saves the record;
        /// otherwise the button caption decides whether it pauses, continues or starts a new upload
        /// on bw.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (ThisGlobal.UserProFile == null)
            {
                System.Windows.MessageBox.Show("你可能还没有登录!", "信息", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if (string.IsNullOrEmpty(txtTocPath.Text))
            {
                System.Windows.MessageBox.Show("必须选择所属的目录!", "信息", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if (string.IsNullOrEmpty(txtTitle.Text))
            {
                System.Windows.MessageBox.Show("资源标题必须填写!", "信息", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if (string.IsNullOrEmpty(txtMediaFile.Text))
            {
                System.Windows.MessageBox.Show("必须选择资源文件!", "信息", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            #region 上传文件

            AppSettings _setting = new AppSettings();
            // A non-empty domain from the login settings overrides the one in AppSettings.
            string _domain = _setting.Domain;

            LoginInfoSettings loginInfo = new LoginInfoSettings();
            loginInfo.Read();

            if (!string.IsNullOrEmpty(loginInfo.Domain))
            {
                _domain = loginInfo.Domain;
            }

            // serverDns ends with a slash because Uploader/upload is appended to it.
            serverDns = string.Format("http://{0}/", _domain);

            //服务的密码（前台上传后台读取由自己定义）
            password = "YOUR_UPLOAD_PASSWORD";

            FileInfo _file = new FileInfo(txtMediaFile.LongText);
            // Pausing or continuing (the worker is busy) keeps the name of the file being uploaded.
            if (_file.Exists && !bw.IsBusy)
            {
                //生成唯一GUID
                mediaFileName = string.Format("{0}-{1}{2}", ThisGlobal.UserProFile.UserId, Guid.NewGuid().ToString().Replace("-", ""), _file.Extension);

                //发向服务器的文件路径
                UpFileName = string.Format(@"OtherResources\{0}\{1}", courseId, mediaFileName);
                // For course 5 and user 7 the path is OtherResources\5\7-<32 hex
                // digits><extension>. Encoding.Default is the machine's ANSI code page, so
                // non-ASCII names encode according to that page.
                UpFileName = Convert.ToBase64String(Encoding.Default.GetBytes(UpFileName));
            }

            // When the text names no existing file, for example the stored MediaFile name that
            // Window_Loaded fills in for an edit, only the record is saved, with mediaFileName
            // unchanged.
            if (!_file.Exists)
            {
                //保存资源库记录
                ZalneNix.ServiceReferenceMv.Course_ResourceOther_Upload _upload = new ZalneNix.ServiceReferenceMv.Course_ResourceOther_Upload();
                _upload.ResourceOtherId = this.ResourceOtherId;
                _upload.TocId = tocId;
                _upload.UserId = ThisGlobal.UserProFile.UserId;
                _upload.HeadTitle = txtTitle.Text;
                _upload.KeyWord = txtKeyWord.Text;
                _upload.Description = txtNote.Text;
                _upload.MediaFile = mediaFileName;

                try
                {
                    using (new OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                    {
                        AddInUtility.AddMessageHeader();
                        View_Course_ResourceOther_Current = ThisGlobal.WcfClient.UploadResourceOther(_upload);
                    }
                    DialogResult = true;
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                return;
            }

            //检查文件是否真实的存在
            if (!File.Exists(this.txtMediaFile.LongText))
            {
                return;
            }
            ProgressBar1.Visibility = System.Windows.Visibility.Visible;
            textMessage.Visibility = System.Windows.Visibility.Visible;

            #region 开始上传文件

            // Caption states: 上传 or 更新 start an upload, 暂停上传 pauses and 继续上传 resumes. The worker
            // picks up Paused in its sleep loop.
            if (btnOk.Content.ToString() == "暂停上传")
            {
                Paused = true;
                btnOk.Content = "继续上传";
                return;
            }
            else if (btnOk.Content.ToString() == "继续上传")
            {
                // Clearing the error lets the worker's restart from chunk 0 go ahead after a
                // failed chunk.
                LastErrorMessage = "";
                Paused = false;
                btnOk.Content = "暂停上传";
                return;
            }
            btnOk.Content = "暂停上传";
            // A new upload starts at chunk 0.
            Offset = 0;
            // A pause left from a cancelled upload must not hold the new one.
            Paused = false;
            ProgressBar1.Value = 0;
            ProgressBar1.Maximum = 100;

            // Any stream left open by an earlier upload is closed before the new one is opened,
            // because the worker reads this one static fs.
            if (fs != null) fs.Close();
            fs = File.OpenRead(this.txtMediaFile.LongText);
            textMessage.Text = "正在连接服务器...";
            bw.RunWorkerAsync(UpFileName);
            #endregion
            #endregion

        }
        /// <summary>
        /// Closes the window. If an upload is running, it first posts a type=1 request for
        /// UpFileName without waiting for the reply, then asks the worker to stop. A failure, such
        /// as a malformed server address, is shown and the window stays open.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only an upload still running is deleted on the server: in edit mode (更新) the
                // static UpFileName may still name an earlier dialog's finished upload.
                if (bw.IsBusy && !string.IsNullOrEmpty(serverDns))
                {
                    WebClient client = new WebClient();
                    client.Headers["Content-Type"] = "application/x-www-form-urlencoded";
                    Uri uri = new Uri(serverDns + "Uploader/upload", UriKind.Absolute);
                    client.UploadStringAsync(uri, "POST", string.Format(@"fileinfo={0}&password={1}&type={2}", UpFileName, password, 1));
                    // The worker still reads fs: bw_RunWorkerCompleted closes it once the worker
                    // has stopped.
                    bw.CancelAsync();
                    this.Close();
                }
                else
                {
                    this.Close();
                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Enables OK only for a logged-in user and empties the subfolders of the Doc folder under
        /// the temp path. In edit mode it also fills the form from
        /// View_Course_ResourceOther_Current.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (ThisGlobal.UserProFile == null)
            {
                btnOk.IsEnabled = false;
            }
            else
            {
                btnOk.IsEnabled = true;
            }

            //清除临时文件夹
            try
            {
                string Temp_DirectoryPath = Path.Combine(Path.GetTempPath(), "Doc");

                if (!Directory.Exists(Temp_DirectoryPath))
                {
                    Directory.CreateDirectory(Temp_DirectoryPath);
                }

                // Only subfolders are deleted; files directly in Doc stay, and any failure is
                // ignored.
                string[] _directorytoDelpath = Directory.GetDirectories(Temp_DirectoryPath);
                foreach (var _dir in _directorytoDelpath)
                {
                    System.IO.Directory.Delete(_dir, true);
                };
            }
            catch
            { }
            try
            {
                //update
                if (View_Course_ResourceOther_Current != null)
                {
                    ResourceOtherId = View_Course_ResourceOther_Current.ResourceOtherId;
                    tocId = View_Course_ResourceOther_Current.TocId;
                    courseId = View_Course_ResourceOther_Current.CourseId;
                    //界面参数
                    try
                    {
                        using (new OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                        {
                            AddInUtility.AddMessageHeader();
                            // If this lookup fails the box stays empty, and btnOk_Click then
                            // refuses to proceed until a path is chosen.
                            txtTocPath.Text = ThisGlobal.WcfClient.GetTocPathTitle(View_Course_ResourceOther_Current.TocId);
                        }
                    }
                    catch
                    { }
                    txtTitle.Text = View_Course_ResourceOther_Current.HeadTitle;
                    txtKeyWord.Text = View_Course_ResourceOther_Current.KeyWord;
                    txtNote.Text = View_Course_ResourceOther_Current.Description;
                    txtMediaFile.Text = View_Course_ResourceOther_Current.MediaFile;
                    // Keeping the stored name lets a save without a new file still point at the
                    // existing media, and the 更新 caption set next switches btnMediaFile_Click to
                    // its reference check.
                    mediaFileName = View_Course_ResourceOther_Current.MediaFile;
                    //操作入口
                    btnOk.Content = "更新";
                }
            }
            catch
            { }
            // A new session id for each load, sent with every chunk and with the end request.
            // Because it is static, a later window's load replaces it for all instances.
            sessionGUID = Guid.NewGuid().ToString();
        }
    }
}
