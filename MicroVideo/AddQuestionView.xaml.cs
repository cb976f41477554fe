/*
 * Imports a Word document of questions, splits it into one entry per question, lets the user
 * preview each question and its answer and mark a four-choice answer, then returns the edited list
 * to the caller. Choosing a file starts the BackgroundWorker, whose DoWork runs SplitDoc off the
 * UI thread; progress and the new list entries reach the UI through ReportProgress and
 * Dispatcher.BeginInvoke. Selecting a list entry loads its previews into webBrowser1 (question)
 * and webBrowser2 (answer), either from local HTML files or from server pages keyed by QuestionID
 * and Lb. The selected entry is held in currentSelectQuestionFile, which the answer checkboxes,
 * delete and answer-file import all read and change.
 */
namespace MicroVideo
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Runtime.Serialization.Json;
    using System.ServiceModel;
    using System.Text;
    using System.Threading;
    using System.Web;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using Aspose.Words;
    using Aspose.Words.Saving;
    using Microsoft.Expression.Encoder.Profiles;
    using Microsoft.Win32;
    using Lanvorio;
    using MicroVideo.Office;
    using ZalneNix;
    using ZalneNix.ServiceReferenceMv;
    using Lanvorio.Controls;

    /// <summary>
    /// AddQuestionView.xaml 的交互逻辑
    /// </summary>
    public partial class AddQuestionView : Window
    {
        /// <summary>
        /// Wires the worker before any import can start: ProgressChanged shows the shared message
        /// text and the percent, and DoWork hands the chosen path to SplitDoc along with the
        /// worker, so SplitDoc can report progress.
        /// </summary>
        public AddQuestionView()
        {
            InitializeComponent();

            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            bw.ProgressChanged += delegate(object sender, ProgressChangedEventArgs e)
            {
                this.textMessage.Text = message;
                ProgressBar1.Value = e.ProgressPercentage;
            };
            bw.DoWork += delegate(object sender, DoWorkEventArgs e)
            {
                SplitDoc((string)e.Argument, (BackgroundWorker)sender, e); 
            };

            Utility.SuppressScriptErrors(webBrowser1, true);
            Utility.SuppressScriptErrors(webBrowser2, true);
        }

        /// <summary>
        /// Names the per-session temp subfolder; it must be set before an import, because
        /// Path.Combine throws on a null part.
        /// </summary>
        public string SessionGUID { get; set; }
        /// <summary>
        /// Rebuilt on every import, first as &lt;temp&gt;/Doc and then as
        /// &lt;temp&gt;/Doc/&lt;SessionGUID&gt;; SplitDoc and the answer-file thread both write it.
        /// </summary>
        private string tempDir { get; set; }
        public QuestionCollection TheQuestionCollection { get; set; }
        /// <summary>
        /// Copied onto every QuestionFile that SplitDoc creates, and used in the answer HTML file
        /// name.
        /// </summary>
        public Int64 QuestionFileId { get; set; }

        /// <summary>
        /// Written on the UI thread before the worker starts and read in ProgressChanged, so one
        /// status text stays shown for the whole split.
        /// </summary>
        private string message;
        BackgroundWorker bw = new BackgroundWorker() { WorkerReportsProgress = true, WorkerSupportsCancellation = true };

        /// <summary>
        /// Creates an empty collection only when the caller gave none, so questions passed in stay
        /// listed and new imports are appended to them.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (TheQuestionCollection == null)
            {
                TheQuestionCollection = new QuestionCollection();
            }

            this.listQuestion.ItemsSource = TheQuestionCollection;
        }

        /// <summary>
        /// Runs on the worker thread, with fileDetails as the path of the Word document. Execute
        /// returns how many questions it found, and entry i is then given the file prefix f + i in
        /// three digits + underscore in tempDir, e.g. i = 7 gives f007_, so the question is
        /// f007_Q.docx/f007_Q.html and the answer is f007_A.docx/f007_A.html. A failure inside
        /// Execute shows QuestionErrorView instead of adding entries.
        /// </summary>
        private void SplitDoc(string fileDetails, BackgroundWorker w, DoWorkEventArgs e)
        {
            try
            {
                tempDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Doc");
                if (!System.IO.Directory.Exists(tempDir))
                {
                    System.IO.Directory.CreateDirectory(tempDir);
                }

                tempDir = System.IO.Path.Combine(tempDir, SessionGUID);
                if (!System.IO.Directory.Exists(tempDir))
                {
                    System.IO.Directory.CreateDirectory(tempDir);
                }

                Aspose.Words.License license = new Aspose.Words.License();
                license.SetLicense("Aspose.Total.lic");
                Lanvorio.Office.SplitQuestion splitQuestion = new Lanvorio.Office.SplitQuestion();
                // Forwards the splitter's percent to the worker; BackgroundWorker raises
                // ProgressChanged on the UI thread, where the bar is updated.
                splitQuestion.ProcessPercent += delegate(Object sender, Lanvorio.Office.PercentArg ee)
                {
                    w.ReportProgress(ee.Percent);
                };

                try
                {
                    int count = splitQuestion.Execute(fileDetails, "f", tempDir);
                    // Counts from 1 to count inclusive, so a count of 0 adds nothing.
                    for (int i = 1; i < count + 1; i++)
                    {
                        // Declared inside the loop, so each queued lambda captures its own prefix
                        // rather than the last one.
                        string _fileName = System.IO.Path.Combine(tempDir, string.Format("{0}{1}_", "f", i.ToString("000")));

                        // The list is bound to TheQuestionCollection, so entries are added on the
                        // UI thread through the Dispatcher.
                        this.Dispatcher.BeginInvoke(
                            DispatcherPriority.Normal,
                            new Action(() =>
                            {
                                // Count is read when the queued action runs, so titles follow the
                                // list length: with two entries already listed, the next one is
                                // titled 题目 3.
                                this.TheQuestionCollection.Add(new QuestionFile() { Title = string.Format("题目 {0}", TheQuestionCollection.Count + 1), DocFile = _fileName + "Q.docx", HtmlFile = _fileName + "Q.html", AnsDocFile = _fileName + "A.docx", AnsHtmlFile = _fileName + "A.html", QuestionFileId = this.QuestionFileId });

                            }));
                    }
                }
                catch (Exception)
                {
                    this.Dispatcher.BeginInvoke(
                            DispatcherPriority.Normal,
                            new Action(() =>
                            {
                                QuestionErrorView win1 = new QuestionErrorView();
                                win1.ShowDialog();
                            }));

                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// The bar and status text are hidden only after a run that was neither cancelled nor
        /// failed; otherwise they stay visible with their last values.
        /// </summary>
        void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Another document can be picked once this split has ended.
            btnBrowseFile.IsEnabled = true;
            if (!e.Cancelled && e.Error == null)
            {
                ProgressBar1.Value = 0;
                ProgressBar1.Visibility = System.Windows.Visibility.Hidden;
                textMessage.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        private void btnBrowseFile_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            openFileDialog1.DefaultExt = "doc";
            openFileDialog1.AddExtension = true;
            openFileDialog1.Multiselect = false;
            openFileDialog1.Filter = "Word文档(*.doc;*.docx)|*.doc;*.docx";
            openFileDialog1.Title = "请选择Word文档";

            if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtFile.Text = openFileDialog1.FileName;
                // Clears both previews so pages from the last selection are not shown while the
                // new document is split.
                this.webBrowser1.Navigate("about:blank");
                this.webBrowser2.Navigate("about:blank");
                ProgressBar1.Visibility = System.Windows.Visibility.Visible;
                this.textMessage.Visibility = System.Windows.Visibility.Visible;
                ProgressBar1.Value = 0;
                ProgressBar1.Maximum = 100;
                message = "正在读取分析文档...";
                // The button stays disabled until bw_RunWorkerCompleted, as RunWorkerAsync throws
                // while the worker is still busy with an earlier import.
                btnBrowseFile.IsEnabled = false;
                bw.RunWorkerAsync(txtFile.LongText);
            }

        }

        private QuestionFile currentSelectQuestionFile = null;

        /// <summary>
        /// The server host comes from AppSettings.Domain unless the saved login info has a
        /// non-empty Domain, which then takes its place. For each preview, a local HTML file comes
        /// first; without one, a positive QuestionID loads a server page whose path depends on Lb
        /// (0 or 1), and any other Lb leaves the about:blank set above. Exceptions in here are
        /// swallowed, so a bad path leaves the previews blank.
        /// </summary>
        private void listQuestion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AppSettings settings = new AppSettings();
            string domain = settings.Domain;
            ZalneNix.LoginInfoSettings logininfo = new ZalneNix.LoginInfoSettings();
            logininfo.Read();
            if( !string.IsNullOrEmpty(logininfo.Domain) )
            {
                domain = logininfo.Domain;
            }
            this.webBrowser1.Navigate("about:blank");
            this.webBrowser2.Navigate("about:blank");

            try
            {
                this.txtAnsFile.Text = "";
                // Stays null when the selection is cleared, e.g. after a delete, so the answer
                // checkboxes and the answer-file import then have no target.
                currentSelectQuestionFile = this.listQuestion.SelectedItem as QuestionFile;
                if (currentSelectQuestionFile != null)
                {
                    if (!string.IsNullOrEmpty(currentSelectQuestionFile.HtmlFile))
                    {
                        this.webBrowser1.Navigate(new Uri(currentSelectQuestionFile.HtmlFile));
                    }
                    else if( currentSelectQuestionFile.QuestionID > 0 )
                    {
                        if (currentSelectQuestionFile.Lb == 0)
                        {
                            this.webBrowser1.Navigate(string.Format("http://{0}/resource/ReadQuestion/{1}", domain, currentSelectQuestionFile.QuestionID));
                        }
                        else if (currentSelectQuestionFile.Lb == 1)
                        {
                            this.webBrowser1.Navigate(string.Format("http://{0}/resource/ReadLearnQuestion/{1}", domain, currentSelectQuestionFile.QuestionID));
                        }
                    }
                    else
                    {
                        this.webBrowser1.Navigate("about:blank");
                    }

                    this.txtAnsFile.Text = currentSelectQuestionFile.AnsDocFile;
                    if (!string.IsNullOrEmpty(currentSelectQuestionFile.AnsHtmlFile))
                    {
                        this.webBrowser2.Navigate(new Uri(currentSelectQuestionFile.AnsHtmlFile));
                    }
                    else if (currentSelectQuestionFile.QuestionID > 0)
                    {
                        if (currentSelectQuestionFile.Lb == 0)
                        {
                            this.webBrowser2.Navigate(string.Format("http://{0}/resource/ReadQuestionAns/{1}", domain, currentSelectQuestionFile.QuestionID));
                        }
                        else if (currentSelectQuestionFile.Lb == 1)
                        {
                            this.webBrowser2.Navigate(string.Format("http://{0}/resource/ReadLearnQuestionAns/{1}", domain, currentSelectQuestionFile.QuestionID));
                        }
                    }
                    else
                    {
                        this.webBrowser2.Navigate("about:blank");
                    }

                    // Answer holds one bit per choice: 1, 2, 4 and 8 for boxes 1 to 4. A value of
                    // 5 (1 + 4) ticks boxes 1 and 3. A negative Answer skips this block, so the
                    // boxes keep whatever the last selection left in them.
                    if (currentSelectQuestionFile.Answer >= 0)
                    {
                        chkAnswer1.IsChecked = false;
                        chkAnswer2.IsChecked = false;
                        chkAnswer3.IsChecked = false;
                        chkAnswer4.IsChecked = false;
                        var value = currentSelectQuestionFile.Answer;
                        if ((value & 1) == 1) { chkAnswer1.IsChecked = true; }
                        if ((value & 2) == 2) { chkAnswer2.IsChecked = true; }
                        if ((value & 4) == 4) { chkAnswer3.IsChecked = true; }
                        if ((value & 8) == 8) { chkAnswer4.IsChecked = true; }
                    }
                }
            }
            catch
            {

            }
            
        }

        /// <summary>
        /// Rebuilds the whole bitmask from all four boxes on any click: boxes 2 and 4 ticked give 2
        /// + 8 = 10. With no selected entry the value is dropped.
        /// </summary>
        private void chkAnswer_Click(object sender, RoutedEventArgs e)
        {

            int value =0;
            if (chkAnswer1.IsChecked == true)
            {
                value += 1;
            }
            if (chkAnswer2.IsChecked == true)
            {
                value += 2;
            }
            if (chkAnswer3.IsChecked == true)
            {
                value += 4;
            }
            if (chkAnswer4.IsChecked == true)
            {
                value += 8;
            }

            if (currentSelectQuestionFile != null)
            {
                this.currentSelectQuestionFile.Answer = value;
            }
        }

        /// <summary>
        /// DialogResult tells the code that called ShowDialog whether to accept
        /// TheQuestionCollection; Cancel sets false the same way.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Hide();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Hide();
        }

        /// <summary>
        /// After confirmation, the question is deleted on the server through the call that matches
        /// Lb, with the message header added inside an OperationContextScope on the client's
        /// channel. Server errors are ignored, and the entry is removed from the local list either
        /// way.
        /// </summary>
        private void btnDelQuestion_Click(object sender, RoutedEventArgs e)
        {
            if (this.currentSelectQuestionFile != null)
            {
                if (MessageBox.Show(this, "你真的想删除这条题目吗?", "问题", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    if (ThisGlobal.WcfClient != null)
                    {
                        try
                        {
                            using (new OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                            {
                                ZalneNix.AddInUtility.AddMessageHeader();
                                if (this.currentSelectQuestionFile.Lb == 0)
                                {
                                    ThisGlobal.WcfClient.DeleteQuestion(this.currentSelectQuestionFile.QuestionID);
                                }
                                else if (this.currentSelectQuestionFile.Lb == 1)
                                {
                                    ThisGlobal.WcfClient.DeleteQuestionLearn(this.currentSelectQuestionFile.QuestionID);
                                }
                            }
                        }
                        catch { }
                    }

                    this.TheQuestionCollection.Remove(this.currentSelectQuestionFile);
                    // Renumbers the remaining titles from 1 so there are no gaps: deleting 题目 2 of
                    // three makes the old 题目 3 become 题目 2.
                    int index = 1;
                    foreach (QuestionFile qf in this.TheQuestionCollection)
                    {
                        qf.Title = string.Format("题目 {0}", index);
                        index++;
                    }
                    // Clears the selection state, previews and boxes, so later clicks do not act
                    // on the removed entry.
                    currentSelectQuestionFile = null;
                    this.webBrowser1.Navigate("about:blank");
                    this.webBrowser2.Navigate("about:blank");
                    chkAnswer1.IsChecked = false;
                    chkAnswer2.IsChecked = false;
                    chkAnswer3.IsChecked = false;
                    chkAnswer4.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Converts a chosen answer document to HTML on a new thread and attaches it to the
        /// selected entry. The list stays disabled until the thread ends, so the selection it works
        /// on cannot change meanwhile.
        /// </summary>
        private void btnAnsBrowserFile_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            openFileDialog1.DefaultExt = "doc";
            openFileDialog1.AddExtension = true;
            openFileDialog1.Multiselect = false;
            openFileDialog1.Filter = "Word文档(*.doc;*.docx)|*.doc;*.docx";
            openFileDialog1.Title = "请选择Word文档";

            if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                listQuestion.IsEnabled = false;
                txtAnsFile.Text = openFileDialog1.FileName;
                    // The path is copied into a local before the thread starts, because the thread
                    // cannot read the TextBox.
                    string _docFile = this.txtAnsFile.Text;
                    System.Threading.Thread t = new System.Threading.Thread(new ThreadStart(() =>
                    {
                        try
                        {
                            tempDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Doc");
                            if (!System.IO.Directory.Exists(tempDir))
                            {
                                System.IO.Directory.CreateDirectory(tempDir);
                            }

                            tempDir = System.IO.Path.Combine(tempDir, SessionGUID);
                            if (!System.IO.Directory.Exists(tempDir))
                            {
                                System.IO.Directory.CreateDirectory(tempDir);
                            }

                            Aspose.Words.License license = new Aspose.Words.License();
                            license.SetLicense("Aspose.Total.lic");

                            Aspose.Words.Document doc = new Aspose.Words.Document(_docFile);
                            // The HTML name is built from QuestionFileId and a new GUID, as the
                            // questions split from one document share their QuestionFileId. For
                            // example, an id of 12 gives page12_<guid>_ans.html.
                            string _HtmlFile = System.IO.Path.Combine(tempDir, string.Format("page{0}_{1}_ans.html", currentSelectQuestionFile.QuestionFileId, Guid.NewGuid().ToString("N")));
                            // Leaves out headers and footers, inlines the CSS and embeds images as
                            // base64, so the answer page is one self-contained HTML file.
                            Aspose.Words.Saving.HtmlSaveOptions opt = new Aspose.Words.Saving.HtmlSaveOptions();
                            opt.ExportHeadersFootersMode = ExportHeadersFootersMode.None;
                            opt.CssStyleSheetType = CssStyleSheetType.Inline;
                            opt.ExportImagesAsBase64 = true;
                            doc.Save(_HtmlFile, opt);

                            // Set on the worker thread, then the list is re-enabled and the new
                            // page shown in webBrowser2 on the UI thread.
                            currentSelectQuestionFile.AnsDocFile = _docFile;
                            currentSelectQuestionFile.AnsHtmlFile = _HtmlFile;
                            this.Dispatcher.BeginInvoke(
                                DispatcherPriority.Normal,
                                new Action(() =>
                                    {
                                        this.listQuestion.IsEnabled = true;
                                        if (!string.IsNullOrEmpty(_HtmlFile))
                                        {
                                            this.webBrowser2.Navigate(_HtmlFile);
                                        }
                                    })
                                );

                        }
                        catch (Exception ex)
                        {
                            // The list is re-enabled on failure as well, so the dialog does not
                            // stay locked after a bad file.
                            this.Dispatcher.BeginInvoke(
                                DispatcherPriority.Normal,
                                new Action(() =>
                                    {
                                        this.listQuestion.IsEnabled = true;
                                    })
                                );
                            MessageBox.Show((ex.InnerException ?? ex).Message, "错误", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                    }));
                    t.Start();


            }
        }

        /// <summary>
        /// Keeps ASCII letters as they are and turns every other character into the hex of its
        /// bytes in Encoding.Default, each byte prefixed by %. A space gives the byte 20, so it
        /// becomes %20; a character whose bytes are AB and CD gives AB-CD from BitConverter, which
        /// becomes %AB%CD. The output for non-ASCII text depends on the system code page.
        /// </summary>
        public string ToASCIIkey(String key)
        {
            string s = String.Empty;
            char[] c = key.ToCharArray();
            for (int i = 0; i < c.Length; i++)
            {
                if (Change(c[i]))
                {
                    s += "%" + BitConverter.ToString(System.Text.Encoding.Default.GetBytes(c[i].ToString())).Replace('-', '%');
                }
                else
                {
                    s += c[i].ToString();
                }
            }
            return s;
        }
        /// <summary>
        /// Returns false only for A–Z (65–90) and a–z (97–122); digits, punctuation and all other
        /// characters return true and are encoded.
        /// </summary>
        private bool Change(char c)
        {
            int value = Convert.ToInt32(c);
            if ((value >= 65 && value <= 90) || (value <= 122 && value >= 97))
            {
                return false;
            }
            return true;
        }
    }
}
