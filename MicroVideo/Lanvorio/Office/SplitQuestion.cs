using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Aspose.Words;
using Aspose.Words.Saving;
using MicroVideo;

namespace Lanvorio.Office
{
    public class SplitQuestion
    {
        	/// <summary>
        	/// 任务的取消标记
        	/// </summary>
       	private CancellationToken cancelToken;
       
       	/// <summary>
       	///  报告进度所用的同步上下文
       	/// </summary>
       	private SynchronizationContext syncContext;
       
       	/// <summary>
       	/// 处理的文档
       	/// </summary>
       	private Document mDoc;
       	
       	/// <summary>
       	/// 进度报告的代理
       	/// </summary>
       	/// <param name="sender">
       	/// A <see cref="System.Object"/>
       	/// </param>
       	/// <param name="e">
       	/// A <see cref="PercentArg"/>
       	/// </param>
        public delegate void ProcessPercentHandler(object sender, PercentArg e);
        
        /// <summary>
        /// 进度报告的事件
        /// </summary>
        public event ProcessPercentHandler ProcessPercent;
        protected virtual void OnProcessPercent(PercentArg e)
        {
            if (ProcessPercent != null)
                ProcessPercent(this, e);
        }

        /// <summary>
        /// 题文标记
        /// </summary>
        private string q_tag = "题文";
        /// <summary>
        /// 解析
        /// </summary>
        private string a_tag = "解析";


