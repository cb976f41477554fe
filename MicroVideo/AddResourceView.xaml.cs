/*
 * Collects a course resource's table-of-contents node, title, keywords, note, an mp4 file and
 * questions, then uploads the file and saves the record. btnOk_Click builds the server address and
 * the encoded file name, opens the shared static stream and starts a BackgroundWorker. The worker
 * sends the file over HTTP POST in 56 KB base64 chunks, and it pauses, resumes or restarts by the
 * static Offset, Paused and LastErrorMessage fields, which the button and the request callbacks
 * also change. When the worker finishes, bw_RunWorkerCompleted saves the resource through the WCF
 * client and starts a thread that uploads the questions and then sets DialogResult. Window_Loaded
 * runs first: it makes the session GUID and, when View_Course_Resource_Current is preset, fills
 * the form for editing. AnswerToConvert renders a stored answer bitmask as choice letters.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;
using ZalneNix.ServiceReferenceMv;
using System.IO;
using System.Net;
using MicroVideo.Office;
using LanvorioHelperLibrary;
using System.ComponentModel;
using System.ServiceModel;
using System.Threading;
using ZalneNix;




namespace MicroVideo
{
    /// <summary>
    /// AddResourceView.xaml 的交互逻辑
    /// </summary>
    public partial class AddResourceView : Window,ITocView
    {
        private App _app = Application.Current as App;
        /// <summary>
        /// Chosen table-of-contents node, set by the picker in btnTocPath_Click or from the edited
        /// record in Window_Loaded, and sent in the resource record.
        /// </summary>
        private int tocId;
        /// <summary>
        /// Course of that node; btnOk_Click uses it as the folder part of the upload name.
        /// </summary>
        private int courseId;

        /// <summary>
        /// Runs UploadFileToWeb off the UI thread; its progress reports drive the message text and
        /// bar, and the worker checks for cancellation once per chunk.
        /// </summary>
        BackgroundWorker bw = new BackgroundWorker()
        {
            WorkerReportsProgress = true,
            WorkerSupportsCancellation = true
        };
        

        /// <summary>
        /// Gets or sets the TocView.
        /// </summary>
        /// <value>The TocView.</value>
        public CourseTocView TocView
        {
            // Kept so btnTocPath_Click can reuse the picker window while it is still loaded.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the View_Course_Resource_Current.
        /// </summary>
        /// <value>The View_Course_Resource_Current.</value>
        public View_Course_Resource View_Course_Resource_Current
        {
            // When set before the window loads, the dialog opens in edit mode; after a successful
            // save it holds the record returned by the service, whose ResourceId UploadQuestion
            // uses to link the questions.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the ResourceId.
        /// </summary>
        /// <value>The ResourceId.</value>
        public long ResourceId
        {
            // Window_Loaded copies it from the edited record; it goes into the saved record and
            // into the query that checks whether learning plans reference this resource.
            get;
            set;
        }


        /// <summary>
        /// Gets or sets the mediaFileName.
        /// </summary>
        /// <value>The mediaFileName.</value>
        private string mediaFileName;


        /// <summary>
        /// The last error message
        /// </summary>
        public static String LastErrorMessage = "";

        /// <summary>
        /// Gets or sets the max upload threads.
        /// </summary>
        /// <value>The max upload threads.</value>
        public int MaxUploadThreads { get; set; }

        /// <summary>
        /// The offset
        /// </summary>
        public static int Offset = 0;
        /// <summary>
        /// The paused
        /// </summary>
        public static bool Paused = false;
        /// <summary>
        /// The up file name
        /// </summary>
        public static string UpFileName;
        /// <summary>
        /// The bytes read total
        /// </summary>
        public long bytesReadTotal = 0;
        /// <summary>
        /// The fs
        /// </summary>
        public static FileStream fs;

        /// <summary>
        /// The READ bufferLen
        /// </summary>
        const int READ_BUFFER_LEN = 56 * 1024;
        /// <summary>
        /// Base URL built from the configured domain in btnOk_Click; it is static, so the worker
        /// and the cancel handler read the same value.
        /// </summary>
        private static string serverDns;
        private static string password;
        /// <summary>
        /// A new GUID on each window load; it is sent with every chunk and passed to
        /// AddQuestionView.
        /// </summary>
        private static string sessionGUID;

        /// <summary>
        /// Questions bound to listQuestion; they are filled from the service in edit mode or by
        /// AddQuestionView, and UploadQuestion sends them.
        /// </summary>
        private QuestionCollection theQuestionCollection;

        /// <summary>
        /// Id seed handed to AddQuestionView; in edit mode it ends as the last loaded question's
        /// QuestionID, and it rises by one after each accepted question dialog.
        /// </summary>
        private static Int64 questionFileId;


        /// <summary>
        /// Initializes a new instance of the <see cref="AddResourceView"/> class.
        /// </summary>
        public AddResourceView()
        {
            InitializeComponent();
            // Static, so each new window resets it; Window_Loaded may then raise it from the
            // loaded questions.
            questionFileId = 0;


            // The auto-property is still zero inside the constructor, so this sets one request in
            // flight; an object initializer from the caller runs afterwards and can still change
            // it.
            if (MaxUploadThreads == 0)
            {
                MaxUploadThreads = 1;
            }
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            bw.ProgressChanged += new ProgressChangedEventHandler(
             (s, e) =>
             {
                 // A non-empty message means a chunk failed: the error is shown and the button
                 // label changes to resume, which is the label btnOk_Click checks.
                 if (LastErrorMessage.Length > 0)
                 {
                     textMessage.Text = "错误：" + LastErrorMessage;
                         btnOk.Content = "继续上传";
                 }
                 else
                 {                     
                     // Bytes sent are estimated as chunks times the 56 KB buffer, capped at the
                     // file length; for example, 3 chunks of a 100 KB file give 172032 bytes,
                     // which is shown as the full 100 KB.
                     textMessage.Text = String.Format("正在上传文件... （{0} / {1}）", UpdaterUtility.FileSizeString(READ_BUFFER_LEN * Offset > AddResourceView.fs.Length ? AddResourceView.fs.Length : READ_BUFFER_LEN * Offset), UpdaterUtility.FileSizeString(AddResourceView.fs.Length));
                     ProgressBar1.Value = e.ProgressPercentage;
                 }                                  
             });

            // The argument is the base64 upload name that btnOk_Click passes to RunWorkerAsync.
            bw.DoWork += new DoWorkEventHandler(
             (s, dwe) =>
             {
                 UploadFileToWeb((string)dwe.Argument, (BackgroundWorker)s, dwe);
             });
        }
        /**
         * Function to upload local file to the web server in chunks
         */
        private void UploadFileToWeb(string fileDetails, BackgroundWorker w, DoWorkEventArgs e)
        {
            // Counts requests in flight; it is compared with MaxUploadThreads to decide when to
            // block on the completion event.
            int uploads_running = 0;
            byte[] fileArray = new byte[READ_BUFFER_LEN];
            // The first chunk is read before the loop; each pass sends the buffered chunk and then
            // reads the next, so the loop ends when a read returns zero bytes.
            int bytesRead = fs.Read(fileArray, 0, READ_BUFFER_LEN);

            uploads_running = 1;
            while (bytesRead > 0)
            {
                // if the maximum number of upload threads are running, need to wait for
                // one of them to finish
                AutoResetEvent are = new AutoResetEvent(false);

                WebClient client = new WebClient();
                client.Headers["Content-Type"] = "application/x-www-form-urlencoded";
                // Runs when the request finishes: on error it stores the message, pauses the loop
                // and moves Offset back by the number in flight, never below zero; in every case
                // it lowers the count and wakes the waiting loop.
                client.UploadStringCompleted += new UploadStringCompletedEventHandler(
                delegate(Object s, UploadStringCompletedEventArgs e_UploadStringCompleted)
                {
                    if (e_UploadStringCompleted.Error != null)
                    {
                        lock (this) {
                            AddResourceView.LastErrorMessage = e_UploadStringCompleted.Error.Message.ToString();
                            Paused = true;
                            Offset -= uploads_running;
                            if (AddResourceView.Offset < 0)
                            {
                                AddResourceView.Offset = 0;
                            }
                         }
                      
                    }
                    Interlocked.Decrement(ref uploads_running);
                    are.Set();
                });
                // load a Uri instance
                Uri u = new Uri(serverDns + "Uploader/upload", UriKind.Absolute);

                // Each request carries the session, the encoded file name, the chunk index as
                // offset, type=2 and end=0, and the base64 of only bytesRead bytes, so a short
                // last chunk has no padding.
                client.UploadStringAsync(u, "POST", "SessionGUID=" + sessionGUID + "&fileinfo=" + fileDetails
                            + "&offset=" + Offset + "&password=" + password + "&type=2&end=0&filestream=" + Convert.ToBase64String(fileArray, 0, bytesRead));
                // With MaxUploadThreads at one the counter equals it after every send, so the loop
                // waits for each request to complete before it continues.
                if (MaxUploadThreads == uploads_running)
                {
                    // wait for the thread to complete

                    are.WaitOne();
                }
                // if errors, need to restart uploads from last chunk
                if (LastErrorMessage.Length > 0)
                {
                    // After a failure the upload starts again from the file's beginning: Offset
                    // goes to zero, the stream is moved to byte 0, and the worker then holds in
                    // the pause loop until the user resumes.
                    uploads_running = 1;
                    Offset = 0;
                    fs.Seek(READ_BUFFER_LEN * Offset, SeekOrigin.Begin);
                }
                else
                {
                    // A success advances the chunk index that the next request sends as its
                    // offset.
                    Interlocked.Increment(ref uploads_running);
                    Interlocked.Increment(ref Offset);
                }

                // Percentage is chunks sent times the buffer size over the file length, capped at
                // 100; for example, 2 chunks of a 200 KB file give 114688 / 204800, which is 56.
                int percentage = (int)((float)(READ_BUFFER_LEN * Offset) / fs.Length * 100);
                if (percentage > 100)
                    percentage = 100;
                w.ReportProgress(percentage);

                // Holds the worker while paused, whether by the button or by a failed chunk; it
                // checks every 100 ms and stops waiting once cancellation is requested.
                while (Paused && !w.CancellationPending)
                {
                    Thread.Sleep(100);
                }
                // Setting e.Cancel marks the run as cancelled, so bw_RunWorkerCompleted takes its
                // cancel branch.
                if (w.CancellationPending || e.Cancel)
                {
                    e.Cancel = true;
                    return;
                }

                bytesRead = fs.Read(fileArray, 0, READ_BUFFER_LEN);
                // End of file: a final request with end=1 and no data tells the server the upload
                // is complete; the loop then exits because bytesRead is zero.
                if (bytesRead <= 0)
                {
                    // send file uploaded signal
                    WebClient lastClient = new WebClient();
                    lastClient.Headers["Content-Type"] = "application/x-www-form-urlencoded";
                    Uri lastUri = new Uri(serverDns + "Uploader/upload", UriKind.Absolute);
                    // Sent and awaited here: a failure ends the worker with an error instead of
                    // the record being saved.
                    lastClient.UploadString(lastUri, "POST", "SessionGUID=" + sessionGUID + "&fileinfo=" + fileDetails + "&offset=" +
                                                    Offset + "&password=" + password + "&type=2&end=1&filestream=");

                }
            }



        }

        /// <summary>
        /// Handles the RunWorkerCompleted event of the bw control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.RunWorkerCompletedEventArgs"/> instance containing the event data.</param>
        void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A cancel that came after the last chunk was read still counts as cancelled: the
            // file was deleted and the window closed.
            if (e.Cancelled || bw.CancellationPending)
            {
                // reset file start pointer and offset
                bytesReadTotal = 0;
                // Offset and LastErrorMessage are static and shared by every window, so each
                // outcome resets them for the next upload.
                Offset = 0;
                LastErrorMessage = "";
                ProgressBar1.Value = 0;
                if (fs != null)
                {
                    // The worker has stopped by the time this runs, so closing the stream here
                    // cannot cut off a read.
                    fs.Close();
                }
                // Shows that the upload was cancelled and restores the start label, so the next
                // click begins a fresh upload.
                textMessage.Text = "取消上传";
                btnOk.Content = "上传";
            }
            else if (e.Error != null)
            {
                // reset offset
                bytesReadTotal = 0;
                Offset = 0;
                LastErrorMessage = "";
                ProgressBar1.Value = 0;

                if (fs != null)
                {
                    fs.Close();
                }
                // Shows the worker's exception, for example a failed final end=1 request, and
                // restores the start label.
                textMessage.Text = "错误：" + e.Error.Message;
                btnOk.Content = "上传";
            }
            else
            {
                //resource info
                // reset offset
                bytesReadTotal = 0;
                Offset = 0;
                LastErrorMessage = "";
                ProgressBar1.Value = 0;
                ProgressBar1.Visibility = Visibility.Hidden;

                if (fs != null)
                {
                    fs.Close();
                }

                
                // Reports that the file arrived, then registers the resource with the service.
                textMessage.Text = "文件已经成功上传!";
                btnOk.Content = "上传";
                //reload video info

                Course_Resource_Upload courseResourceUpload = new Course_Resource_Upload();
                courseResourceUpload.ResourceId = ResourceId;
                courseResourceUpload.TocId = tocId;
                courseResourceUpload.UserId = ThisGlobal.UserProFile.UserId;
                courseResourceUpload.HeadTitle = txtTitle.Text;
                courseResourceUpload.KeyWord = txtKeyWord.Text;
                courseResourceUpload.Description = txtNote.Text;
                // The record names the file by mediaFileName, the same name that was encoded into
                // UpFileName for the chunks.
                courseResourceUpload.MediaFile = mediaFileName;

                try
                {
                    // The scope makes AddMessageHeader attach its header to this call only.
                    using (new OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                    {
                        ZalneNix.AddInUtility.AddMessageHeader();
                        // The returned record replaces the current one; UploadQuestion reads its
                        // ResourceId to link the questions.
                        View_Course_Resource_Current = ThisGlobal.WcfClient.UploadResource(courseResourceUpload);
                    }
                }
                catch (Exception ex)
                {
                    // Without the record the questions have nothing to join; the dialog stays open.
                    MessageBox.Show(ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                //上传题目
                textMessage.Visibility = Visibility.Visible;
                ProgressBar1.Visibility = Visibility.Visible;

                Thread pThread = new Thread(new ThreadStart(UploadQuestion));

                // Questions go up on a plain thread, which touches the UI only through Dispatcher
                // and finishes by setting DialogResult.
                pThread.Start();
            }
        }


        /// <summary>
        /// In edit mode, refuses a new file when any learning plan references this resource;
        /// otherwise lets the user pick one mp4 file into txtMediaFile.
        /// </summary>
        private void btnMediaFile_Click(object sender, RoutedEventArgs e)
        {
            // Only Window_Loaded sets this label, and only for an existing resource.
            if (btnOk.Content.ToString() == "更新")
            {
                try
                {
                    DESEncrypt des = new DESEncrypt();
                    string errString = "";

                    // The query text is encrypted with DESEncrypt before it is sent to GetDataSet.
                    string sql = string.Format(@"
SELECT      ResLearnId, ResourceId
FROM         Course_ResourceLearn_Res
WHERE      (ResourceId = {0})", ResourceId);

                    using (new OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                    {
                        ZalneNix.AddInUtility.AddMessageHeader();
                        System.Data.DataSet dataSetQuestion = ThisGlobal.WcfClient.GetDataSet(out errString, des.EncryptString(sql));
                        // Any row means a learning plan uses this resource, so replacing its video
                        // is blocked.
                        if (dataSetQuestion != null && dataSetQuestion.Tables.Count > 0 &&
                                dataSetQuestion.Tables[0].Rows.Count > 0)
                        {
                            MessageBox.Show("该资源已经被同步学案引用，不允许更新资源内容！","错误",MessageBoxButton.OK,MessageBoxImage.Asterisk);
                            return;
                        }
                    }
                }
                catch
                {
                }
            }

            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            //默认扩展名
            ofd.DefaultExt = "mp4";
            ofd.AddExtension = true;
            //不允许同时选择多个文件
            ofd.Multiselect = false;
            ofd.Filter = "媒体文件(*.mp4)|*.mp4";
            ofd.Title = "请选择媒体文件";

            //显示对话框
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtMediaFile.Text = ofd.FileName;
            }
        }

        /// <summary>
        /// Opens the table-of-contents picker as a modal window, reusing it while it is loaded, and
        /// copies its node id, course id and path title.
        /// </summary>
        private void btnTocPath_Click(object sender, RoutedEventArgs e)
        {
            if (TocView == null || !TocView.IsLoaded)
            {
                TocView = new CourseTocView();
                TocView.Owner = this;
            }
            else
            {
                TocView.Owner = this;
            }

            TocView.ShowDialog();
            if (TocView != null)
            {
                tocId = TocView.TocId;
                courseId = TocView.CourseId;
                txtTocPath.Text = TocView.TocPathTitle;
            }
        }

        /// <summary>
        /// Handles the Click event of the btnOk control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // The checks run in order and stop at the first failure: login, node, title, media
            // file.
            if (ThisGlobal.UserProFile==null)
            {
                MessageBox.Show("你可能还没有登录!", "信息", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (string.IsNullOrEmpty(txtTocPath.Text))
            {
                MessageBox.Show("必须选择所属的目录!", "信息", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (string.IsNullOrEmpty(txtTitle.Text))
            {
                MessageBox.Show("资源标题必须填写!", "信息", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (string.IsNullOrEmpty(txtMediaFile.Text))
            {
                MessageBox.Show("必须选择媒体文件!", "信息", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            AppSettings settings = new AppSettings();
            string domain = settings.Domain;

            ZalneNix.LoginInfoSettings loginInfo = new ZalneNix.LoginInfoSettings();
            loginInfo.Read();
            // A domain saved with the login overrides the application setting.
            if (!string.IsNullOrEmpty(loginInfo.Domain))
            {
                domain = loginInfo.Domain;
            }

            serverDns = string.Format(@"http://{0}/",domain);
            password = "UPLOAD_PASSWORD";
            // A new resource gets a name made of the user id, a dash, 32 hex digits from a GUID
            // and .mp4; in edit mode the stored name is kept, so a new file replaces the old one
            // under the same name.
            if (string.IsNullOrEmpty(mediaFileName))
            {
                mediaFileName = string.Format("{0}-{1}.mp4", ThisGlobal.UserProFile.UserId, System.Guid.NewGuid().ToString().Replace("-", ""));
            }

            // The server name is the course id and file name joined by a backslash, then base64 of
            // their bytes in the system default encoding; for example, course 12 with a.mp4
            // encodes 12\a.mp4.
            UpFileName = string.Format(@"{0}\{1}", courseId, mediaFileName);
            UpFileName = Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(UpFileName));
            //完全相同的文件名,而且编辑的时候直接返回成功   
            if (!string.IsNullOrEmpty(txtMediaFile.Text) && (mediaFileName.ToLower() == txtMediaFile.LongText.ToLower()))
            {                             
                // In edit mode the media box still matches the stored name when no new file was
                // picked, so only the record and the questions are saved and no chunk is sent.
                Course_Resource_Upload courseResourceUpload = new Course_Resource_Upload();
                courseResourceUpload.ResourceId = ResourceId;
                courseResourceUpload.TocId = tocId;
                courseResourceUpload.UserId = ThisGlobal.UserProFile.UserId;
                courseResourceUpload.HeadTitle = txtTitle.Text;
                courseResourceUpload.KeyWord = txtKeyWord.Text;
                courseResourceUpload.Description = txtNote.Text;
                courseResourceUpload.MediaFile = mediaFileName;

                try
                {
                    using (new OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                    {
                        ZalneNix.AddInUtility.AddMessageHeader();
                        View_Course_Resource_Current = ThisGlobal.WcfClient.UploadResource(courseResourceUpload);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                //上传题目
                textMessage.Visibility = Visibility.Visible;
                ProgressBar1.Visibility = Visibility.Visible;

                Thread pThread = new Thread(new ThreadStart(UploadQuestion));

                pThread.Start();

                return;
            }
            // A picked path that is not an existing file stops here with no message.
            if (!File.Exists(txtMediaFile.LongText))
            {
                return;
            }

            ProgressBar1.Visibility = Visibility.Visible;
            textMessage.Visibility = Visibility.Visible;
            // The button label holds the upload state: 暂停上传 (pause) while running, 继续上传 (resume)
            // after a pause or error, and any other label starts a new upload.
            if (btnOk.Content.ToString() == "暂停上传")
            {
                // The worker sees this at its next check and waits there.
                Paused = true;
                btnOk.Content = "继续上传";
            }
            else if (btnOk.Content.ToString() == "继续上传")
            {
                // Clearing the error first makes the worker send chunks normally again once Paused
                // is lifted.
                LastErrorMessage = "";
                Paused = false;
                btnOk.Content = "暂停上传";
            }
            else
            {
                btnOk.Content = "暂停上传";

                Offset = 0;
                // A pause left from a cancelled upload must not hold the new one.
                Paused = false;
                ProgressBar1.Value = 0;
                ProgressBar1.Maximum = 100;
                // Closes a stream left by an earlier run before opening the new file; the worker
                // reads this static stream.
                if (fs != null)
                {
                    fs.Close();
                }
                fs = File.OpenRead(txtMediaFile.LongText);

                textMessage.Text = "正在连接服务器...";
                bw.RunWorkerAsync(UpFileName);
            }
        }


        /// <summary>
        /// Handles the Click event of the btnCancel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only an upload still running is deleted on the server: in edit mode (更新) the
                // static UpFileName may still name an earlier dialog's finished upload.
                if (bw.IsBusy && (!string.IsNullOrEmpty(serverDns)))
                {
                    WebClient client = new WebClient();
                    client.Headers["Content-Type"] = "application/x-www-form-urlencoded";
                    Uri u = new Uri(serverDns + "Uploader/upload", UriKind.Absolute);                    
                    // type=1 asks the server to delete the named upload; the request is sent
                    // without waiting for its result.
                    client.UploadStringAsync(u, "POST", "fileinfo=" + UpFileName + "&password=" + password + "&type=1");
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
            catch (Exception err)
            {
                System.Windows.MessageBox.Show(err.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Handles the Loaded event of the Window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Upload stays disabled until a user profile exists.
            if (ThisGlobal.UserProFile == null)
            {
                btnOk.IsEnabled = false;
            }
            else
            {
                btnOk.IsEnabled = true;
            }
            try
            {
                // Empties the subfolders of the Doc folder under the temp path on every load; any
                // error there is ignored.
                string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Doc");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                DirectoryInfo dirs = new DirectoryInfo(path);
                foreach (DirectoryInfo dir in dirs.GetDirectories())
                {
                    Directory.Delete(dir.FullName, true);
                }
            }
            catch
            { 
            }
            try
            {
                // A preset record means edit mode: ids, text fields and the stored file name come
                // from it, and the button reads 更新.
                if (View_Course_Resource_Current != null)
                {
                    ResourceId = View_Course_Resource_Current.ResourceId;
                    tocId = View_Course_Resource_Current.TocId;
                    courseId = View_Course_Resource_Current.CourseId;

                    try
                    {
                        using (new OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                        {
                            ZalneNix.AddInUtility.AddMessageHeader();
                            // If the path title call fails, the node box stays empty, and
                            // btnOk_Click then asks for a node.
                            txtTocPath.Text = ThisGlobal.WcfClient.GetTocPathTitle(View_Course_Resource_Current.TocId);
                        }
                    }
                    catch
                    {
                        
                    }
                   
                    txtTitle.Text = View_Course_Resource_Current.HeadTitle;
                    txtKeyWord.Text = View_Course_Resource_Current.KeyWord;
                    txtNote.Text = View_Course_Resource_Current.Description;
                    txtMediaFile.Text = View_Course_Resource_Current.MediaFile;
                    // Keeping the stored name lets btnOk_Click reuse it and tell that no new file
                    // was chosen.
                    mediaFileName = View_Course_Resource_Current.MediaFile;

                    if (theQuestionCollection == null)
                    {
                        theQuestionCollection = new QuestionCollection();
                    }
                    try { 
                    using (new OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                    {
                        ZalneNix.AddInUtility.AddMessageHeader();
                        view_Course_Resource_Question[] resTocQuestions = ThisGlobal.WcfClient.GetCourse_Resource_Question(View_Course_Resource_Current.ResourceId);
                        if (resTocQuestions != null)
                        {
                            int ind = 1;

                            // Loaded questions are numbered 题目 1, 题目 2 and so on in service order,
                            // and keep their QuestionID so UploadQuestion updates them rather than
                            // inserting them.
                            foreach (view_Course_Resource_Question q in resTocQuestions)
                            {
                                // Ends as the last question's id; btnQuestion_Click hands it to
                                // AddQuestionView.
                                questionFileId = q.QuestionID;
                                theQuestionCollection.Add(
                                    new QuestionFile
                                    {
                                        QuestionID = q.QuestionID,
                                        Title = String.Format("题目 {0}", ind),
                                        Answer = q.Answer,
                                        QuestionFileId = q.QuestionID,
                                        Lb=0
                                    }
                                    );
                                ind++;
                            }
                         }
                        // Setting null first makes the list rebind even when the same collection
                        // is assigned again.
                        listQuestion.ItemsSource = null;
                        listQuestion.ItemsSource = theQuestionCollection;
                       
                        
                    }
                    }
                    catch 
                    {
                    }
                    btnOk.Content = "更新";
                }
                else
                {
                    theQuestionCollection = new QuestionCollection();
                    listQuestion.ItemsSource = null;
                    listQuestion.ItemsSource = theQuestionCollection;
                    
                }
            }
            catch
            { 
            }

            // A fresh session GUID for this load; chunks and AddQuestionView both use it.
            sessionGUID = System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Opens AddQuestionView on the shared collection; on OK it takes back the collection and
        /// the id counter plus one, on cancel it clears the collection only for a new resource, and
        /// then it rebinds the list.
        /// </summary>
        private void btnQuestion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (theQuestionCollection == null)
                {
                    theQuestionCollection = new QuestionCollection();
                }
                AddQuestionView addQuestionView = new AddQuestionView()
                {
                    SessionGUID = sessionGUID,
                    TheQuestionCollection = theQuestionCollection,
                    QuestionFileId = questionFileId

                };
                addQuestionView.Owner = this;
                
                if (addQuestionView.ShowDialog() == true)
                {

                    theQuestionCollection = addQuestionView.TheQuestionCollection;
                    questionFileId = addQuestionView.QuestionFileId;
                    questionFileId = questionFileId + 1;
                }
                else
                {
                    if (View_Course_Resource_Current == null)
                    {
                        theQuestionCollection.Clear();
                    }
                }

                addQuestionView.Close();

                listQuestion.ItemsSource = null;
                listQuestion.ItemsSource = theQuestionCollection;
            }
            catch
            { 
            
            }
        }

        /// <summary>
        /// Runs on a worker thread after the resource record is saved: each question is inserted or
        /// updated through the service, its files are stored as binary columns, progress is posted
        /// through Dispatcher, and DialogResult is set to true at the end.
        /// </summary>
        void UploadQuestion()
        {
            int intCount = 1;
            int xCount = theQuestionCollection.Count;
            // With no profile or no questions, nothing is sent, but the window still reaches the
            // final DialogResult step.
            if (ThisGlobal.UserProFile != null && xCount > 0)
            {
                string errString = "";
                
                foreach (QuestionFile q in theQuestionCollection)
                {
                    try
                    {
                        using (new OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                        {
                            ZalneNix.AddInUtility.AddMessageHeader();
                            
                            // The loop goes on before the queued update runs, so it gets its own copy.
                            int shownCount = intCount;
                            Dispatcher.BeginInvoke(new Action(() =>
                        {
                            textMessage.Text = String.Format("正在上传题目... （{0} / {1}）", shownCount, xCount);
                            // Integer division; for example, question 2 of 3 gives 2 * 100 / 3 =
                            // 66.
                            ProgressBar1.Value = shownCount * 100 / xCount;
                            
                        }), null);
                            //upload
                            if (q.QuestionID <= 0)
                            {
                                // A QuestionID of zero or less marks a new question: it is
                                // inserted, then its question HTML and document, plus its answer
                                // files when present, are stored under the returned id.
                                Course_Resource_Question_Insert courseResourceQuestionInsert = new Course_Resource_Question_Insert();
                                courseResourceQuestionInsert.ResourceId = View_Course_Resource_Current.ResourceId;
                                courseResourceQuestionInsert.UserId = ThisGlobal.UserProFile.UserId;
                                courseResourceQuestionInsert.Answer = q.Answer;

                                long questionId = ThisGlobal.WcfClient.UploadQuestion(courseResourceQuestionInsert);

                                try
                                {

                                    // Each file goes in its own try block, so a missing or
                                    // unreadable file skips only that column.
                                    byte[] HtmlFileArray = System.IO.File.ReadAllBytes(q.HtmlFile);
                                    ThisGlobal.WcfClient.StoreBinaryToDatabase(out errString, "Course_Resource_Question", "QuestionID", questionId, "HtmlFile", HtmlFileArray);
                                }
                                catch
                                { 
                                }

                                try
                                {
                                    byte[] DocFileArray = System.IO.File.ReadAllBytes(q.DocFile);
                                    ThisGlobal.WcfClient.StoreBinaryToDatabase(out errString, "Course_Resource_Question", "QuestionID", questionId, "DocFile", DocFileArray);
                                }
                                catch 
                                {
                                    
                                }
                                try
                                {
                                    if (System.IO.File.Exists(q.AnsDocFile))
                                    {
                                        byte[] AnsDocFileArray = System.IO.File.ReadAllBytes(q.AnsDocFile);
                                        ThisGlobal.WcfClient.StoreBinaryToDatabase(out errString, "Course_Resource_Question", "QuestionID", questionId, "AnsDocFile", AnsDocFileArray);
                                    }
                                }
                                catch 
                                { 
                                }
                                try
                                {
                                    if (System.IO.File.Exists(q.AnsHtmlFile))
                                    {
                                        byte[] AnsHtmlFileArray = System.IO.File.ReadAllBytes(q.AnsHtmlFile);
                                        ThisGlobal.WcfClient.StoreBinaryToDatabase(out errString, "Course_Resource_Question", "QuestionID", questionId, "AnsHtmlFile", AnsHtmlFileArray);
                                    }
                                }
                                catch
                                { 
                                }
                            }
                            else
                            {
                                // A loaded question is updated in place, and only its answer files
                                // are stored again.
                                Course_Resource_Question_Insert courseResourceQuestionInsert = new Course_Resource_Question_Insert();
                                courseResourceQuestionInsert.QuestionID = q.QuestionID;
                                courseResourceQuestionInsert.ResourceId = View_Course_Resource_Current.ResourceId;
                                courseResourceQuestionInsert.UserId = ThisGlobal.UserProFile.UserId;
                                courseResourceQuestionInsert.Answer = q.Answer;
                                ThisGlobal.WcfClient.UploadQuestion(courseResourceQuestionInsert);


                                long questionId = q.QuestionID;

                                try
                                {
                                    if (System.IO.File.Exists(q.AnsDocFile))
                                    {
                                        byte[] AnsDocFileArray = System.IO.File.ReadAllBytes(q.AnsDocFile);
                                        ThisGlobal.WcfClient.StoreBinaryToDatabase(out errString, "Course_Resource_Question", "QuestionID", questionId, "AnsDocFile", AnsDocFileArray);
                                    }
                                }
                                catch
                                {
                                }
                                try
                                {
                                    if (System.IO.File.Exists(q.AnsHtmlFile))
                                    {
                                        byte[] AnsHtmlFileArray = System.IO.File.ReadAllBytes(q.AnsHtmlFile);
                                        ThisGlobal.WcfClient.StoreBinaryToDatabase(out errString, "Course_Resource_Question", "QuestionID", questionId, "AnsHtmlFile", AnsHtmlFileArray);
                                    }
                                }
                                catch
                                {
                                }

                            }   
                        }
                    }
                    catch { 
                    }

                    // Counted even when a question fails, so the shown number keeps pace with the
                    // position in the list.
                    intCount++;

                }
            }

            // Posted to the UI thread: it hides the progress controls and sets DialogResult, which
            // closes a modal window; any error there is swallowed.
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        textMessage.Visibility = Visibility.Hidden;
                        ProgressBar1.Visibility = Visibility.Hidden;
                        this.DialogResult = true;
                        
                    }
                    catch { 
                    }
                }), null);
            
        }

    }
    /// <summary>
    /// Turns an answer bitmask into letters for display: bits 1, 2, 4 and 8 are A to D in that
    /// order, -1 is 解答题 (a written-answer question), and zero, other negatives or null give an
    /// empty string; for example, 5 gives AC and 11 gives ABD.
    /// </summary>
    public class AnswerToConvert : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string strAnswer = "";
            if (value != null)
            {
                // Unboxing requires a boxed int; a value of any other type throws here.
                int answer = (int)value;
                if (answer > 0)
                {
                    if ((answer & 1) == 1)
                    {
                        strAnswer += "A";
                    }
                    if ((answer & 2) == 2)
                    {
                        strAnswer += "B";
                    }
                    if ((answer & 4) == 4)
                    {
                        strAnswer += "C";
                    }
                    if ((answer & 8) == 8)
                    {
                        strAnswer += "D";
                    }
                }
                else if (answer == -1)
                {
                    strAnswer = "解答题";
                }
            }

            return strAnswer;
        }

        /// <summary>
        /// The binding is one-way only, so converting back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
