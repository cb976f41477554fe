/*
 * A WPF dialog that creates or edits a learning resource built from a Word document, together with
 * its list of questions, and sends both to a WCF service. Window_Loaded either fills the form from
 * an existing record set by the caller in View_Course_ResourceLearn_Current or starts an empty
 * question list. btnOk_Click checks the input, copies the text boxes into fields and starts a
 * worker thread running Upload. Upload calls UploadResourceLearn first and then UploadQuestion,
 * and every change to the window from that thread goes through Dispatcher.BeginInvoke. The static
 * questionFileId and sessionGUID are shared with AddQuestionView when questions are added.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.ComponentModel;
using System.ServiceModel;
using System.IO;
using System.Collections;
using System.Threading;
using LanvorioHelperLibrary;
using ZalneNix;
using Lanvorio.Office;
using ZalneNix.ServiceReferenceMv;
using MicroVideo.Office;

namespace MicroVideo
{
    public partial class AddLearnCaseView : Window, ITocView
    {
        private App _app = Application.Current as App;

        /// <summary>
        /// Target directory and course, set by the directory dialog or copied from an existing
        /// record in Window_Loaded; tocId is sent as the resource's TocId.
        /// </summary>
        private  int tocId = 0;
        private int courseId = 0;

        /// <summary>
        /// Static, so every instance of this window shares it; Window_Loaded gives it a new GUID
        /// each time a window loads, and btnQuestion_Click hands it to AddQuestionView.
        /// </summary>
        private  static string sessionGUID;

        /// <summary>
        /// Questions shown in listQuestion. They are filled from the server when editing, grown
        /// through AddQuestionView, and walked by UploadQuestion on the worker thread.
        /// </summary>
        private Office.QuestionCollection theQuestionCollection;
        /// <summary>
        /// 用于记录文件题目文件夹的编号
        /// </summary>
        private static long questionFileId = 0;


        /// <summary>
        /// Copies of the text boxes taken on the UI thread in btnOk_Click, because the upload
        /// thread cannot read WPF controls directly.
        /// </summary>
        private string m_Title = "";
        private string m_Keyword = "";
        private string m_Note = "";
        private string m_MediaFile = "";

        /// <summary>
        /// Held across clicks so that the same directory dialog can be shown again while it is
        /// still loaded.
        /// </summary>
        public CourseTocView TocView
        {
            get;
            set;
        }
        /// <summary>
        /// 当前的正常学习资源
        /// </summary>
        public View_Course_ResourceLearn View_Course_ResourceLearn_Current
        {
            // Null means a new resource. The caller sets it to edit an existing one, and
            // UploadResourceLearn replaces it with whatever the service returns.
            get;
            set;

        }

        /// <summary>
        /// 上传后返回的资源编号
        /// </summary>
        public long ResLearnId
        {
            get;
            set;
        }

        /// <summary>
        /// Each new window resets the shared question counter, so numbering from an earlier window
        /// does not carry over; Window_Loaded may raise it again from loaded questions.
        /// </summary>
        public AddLearnCaseView()
        {
            InitializeComponent();

            questionFileId = 0;
        }
        //选择媒体文件
        private void btnMediaFile_Click(object sender, RoutedEventArgs e)
        {
            // The WinForms dialog is used only to pick a single .doc or .docx path; the file is
            // not opened until the upload.
            System.Windows.Forms.OpenFileDialog odlg = new System.Windows.Forms.OpenFileDialog();
            odlg.AddExtension = true;
            odlg.Multiselect = false;
            odlg.Filter = "Word文档(*.doc;*.docx)|*.doc;*.docx";
            odlg.Title = "请选择Word文档";
            if (odlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtMediaFile.Text = odlg.FileName;

            }
        }
        //选择目录
        private void btnTocPath_Click(object sender, RoutedEventArgs e)
        {
            // A new dialog is built in mode 1 when none exists or the old one has been unloaded;
            // otherwise the existing one is re-owned and switched back to mode 1.
            if (TocView == null || !TocView.IsLoaded)
            {
                TocView = new CourseTocView(1);
                TocView.Owner = this;
            }
            else
            {
                TocView.Owner = this;
                TocView.FormType = 1;
            }
            TocView.ShowDialog();
            // The selection is read however the dialog was closed, so cancelling copies back
            // whatever TocId, CourseId and path title it currently holds.
            if (TocView != null)
            {
                tocId = TocView.TocId;
                courseId = TocView.CourseId;
                txtTocPath.Text = TocView.TocPathTitle;
            }
        }


        //确认上传并关闭
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Without a profile the upload cannot supply a UserId, and UploadResourceLearn reads
            // ThisGlobal.UserProFile.UserId without a null check.
            if (ThisGlobal.UserProFile == null)
            {
                System.Windows.MessageBox.Show("你可能还没有登录!", "信息", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // Only the displayed path text is checked. It comes from the directory dialog or from
            // GetTocPathTitle in Window_Loaded, so a failed lookup there leaves it empty and
            // blocks saving.
            if (string.IsNullOrEmpty(this.txtTocPath.Text))
            {
                System.Windows.MessageBox.Show("必须选择所属的目录!", "信息", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (string.IsNullOrEmpty(this.txtTitle.Text))
            {
                System.Windows.MessageBox.Show("资源标题必须填写!", "信息", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // A document is required only for a new resource or a record whose ResLearnId is 0. An
            // existing record may be saved with metadata only, and an empty path makes
            // UploadResourceLearn skip every file step.
            if (View_Course_ResourceLearn_Current == null || View_Course_ResourceLearn_Current.ResLearnId == 0)  //未上传状态
            {
                if (string.IsNullOrEmpty(this.txtMediaFile.Text))
                {
                    System.Windows.MessageBox.Show("必须选择文档文件!", "信息", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
            }
            m_Title = this.txtTitle.Text;
            m_Keyword = this.txtKeyWord.Text;
            m_Note = this.txtNote.Text;
            m_MediaFile = this.txtMediaFile.LongText;

            // Stops a second click from starting another thread while one runs; Upload's final
            // dispatcher callback turns the button back on in every branch.
            this.btnOk.IsEnabled = false;

            // The upload runs off the UI thread so that the window keeps repainting the progress
            // bar during the file conversion and service calls.
            Thread thread = new Thread(Upload);
            thread.Start();
        }

        private void Upload()
        {
            // The resource upload must run first: it replaces View_Course_ResourceLearn_Current
            // with the server's record, and every question below is attached to that record's
            // ResLearnId. UploadQuestion runs only after UploadResourceLearn succeeded.
            bool _isUp = UploadResourceLearn();
            // Because of &&, a failed resource upload means UploadQuestion is never called and
            // _isUp1 is false.
            bool _isUp1 = _isUp && UploadQuestion();


            // The wrap-up is queued to the UI thread, since DialogResult and the button belong to
            // it.
            this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    #region 上传之后的收尾工作
                    try
                    {
                        // Update_ResourceLearn_Res is called with the current record's ID whether
                        // or not the uploads succeeded.
                        using (OperationContextScope ocs = new OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                        {
                            ZalneNix.AddInUtility.AddMessageHeader();
                            ThisGlobal.WcfClient.Update_ResourceLearn_Res(View_Course_ResourceLearn_Current.ResLearnId);
                        }
                        if (_isUp && _isUp1)
                        {
                            // Setting DialogResult to true closes a window opened with ShowDialog
                            // and reports success to the caller. On any failure the window stays
                            // open with the button enabled for another try.
                            this.DialogResult = true;
                            this.btnOk.IsEnabled = true;
                        }
                        else
                        {
                            this.btnOk.IsEnabled = true;
                        }

                    }
                    catch
                    {
                        // With no record (a failed first upload) the call above throws; the user
                        // can still try again.
                        this.btnOk.IsEnabled = true;
                    }

                    #endregion

                    return;
                }
            ));
        }
        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (this.btnOk.Content.ToString() != "上传")
                {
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
        /// Runs after the caller has set View_Course_ResourceLearn_Current. It prepares the temp
        /// folder, fills the form and question list for an edit, and creates the session GUID.
        /// </summary>
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            #region 初始化
            // The button is disabled before login; btnOk_Click checks the profile again in case it
            // changes.
            if (ThisGlobal.UserProFile == null)
            {
                this.btnOk.IsEnabled = false;
            }
            else
            {
                this.btnOk.IsEnabled = true;
            }
            #endregion

            #region 清理Doc和Html临时文件

            try
            {
                // The folder %TEMP%\Doc is created if missing, and each subdirectory under it is
                // deleted recursively. Files directly inside it are left, and any I/O error is
                // ignored.
                string _path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Doc");
                if (!Directory.Exists(_path))
                {
                    Directory.CreateDirectory(_path);
                }
                string[] dirs = Directory.GetDirectories(_path);
                foreach (string sdir in dirs)
                {
                    Directory.Delete(sdir, true);
                }
            }
            catch { }
            #endregion


            #region 显示已有信息
            try
            {
                // Edit mode: the existing record's ID, directory and course are taken over, so a
                // later save updates this record instead of creating one.
                if (View_Course_ResourceLearn_Current != null)
                {
                    this.ResLearnId = View_Course_ResourceLearn_Current.ResLearnId;
                    tocId = View_Course_ResourceLearn_Current.TocId;
                    courseId = View_Course_ResourceLearn_Current.CourseId;
                    try
                    {
                        using (OperationContextScope ocs = new OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                        {
                            ZalneNix.AddInUtility.AddMessageHeader();
                            // The path title comes from the service; if the call fails the box
                            // stays empty and the OK button will ask for a directory.
                            txtTocPath.Text = ThisGlobal.WcfClient.GetTocPathTitle(View_Course_ResourceLearn_Current.TocId);
                        }
                    }
                    catch
                    { }
                    txtTitle.Text = View_Course_ResourceLearn_Current.HeadTitle;
                    txtKeyWord.Text = View_Course_ResourceLearn_Current.KeyWord;
                    txtNote.Text = View_Course_ResourceLearn_Current.Description;
                    // Cleared so that saving an edit without choosing a new document skips the
                    // file, HTML and TOC uploads.
                    txtMediaFile.Text = "";
                    #region 提取习题信息
                    if (theQuestionCollection == null)
                    {
                        theQuestionCollection = new Office.QuestionCollection();
                    }
                    try
                    {
                        using (OperationContextScope ocs = new OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                        {
                            ZalneNix.AddInUtility.AddMessageHeader();
                            // Existing questions come back in server order and are numbered from 1
                            // for display, so the third one is titled "题目 3".
                            view_Course_ResourceLearn_Question[] arr = ThisGlobal.WcfClient.GetCourse_ResourceLearn_Question(View_Course_ResourceLearn_Current.ResLearnId);
                            if (arr != null)
                            {
                                int i = 1;
                                foreach (view_Course_ResourceLearn_Question vd in arr)
                                {
                                    Office.QuestionFile qFile = new Office.QuestionFile();
                                    qFile.QuestionID = vd.QuestionID;
                                    qFile.Title = string.Format("题目 {0}", i);
                                    qFile.Answer = vd.Answer;
                                    // The server's QuestionID is kept, so UploadQuestion sends
                                    // these questions through its update branch rather than
                                    // inserting them again.
                                    qFile.QuestionFileId = vd.QuestionID;
                                    qFile.Lb = 1;

                                    // After the loop the shared counter holds the QuestionID of
                                    // the last question returned, and AddQuestionView continues
                                    // from that value.
                                    questionFileId = vd.QuestionID;
                                    theQuestionCollection.Add(qFile);
                                    i++;
                                }
                            }
                            // The source is cleared first so the list rebinds even when the same
                            // collection object is assigned again.
                            listQuestion.ItemsSource = null;
                            listQuestion.ItemsSource = theQuestionCollection;
                        }
                    }
                    catch { }
                    #endregion
                    // The caption shows that saving will update an existing resource.
                    this.btnOk.Content = "更新";
                }
                else
                {
                    #region 提取习题信息
                    // A new resource always starts with an empty question list.
                    theQuestionCollection = new Office.QuestionCollection();
                    listQuestion.ItemsSource = null;
                    listQuestion.ItemsSource = theQuestionCollection;
                    #endregion
                }
            }
            catch { }
            #endregion

            // Created last, after the list is filled, and passed to every AddQuestionView opened
            // from this window.
            sessionGUID = Guid.NewGuid().ToString();

        }
        //添加习题
        private void btnQuestion_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (theQuestionCollection == null)
                {
                    theQuestionCollection = new Office.QuestionCollection();
                }
                AddQuestionView frm = new AddQuestionView();
                frm.SessionGUID = sessionGUID;
                frm.TheQuestionCollection = theQuestionCollection;
                frm.QuestionFileId = questionFileId;
                frm.Owner = this;
                if (frm.ShowDialog() == true)
                {
                    theQuestionCollection = frm.TheQuestionCollection;
                    questionFileId = frm.QuestionFileId;
                    questionFileId++;
                }
                else
                {
                    // Cancelling while creating a new resource clears the whole list, including
                    // questions added earlier; when editing, the list is kept.
                    if (View_Course_ResourceLearn_Current == null)
                    {
                        theQuestionCollection.Clear();
                    }
                }

                // Close is called explicitly after ShowDialog returns; the list is then rebound
                // because the collection object may have been replaced.
                frm.Close();

                listQuestion.ItemsSource = null;
                listQuestion.ItemsSource = theQuestionCollection;
            }
            catch { }
        }

        /// <summary>
        /// 上传正常学习资源
        /// </summary>
        private bool UploadResourceLearn()
        {
            // Queued to the UI thread; the worker goes on without waiting for it.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    this.textMessage.Visibility = System.Windows.Visibility.Visible;
                    this.ProgressBar1.Visibility = System.Windows.Visibility.Visible;
                }
                catch { }
            }
                 ));
            DESEncrypt des = new DESEncrypt();
            AppSettings appSetting = new AppSettings();

            ZalneNix.ServiceReferenceMv.Course_ResourceLearn_Upload course_ResourceLearn_Upload = new Course_ResourceLearn_Upload();
            // ResLearnId stays 0 for a new resource. Window_Loaded copies it from an existing one,
            // and a successful upload below from the new record, so a second click updates it.
            course_ResourceLearn_Upload.ResLearnId = ResLearnId;

            course_ResourceLearn_Upload.TocId = tocId;

            // Requires ThisGlobal.UserProFile to be non-null, which btnOk_Click checked before the
            // thread started.
            course_ResourceLearn_Upload.UserId = ThisGlobal.UserProFile.UserId;
            course_ResourceLearn_Upload.HeadTitle = m_Title;
            course_ResourceLearn_Upload.KeyWord = m_Keyword;
            course_ResourceLearn_Upload.Description = m_Note;
          

            try
            {
                string sMessage;
                using (OperationContextScope ocs = new OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                {

                    byte[] _bytes = null;

                    string strDoc = null;
                    string strBodyHtml = null;

                    // With no path, or a path that no longer exists, no bytes or HTML are produced
                    // and only the metadata is sent.
                    if (!string.IsNullOrEmpty(m_MediaFile) && File.Exists(m_MediaFile))
                    {
                        using (FileStream fs = new FileStream(m_MediaFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            // The limit is 10 × 1024 × 1024 bytes. The check runs before the
                            // buffer is allocated, so a larger file is never read into memory.
                            if (fs.Length > 10485760) //10M
                            {
                                System.Windows.MessageBox.Show("文件超过了限制的大小 10M ！请检查！", "错误", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                                // Early returns like this one skip the hiding at the end of the
                                // method, so the progress bar and message stay visible.
                                return false;
                            }
                            _bytes = new byte[fs.Length];
                            fs.Read(_bytes, 0, (int)fs.Length);
                            fs.Close();
                        }
                        try
                        {
                            // The converter yields two outputs: TopicsHtml goes to the TocHtml
                            // field and DocHtml to the DocHtml field. Its progress events are
                            // marshalled to the UI thread to move the bar.
                            Lanvorio.Office.ConverLearnDocToHtml mConver = new Lanvorio.Office.ConverLearnDocToHtml();
                            mConver.ProcessPercent += (sender, ee) =>
                            {
                                this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    this.textMessage.Text = string.Format("正在分析文档...", ee.Percent);
                                    this.ProgressBar1.Value = ee.Percent;
                                }));
                            };
                            mConver.Execute(m_MediaFile);

                            strBodyHtml = mConver.TopicsHtml;
                            strDoc = mConver.DocHtml;
                        }
                        catch (Exception ex2)
                        {
                            System.Windows.MessageBox.Show(ex2.Message, "错误", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                            return false;
                        }
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            this.ProgressBar1.Value = 50;
                        }));
                    }

                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.textMessage.Text = string.Format("正在上传资源...");
                    }));
                    ZalneNix.AddInUtility.AddMessageHeader();



                    // The service's reply becomes the current record, and Upload and
                    // UploadQuestion read its ResLearnId afterwards. If the reply is null, the
                    // storage steps are skipped and the method still returns true.
                    this.View_Course_ResourceLearn_Current = ThisGlobal.WcfClient.UploadResourceLearn(course_ResourceLearn_Upload);




                    if (View_Course_ResourceLearn_Current != null)
                    {
                        // Recorded before any file is stored, so if a later step fails a retry
                        // sends this ID and updates the same record.
                        this.ResLearnId = View_Course_ResourceLearn_Current.ResLearnId;

                        #region 防止OPatch原片过大不被WCF接收=>采用协议方式传送
                        // The same existence check as above decides whether the three fields are
                        // sent. Each call reports problems through sMessage, and any non-empty
                        // message stops the upload with the earlier fields already stored.
                        if (!string.IsNullOrEmpty(m_MediaFile) && File.Exists(m_MediaFile))
                        {
                            // Stores the raw Word bytes read earlier into the DocFile column of
                            // the row keyed by ResLearnId.
                            ThisGlobal.WcfClient.StoreBinaryToDatabase(out sMessage, "Course_ResourceLearn", "ResLearnId", View_Course_ResourceLearn_Current.ResLearnId, "DocFile", _bytes);

                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                this.ProgressBar1.Value = 60;
                            }));

                            if (!string.IsNullOrEmpty(sMessage))
                            {
                                System.Windows.MessageBox.Show(sMessage, "错误", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                                return false;
                            }
                            // Stores the converted document HTML; strDoc is non-null here only
                            // because the conversion above succeeded.
                            ThisGlobal.WcfClient.StoreStringMAXToDatabase(out sMessage, "Course_ResourceLearn", "ResLearnId", View_Course_ResourceLearn_Current.ResLearnId, "DocHtml", strDoc);
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                this.ProgressBar1.Value = 70;
                            }));
                            if (!string.IsNullOrEmpty(sMessage))
                            {
                                System.Windows.MessageBox.Show(sMessage, "错误", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                                return false;
                            }
                                // Stores the topic HTML last; the bar reaches 90 only after this
                                // call and 100 after the whole block.
                                ThisGlobal.WcfClient.StoreStringMAXToDatabase(out sMessage, "Course_ResourceLearn", "ResLearnId", View_Course_ResourceLearn_Current.ResLearnId, "TocHtml", strBodyHtml);
                                this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    this.ProgressBar1.Value = 90;
                                }));
                                if (!string.IsNullOrEmpty(sMessage))
                                {
                                    System.Windows.MessageBox.Show(sMessage, "错误", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                                    return false;
                                }
                        }

                        #endregion
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            this.ProgressBar1.Value = 100;
                        }));
                    }
                    
                }
            }
            catch (System.Exception x)
            {
                System.Windows.MessageBox.Show(x.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            // Reached only on success; hides the progress display before UploadQuestion shows it
            // again.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    this.textMessage.Visibility = System.Windows.Visibility.Hidden;
                    this.ProgressBar1.Visibility = System.Windows.Visibility.Hidden;
                }
                catch { }
            }
               ));
            return true;
        }

        /// <summary>
        /// Runs on the worker thread after UploadResourceLearn. Each question is inserted or
        /// updated against the current record's ResLearnId, and its question and answer files are
        /// then stored as binary fields keyed by QuestionID.
        /// </summary>
        private bool UploadQuestion()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    this.textMessage.Visibility = System.Windows.Visibility.Visible;
                    this.ProgressBar1.Visibility = System.Windows.Visibility.Visible;
                }
                catch { }
            }
                 ));

            int _i = 1;
            // The count is read once before the loop and used as the denominator of the progress
            // text and bar.
            int _count = theQuestionCollection.Count;

            // With no profile or no questions the loop is skipped and the method still returns
            // true.
            if (ThisGlobal.UserProFile != null && _count > 0)
                foreach (Office.QuestionFile qFile in theQuestionCollection)
                {
                    try
                    {
                        using (OperationContextScope ocs = new OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                        {

                            ZalneNix.AddInUtility.AddMessageHeader();

                            // The loop goes on before the queued update runs, so it gets its own copy.
                            int shown = _i;
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                textMessage.Text = string.Format("正在上传题目... （{0} / {1}）", shown, _count);
                                // Integer arithmetic: with 3 questions the bar reads 33, 66 and
                                // then 100 as each one starts.
                                ProgressBar1.Value = (shown) * 100 / _count;
                            }));
                            // A QuestionID of 0 or below marks a question not yet on the server;
                            // IDs loaded in Window_Loaded or set by an earlier insert take the
                            // update branch.
                            if (qFile.QuestionID <= 0)
                            {

                                ZalneNix.ServiceReferenceMv.Course_ResourceLearn_Question_Insert course_ResourceLearn_Question_Insert = new ZalneNix.ServiceReferenceMv.Course_ResourceLearn_Question_Insert();
                                course_ResourceLearn_Question_Insert.ResLearnId = View_Course_ResourceLearn_Current.ResLearnId;
                                course_ResourceLearn_Question_Insert.UserId = ThisGlobal.UserProFile.UserId;
                                course_ResourceLearn_Question_Insert.Answer = qFile.Answer;
                                // The insert request carries no QuestionID; the service returns
                                // the new one, which keys every file stored below.
                                long questionId = ThisGlobal.WcfClient.UploadQuestionLearn(course_ResourceLearn_Question_Insert);
                                // Kept, so a second upload after a failure updates this question
                                // instead of inserting it again.
                                qFile.QuestionID = questionId;
                                qFile.Lb = 1;
                                // The question HTML and Word files are read without an existence
                                // check. A read or store failure is swallowed, and sMessage is not
                                // examined, so the question still counts as uploaded.
                                try
                                {
                                    byte[] _bytesH = File.ReadAllBytes(qFile.HtmlFile);
                                    string sMessage;
                                    ThisGlobal.WcfClient.StoreBinaryToDatabase(out sMessage, "Course_ResourceLearn_Question", "QuestionID", questionId, "HtmlFile", _bytesH);
                                }
                                catch { }
                                try
                                {
                                    byte[] _bytesD = File.ReadAllBytes(qFile.DocFile);
                                    string sMessage;
                                    ThisGlobal.WcfClient.StoreBinaryToDatabase(out sMessage, "Course_ResourceLearn_Question", "QuestionID", questionId, "DocFile", _bytesD);
                                }
                                catch { }
                                try
                                {
                                    // Answer files are optional and are sent only when the path
                                    // exists on disk.
                                    if (File.Exists(qFile.AnsDocFile))
                                    {
                                        byte[] _bytesDA = File.ReadAllBytes(qFile.AnsDocFile);
                                        string sMessage;
                                        ThisGlobal.WcfClient.StoreBinaryToDatabase(out sMessage, "Course_ResourceLearn_Question", "QuestionID", questionId, "AnsDocFile", _bytesDA);
                                    }
                                }
                                catch { }
                                try
                                {
                                    if (File.Exists(qFile.AnsHtmlFile))
                                    {
                                        byte[] _bytesDA = File.ReadAllBytes(qFile.AnsHtmlFile);
                                        string sMessage;
                                        ThisGlobal.WcfClient.StoreBinaryToDatabase(out sMessage, "Course_ResourceLearn_Question", "QuestionID", questionId, "AnsHtmlFile", _bytesDA);
                                    }
                                }
                                catch { }
                            }
                            else
                            {
                                // The update request repeats the insert fields plus the existing
                                // QuestionID, and the service's return value is not used.
                                ZalneNix.ServiceReferenceMv.Course_ResourceLearn_Question_Insert course_ResourceLearn_Question_Insert = new ZalneNix.ServiceReferenceMv.Course_ResourceLearn_Question_Insert();
                                course_ResourceLearn_Question_Insert.QuestionID = qFile.QuestionID;
                                course_ResourceLearn_Question_Insert.ResLearnId = View_Course_ResourceLearn_Current.ResLearnId;
                                course_ResourceLearn_Question_Insert.UserId = ThisGlobal.UserProFile.UserId;
                                course_ResourceLearn_Question_Insert.Answer = qFile.Answer;
                                ThisGlobal.WcfClient.UploadQuestionLearn(course_ResourceLearn_Question_Insert);

                                long questionId = qFile.QuestionID;
                                // In the update branch each of the four files is sent only if it
                                // exists locally, so a question loaded from the server without
                                // local files keeps its stored content.
                                try
                                {
                                    if (File.Exists(qFile.HtmlFile))
                                    {
                                        byte[] _bytesH = File.ReadAllBytes(qFile.HtmlFile);
                                        string sMessage;
                                        ThisGlobal.WcfClient.StoreBinaryToDatabase(out sMessage, "Course_ResourceLearn_Question", "QuestionID", questionId, "HtmlFile", _bytesH);
                                    }
                                }
                                catch { }
                                try
                                {
                                    if (File.Exists(qFile.DocFile))
                                    {
                                        byte[] _bytesD = File.ReadAllBytes(qFile.DocFile);
                                        string sMessage;
                                        ThisGlobal.WcfClient.StoreBinaryToDatabase(out sMessage, "Course_ResourceLearn_Question", "QuestionID", questionId, "DocFile", _bytesD);
                                    }
                                }
                                catch { }
                                try
                                {
                                    if (File.Exists(qFile.AnsDocFile))
                                    {
                                        byte[] _bytesDA = File.ReadAllBytes(qFile.AnsDocFile);
                                        string sMessage;
                                        ThisGlobal.WcfClient.StoreBinaryToDatabase(out sMessage, "Course_ResourceLearn_Question", "QuestionID", questionId, "AnsDocFile", _bytesDA);
                                    }
                                    
                                }
                                catch { }
                                try
                                {
                                    if (File.Exists(qFile.AnsHtmlFile))
                                    {
                                        byte[] _bytesDA = File.ReadAllBytes(qFile.AnsHtmlFile);
                                        string sMessage;
                                        ThisGlobal.WcfClient.StoreBinaryToDatabase(out sMessage, "Course_ResourceLearn_Question", "QuestionID", questionId, "AnsHtmlFile", _bytesDA);
                                    }

                                }
                                catch { }
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        System.Windows.MessageBox.Show(ex.Message, "错误", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                        return false;
                    }
                    // Advanced only after a question finishes, so the progress text counts
                    // questions started, from 1 to the total.
                    _i++;
                }
            // Reached when every question has been handled; hides the progress display and reports
            // success to Upload.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    this.textMessage.Visibility = System.Windows.Visibility.Hidden;
                    this.ProgressBar1.Visibility = System.Windows.Visibility.Hidden;
                }
                catch { }
            }
               ));
            return true;
        }
    }
}