        /// <summary>
        /// 试题试卷库文件操作类
        /// </summary>
        public SplitQuestion()
        {
            License lic = new License();
            lic.SetLicense("Aspose.Total.lic");

            // Non-empty Q_TAG and A_TAG app settings replace the default tags; an empty or missing
            // setting keeps the default.
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["Q_TAG"]))
            {
                q_tag = ConfigurationManager.AppSettings["Q_TAG"];
            }
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["A_TAG"]))
            {
                a_tag = ConfigurationManager.AppSettings["A_TAG"];
            }
        }

        /// <summary>
        /// 同步操作执行线程的文件操作类
        /// </summary>
        /// <param name="syncContext">
        /// A <see cref="SynchronizationContext"/>
        /// </param>
        public SplitQuestion(SynchronizationContext syncContext)
        {
            License lic=new License();
            lic.SetLicense("Aspose.Total.lic");
            this.syncContext = syncContext;

            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["Q_TAG"]))
            {
                q_tag = ConfigurationManager.AppSettings["Q_TAG"];
            }
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["A_TAG"]))
            {
                a_tag = ConfigurationManager.AppSettings["A_TAG"];
            }
        }
        
    /// <summary>
    /// 异步拆分试题，可取消，返回试题数量
    /// </summary>
    /// <param name="srcFileName">
    /// A <see cref="System.String"/>
    /// </param>
    /// <param name="baseName">
    /// A <see cref="System.String"/>
    /// </param>
    /// <param name="dstDir">
    /// A <see cref="System.String"/>
    /// </param>
    /// <param name="cancelToken">
    /// A <see cref="CancellationToken"/>
    /// </param>
    /// <returns>
    /// A <see cref="Task"/>
    /// </returns>
       public Task<int> ExecuteAsync(string srcFileName, string baseName, string dstDir, CancellationToken cancelToken)
        {
            Task<int> task = new Task<int>(() =>
            {
                try
                {
                    this.cancelToken = cancelToken;
                    return Execute(srcFileName, baseName, dstDir);
                }
                catch(Exception ex)
                {
                    throw new Exception(ex.Message);
                }
            }, cancelToken);
            task.Start();
            
            return task;
        }

        /// <summary>
        /// 异步拆分试题，返回试题数量
        /// </summary>
        /// <param name="srcFileName">
        /// A <see cref="System.String"/>
        /// </param>
        /// <param name="baseName">
        /// A <see cref="System.String"/>
        /// </param>
        /// <param name="dstDir">
        /// A <see cref="System.String"/>
        /// </param>
        /// <returns>
        /// A <see cref="Task"/>
        /// </returns>
        public Task<int> ExecuteAsync(string srcFileName, string baseName, string dstDir)
        {
            Task<int> task = new Task<int>(() => {
                try
                {
                    // No token: a token left by an earlier cancelled call must not stop this one.
                    this.cancelToken = CancellationToken.None;
                    return Execute(srcFileName, baseName, dstDir);
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
            });
            task.Start();

            return task;
        }

        /// <summary>
        /// 将试题文档分解为每道题的题文和解析文档
        /// </summary>
        /// <param name="srcFileName">
        /// A <see cref="System.String"/>
        /// </param>
        /// <param name="baseName">
        /// A <see cref="System.String"/>
        /// </param>
        /// <param name="dstDir">
        /// A <see cref="System.String"/>
        /// </param>
        /// <returns>
        /// A <see cref="System.Int32"/>
        /// </returns>
        
        
        public int Execute(string srcFileName, string baseName, string dstDir)
        {
            try
            {
                using (FileStream fs = new FileStream(srcFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    mDoc = new Document(fs);

                    mDoc.RemoveMacros();
                    mDoc.RemoveUnusedResources();

                    RemovePageBreaks(mDoc);
                    RemoveSectionBreaks(mDoc);
                    if (syncContext != null) syncContext.Post(param => OnProcessPercent(new PercentArg { Percent = (Int32)param }), 10);
                    else OnProcessPercent(new PercentArg { Percent = 10 });
                    ArrayList qaStarts = SelectQAStarts();
                    // A trailing question with no answer leaves an odd count and is rejected here.
                    // So is a document with no tags.
                    if (qaStarts.Count == 0 || qaStarts.Count % 2 != 0)
                        throw new Exception("习题文档格式不正确！");

                    InsertSectionBreaks(qaStarts);

                    if (syncContext != null) syncContext.Post(param => OnProcessPercent(new PercentArg { Percent = (Int32)param }), 20);
                    else OnProcessPercent(new PercentArg { Percent = 20 });
                    SaveQuestions(baseName, dstDir);
                    fs.Close();
                    // Pairs of starts, e.g. 6 starts give 3 questions. The count is returned even
                    // if saving stopped early through cancellation.
                    return qaStarts.Count / 2;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

   /// <summary>
   /// 保存每道题的题文和解析
   /// </summary>
   /// <param name="baseName">
   /// A <see cref="System.String"/>
   /// </param>
   /// <param name="dstDir">
   /// A <see cref="System.String"/>
   /// </param>
        private void SaveQuestions(string baseName, string dstDir)
        {
            try
            {
                if (!Directory.Exists(dstDir))
                    Directory.CreateDirectory(dstDir);

                var no = 0;
                var saveOptions = new Aspose.Words.Saving.HtmlSaveOptions();
                saveOptions.ExportHeadersFootersMode = ExportHeadersFootersMode.None;
                saveOptions.CssStyleSheetType = CssStyleSheetType.Inline;
                saveOptions.ExportImagesAsBase64 = true;

                var sectionCount = mDoc.Sections.Count;
                // The tags come in pairs, so an odd count means text (a title or introduction)
                // stands before the first question tag in a section of its own; it is not saved.
                var first = sectionCount % 2;
                for (var index = first; index < sectionCount; ++index)
                {
                    // Cancelling stops the loop and leaves the files already written in dstDir.
                    if (cancelToken.IsCancellationRequested) break;
                    // Sections alternate question, answer from the first question tag. Example:
                    // the fourth section after it gives "base002_A".
                    no = (index - first) / 2 + 1;
                    var section = mDoc.Sections[index];
                    //去掉第一段落（题文或者简介）
                    section.Body.FirstParagraph.Remove();

                    var subdoc = new Document();
                    subdoc.RemoveAllChildren();
                    subdoc.AppendChild(subdoc.ImportNode(section, true, ImportFormatMode.KeepSourceFormatting));

                    var fileNameWithoutExt = Path.Combine(dstDir, string.Format("{0}{1}_{2}", baseName, no.ToString("000"), ((index - first) % 2 == 0 ? "Q" : "A")));
                    //保存成docx文档和HTML文档
                    subdoc.Save(fileNameWithoutExt + ".docx", SaveFormat.Docx);
                    subdoc.Save(fileNameWithoutExt + ".html", saveOptions);

                    //进行二维码替换，生成网页的主题部分
                    String s = "";
                    // The exported HTML is read in full first, then written anew after both Utility
                    // passes.
                    using (FileStream fs = new FileStream(fileNameWithoutExt + ".html", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
                    {
                        StreamReader sr = new StreamReader(fs);
                        s = sr.ReadToEnd();
                        sr.Close();
                        fs.Close();
                    }
                    // Create truncates, so a shorter page leaves none of the old bytes behind.
                    using (FileStream fs = new FileStream(fileNameWithoutExt + ".html", FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
                    {
                        s = Utility.RemoveLinkFromQR(s);
                        
                        s = Utility.ReadQRandAddLink(s);

                        StreamWriter sw = new StreamWriter(fs);
                        sw.Write(s);
                        sw.Close();
                        fs.Close();
                    }
                    // Same scale as the converter: 20 plus an equal share of 80 per section,
                    // reaching 100 on the last one.
                    if (syncContext != null) syncContext.Post(param => OnProcessPercent(new PercentArg { Percent = (Int32)param }), 20 + (index + 1) * 80 / sectionCount);
                    else OnProcessPercent(new PercentArg { Percent = 20 + (index + 1) * 80 / sectionCount });


                }

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }

        /// <summary>
        /// 删除分页符
        /// </summary>
        /// <param name="doc">
        /// A <see cref="Document"/>
        /// </param>
        private static void RemovePageBreaks(Document doc)
        {
            NodeCollection nodePara = doc.GetChildNodes(NodeType.Paragraph, true);
            foreach (Paragraph para in nodePara)
            {
                if (para.ParagraphFormat.PageBreakBefore)
                    para.ParagraphFormat.PageBreakBefore = false;

                foreach (Run run in para.Runs)
                {
                    if (run.Text.Contains(ControlChar.PageBreak))
                    {
                        run.Text = run.Text.Replace(ControlChar.PageBreak, string.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// 将所有节合并到最后一节
        /// </summary>
        /// <param name="doc">
        /// A <see cref="Document"/>
        /// </param>
        private static void RemoveSectionBreaks(Document doc)
        {
            // Merges every section into the last one, keeping document order; SelectQAStarts then
            // sees one continuous body.
            for (var i = doc.Sections.Count - 2; i >= 0; i--)
            {
                doc.LastSection.PrependContent(doc.Sections[i]);
                doc.Sections[i].Remove();
            }
        }

        /// <summary>
        /// 选择题文和解析开始的段落
        /// </summary>
        /// <returns>
        /// A <see cref="ArrayList"/>
        /// </returns>
        private ArrayList SelectQAStarts()
        {
            NodeCollection nodePara = mDoc.GetChildNodes(NodeType.Paragraph, true);
            ArrayList paraSelected = new ArrayList();
            bool inQ = false;

            foreach (Paragraph para in nodePara)
            {
                string paraText = para.GetText().Replace(" ", "").Replace("　", "");
                // Tags must alternate question then answer. A second question tag before an answer
                // tag throws, and so does an answer tag without an open question.
                if (paraText.IndexOf(q_tag) == 0)
                {
                    if (!inQ)
                    {
                        inQ = true;
                        paraSelected.Add(para);
                    }
                    else
                        throw new Exception(String.Format("没有找到相匹配的 {0} !", q_tag, a_tag));
                }
                // Tested on the same paragraph after the question check, not as an else branch.
                if (paraText.IndexOf(a_tag) == 0)
                {
                    if (inQ)
                    {
                        inQ = false;
                        paraSelected.Add(para);
                    }
                    else
                        throw new Exception(String.Format("没有找到与 {0} 相匹配的 {1} !", q_tag, a_tag));
                }
            }

            return paraSelected;
        }
        
        /// <summary>
        /// 在每个题文和解析开始处插入分节符
        /// </summary>
        /// <param name="paraSelected">
        /// A <see cref="ArrayList"/>
        /// </param>
        private void InsertSectionBreaks(ArrayList paraSelected)
        {
            var builder = new DocumentBuilder(mDoc);

            foreach (Paragraph para in paraSelected)
            {
                var paraSection = para.ParentSection;
                // A tag paragraph that already opens its section gets no break.
                if (para != paraSection.Body.FirstParagraph)
                {
                    //为每一章节开始处插入标记
                    builder.MoveTo(para.FirstChild);
                    builder.InsertBreak(BreakType.SectionBreakNewPage);
                    // paraSection is the section that now ends at the new break. Its last
                    // paragraph, left behind by the break, is removed.
                    paraSection.Body.LastParagraph.Remove();
                }
            }
        }
    }
}
