/*
 * Converts a Word document into two HTML fragments, a two-level navigation menu and a body split
 * into one anchored block per Heading 1 or Heading 2 paragraph. Execute runs the steps in a fixed
 * order: strip page and section breaks so everything sits in one section, let SelectParas (via
 * InsertSectionBreaks) fill mTopics and mHeadParas and start a new section at each heading, render
 * the menu from mTopics, then export each section separately through BuilderDocHtml. GetHtmlBody
 * extracts each exported body and collects linked resources into m_Resources along the way.
 * Progress goes to ProcessPercent handlers, posted through a SynchronizationContext when one was
 * given.
 */
using Aspose.Words;
using Aspose.Words.Saving;
using MicroVideo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Lanvorio.Office
{
    /// <summary>
    /// 文档转换为HTML文档的类，采用的库是aspose.words
    /// </summary>
    public class ConverLearnDocToHtml
    {
        /// <summary>
        /// 任务的取消标记
        /// </summary>
        private CancellationToken cancelToken;
        /// <summary>
        /// 串行的同步操作任务的对象
        /// </summary>
        private SynchronizationContext syncContext;

        /// <summary>
        /// 采用的库是aspose.words
        /// </summary>
        private Document mDoc;
        /// <summary>
        /// 源文件信息
        /// </summary>
        private FileInfo mSrcFileInfo;

        /// <summary>
        /// 目录主题列表
        /// </summary>
        private List<Topic> mTopics;
        /// <summary>
        /// 一级、二级标题段落，序号 i 的标题即目录链接 para_i 所指的节
        /// </summary>
        private List<Paragraph> mHeadParas;
        /// <summary>
        /// 主题Html字符串表示
        /// </summary>
        private string mTopicsHtml;
        /// <summary>
        /// 文档的Html形式
        /// </summary>
        private string mDocHtml;
        /// <summary>
        /// 文档中链接的资源列表
        /// </summary>
        private List<LearnResource> m_Resources;

        /// <summary>
        /// 功能监测的代理和事件；
        /// </summary>
        /// <param name="sender">
        /// A <see cref="System.Object"/>
        /// </param>
        /// <param name="e">
        /// A <see cref="PercentArg"/>
        /// </param>
        public delegate void ProcessPercentHandler(object sender, PercentArg e);
        /// <summary>
        /// 功能监测的代理和事件
        /// </summary>
        public event ProcessPercentHandler ProcessPercent;
        /// <summary>
        /// 建立事件处理程序的机制
        /// </summary>
        /// <param name="e">
        /// A <see cref="PercentArg"/>
        /// </param>
        protected virtual void OnProcessPercent(PercentArg e)
        {
            // Without subscribers the event field is null, so invoking it unchecked would throw.
            if (ProcessPercent != null)
                ProcessPercent(this, e);
        }
        /// <summary>
        /// 主题Html字符串
        /// </summary>
        public string TopicsHtml
        {
            // Empty string when the document has no Heading 1 paragraph, because only Heading 1
            // topics are added to mTopics.
            get
            {
                return mTopicsHtml;
            }
        }
        /// <summary>
        /// 文档Html字符串
        /// </summary>
        public string DocHtml
        {
            // Concatenation of the per-section fragments; after cancellation it holds only the
            // sections finished before the break.
            get
            {
                return mDocHtml;
            }
        }
        /// <summary>
        /// 资源
        /// </summary>
        public List<LearnResource> Resources
        {
            // Replaced by a new list on each Execute; one resource linked several times appears
            // once per link.
            get{ return m_Resources;  }
        }
        /// <summary>
        /// 页面内链接名称的前缀
        /// </summary>
        private string mHyperBaseName = "para";

        /// <summary>
        /// 转换为HTML文档的初始化说明:采用的库是aspose.words，
        /// 这里new 了一个 License（）
        /// </summary>
        public ConverLearnDocToHtml()
        {
            // The license is applied per instance, before Execute loads any document.
            License lic =new License();
            lic.SetLicense("Aspose.Total.lic");
        }

        /// <summary>
        /// 文档转换为HTML文档，进度通过同步上下文报告
        /// </summary>
        /// <param name="syncContext">
        /// 同步函数参数：A <see cref="SynchronizationContext"/>
        /// </param>
        public ConverLearnDocToHtml(SynchronizationContext syncContext)
        {
            License lic=new License();
            lic.SetLicense("Aspose.Total.lic");
            // When set, each progress report is posted to this context, so handlers run there
            // asynchronously and may run after Execute has returned; with the parameterless
            // constructor they run on the converting thread.
            this.syncContext = syncContext;
        }

        /// <summary>
        ///转换为HTML文档的异步任务关键实现是：Task对象的启动执行；
        /// </summary>
        /// <param name="srcFileName">
        /// A <see cref="String"/>
        ///源文件路径
        /// </param>
        /// <param name="cancelToken">
        /// A <see cref="CancellationToken"/>
        ///取消任务的标记
        /// </param>
        /// <returns>
        /// A <see cref="Task"/>
        /// </returns>
        public Task ExecuteAsync(string srcFileName, CancellationToken cancelToken)
        {
            // The token lets the task be cancelled before it starts running; once running,
            // cancellation is only observed by the per-section check in BuilderDocHtml.
            Task task = new Task(() =>
            {
                try
                {
                    // Stored in a field because BuilderDocHtml reads it rather than taking a
                    // parameter.
                    this.cancelToken = cancelToken;
                    Execute(srcFileName);
                }
                catch(Exception ex)
                {
                    // The task faults with a plain Exception that carries only the original
                    // message, not its type or stack.
                    throw new Exception(ex.Message);
                }
            }, cancelToken);
            // Started here, so callers get a queued or running task and must not call Start
            // themselves.
            task.Start();

            return task;
        }

        /// <summary>
        ///转换为HTML文档的异步任务（不可取消）；
        /// </summary>
        /// <param name="srcFileName">
        /// A <see cref="String"/>
        ///源文件路径
        /// </param>
        /// <returns>
        /// A <see cref="Task"/>
        /// </returns>
        public Task ExecuteAsync(string srcFileName)
        {
            Task task = new Task(() => {
                try
                {
                    // No token: a token left by an earlier cancelled call must not stop this one.
                    this.cancelToken = CancellationToken.None;
                    Execute(srcFileName);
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
        /// 转换为HTML文档的同步执行实现
        /// 实现文档文件的内容转为HTML的转换处理
        /// </summary>
        /// <param name="srcFileName">
        /// A <see cref="System.String"/>
        /// </param>
        /// <returns>
        /// A <see cref="System.Int32"/>
        /// </returns>
        public Int32 Execute(string srcFileName)
        {
            try
            {
                // Only its Name is used later, to build the temporary file names.
                mSrcFileInfo = new FileInfo(srcFileName);
                // FileShare.ReadWrite lets the source be read while another process still has it
                // open for writing.
                using (FileStream fs = new FileStream(srcFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    mDoc = new Document(fs);
                    // Both lists are rebuilt on every call, so results from an earlier conversion
                    // are dropped.
                    mTopics = new List<Topic>();
                    m_Resources = new List<LearnResource>();

                    mDoc.RemoveMacros();
                    mDoc.RemoveUnusedResources();

                    // Order matters: existing page breaks and sections are removed first, so the
                    // only section boundaries left are the ones inserted before headings, and
                    // BuilderDocHtml gets exactly one section per heading plus one for any leading
                    // text.
                    RemovePageBreaks(mDoc);//删除分页符
                    RemoveSectionBreaks(mDoc);//合并所有节
                    InsertSectionBreaks();//在标题处插入分节符

                    // 10 after restructuring, 20 after the menu; BuilderDocHtml then reports the
                    // remaining 20 to 100.
                    if (syncContext != null) syncContext.Post(param => OnProcessPercent(new PercentArg { Percent = (Int32)param }), 10);
                    else OnProcessPercent(new PercentArg { Percent = 10 });
                    // Must follow InsertSectionBreaks, which fills mTopics through SelectParas.
                    mTopicsHtml = BuilderTopicsHtml();

                    if (syncContext != null) syncContext.Post(param => OnProcessPercent(new PercentArg { Percent = (Int32)param }), 20);
                    else OnProcessPercent(new PercentArg { Percent = 20 });
                    mDocHtml = BuilderDocHtml();
                    fs.Close();
                }

                // Always 1 on success; every failure surfaces as an exception instead.
                return 1;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Copies each section into a standalone document, exports it as HTML through a temporary
        /// file, extracts its body and appends it wrapped in an anchor div. Progress rises from 20
        /// to 100 in proportion to the sections done, e.g. with 4 sections, finishing index 1
        /// reports 20 + 2 * 80 / 4 = 60. A cancel request stops the loop and the fragments built so
        /// far are returned.
        /// </summary>
        private string BuilderDocHtml()
        {
            String body = "";
            try
            {
                var saveOptions = new Aspose.Words.Saving.HtmlSaveOptions();
                // Headers and footers are left out, and images are embedded as base64, so each
                // fragment needs no side files.
                saveOptions.ExportHeadersFootersMode = ExportHeadersFootersMode.None;
                saveOptions.UseAntiAliasing = true;
                saveOptions.CssStyleSheetType = CssStyleSheetType.Inline;
                saveOptions.ExportImagesAsBase64 = true;
                // One pass per section created by InsertSectionBreaks. Each section is exported
                // through its own temporary HTML file, named for this run.
                var sectionCount = mDoc.Sections.Count;
                var runId = Guid.NewGuid().ToString("N");
                for (var index = 0; index < sectionCount; ++index)
                {
                    if (cancelToken.IsCancellationRequested) break;
                    var section = mDoc.Sections[index];
                    // After InsertSectionBreaks a section starts either with a heading or with the
                    // text that precedes the first heading.
                    var headPara = section.Body.FirstParagraph;
                    var styleIdentifier = headPara.ParagraphFormat.StyleIdentifier;
                    var title = MakeTopicTitle(headPara.GetText());

                    //创建子文档
                    var subdoc = new Document();
                    // A new Document holds one empty section; clearing it leaves the imported
                    // section as the only one.
                    subdoc.RemoveAllChildren();
                    // KeepSourceFormatting brings the styles of mDoc along, so the fragment
                    // renders as in the source.
                    subdoc.AppendChild(subdoc.ImportNode(section, true, ImportFormatMode.KeepSourceFormatting));

                    // A shared "Doc" folder under the system temp path, created on first use.
                    var tempPath = Path.Combine(Path.GetTempPath(), "Doc");
                    if (!Directory.Exists(tempPath)) Directory.CreateDirectory(tempPath);
                    // The name combines the source file name, the run and the section index, e.g.
                    // "a.docx_<run>_3.html", so sections and conversions running at the same time
                    // do not collide.
                    var tempFile = Path.Combine(tempPath, string.Format("{0}_{1}_{2}.html", mSrcFileInfo.Name, runId, index));
                    // Written with the inline-CSS, base64-image options set above.
                    subdoc.Save(tempFile, saveOptions);

                    // The heading that opens the section gives its menu index; -1 for the text
                    // before the first heading.
                    var topicIdx = mHeadParas.IndexOf(headPara);
                    if (topicIdx < 0)
                    {
                        // The text before the first heading is written without a wrapping anchor div.
                        body += GetHtmlBody(tempFile);
                    }
                    else if (index == 0 || sectionCount > 1)
                    {
                        //增加页面内链接
                        // A section gets the id its heading's menu link (SelectParas) targets,
                        // para_0 for the first heading, also when that heading opens the document.
                        body += String.Format("<div id=\"{0}_{1}\" class=\"toc_content\">{2}</div>", mHyperBaseName, topicIdx, GetHtmlBody(tempFile));
                    }
                    else
                    {
                        body += String.Format("{0}{1}", String.Format("<h2>{0}</h2>", WebUtility.HtmlEncode(title)), GetHtmlBody(tempFile));
                    }
                    // Reached only after the body has been read, so each temporary file lives just
                    // for one section.
                    File.Delete(tempFile);


                    // Integer arithmetic; the last section always gives 20 + 80 = 100.
                    if (syncContext != null) syncContext.Post(param => OnProcessPercent(new PercentArg { Percent = (Int32)param }), 20 + (index + 1) * 80 / sectionCount);
                    else OnProcessPercent(new PercentArg { Percent = 20 + (index + 1) * 80 / sectionCount });
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return body;
        }
    
/// <summary>
/// 将整个文档保存为HTML文件
/// </summary>
/// <param name="srcFileName"></param>
/// <param name="dstName"></param>
/// <param name="dstDir"></param>
        private void DocToHtml(string srcFileName,string dstName, string dstDir)
        {
            // Saves the whole mDoc as one HTML file at dstDir/dstName with the same inline-CSS,
            // base64-image options used per section.
            try
            {
                var saveOptions = new Aspose.Words.Saving.HtmlSaveOptions();
                saveOptions.ExportHeadersFootersMode = ExportHeadersFootersMode.None;
                saveOptions.CssStyleSheetType = CssStyleSheetType.Inline;
                saveOptions.ExportImagesAsBase64 = true;

                //文档转HTML
                string htmlFile = Path.Combine(dstDir, dstName);
                mDoc.Save(htmlFile, saveOptions);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// 从Html文件得到主体部分
        /// </summary>
        /// <param name="srcFileName">
        /// A <see cref="System.String"/>
        /// </param>
        /// <returns>
        /// A <see cref="System.String"/>
        /// </returns>
        private String GetHtmlBody(string srcFileName)
        {
            // Reads an exported HTML file and keeps only the inner content of its body element;
            // without a match the whole file text is kept. The result then goes through the two
            // Utility passes, and its links are scanned into m_Resources before it is returned.
            string body = null;
            try
            {
                // 取得body部分
                string _body_pattern = @"(?is)<body[^>]*>(?<text>(?:(?!</?body\b).)*)</body>";//body说明
                

                using (FileStream fs = new FileStream(srcFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var sr = new StreamReader(fs);
                    body = sr.ReadToEnd();

                    Regex reg = new Regex(_body_pattern);
                    Match match = reg.Match(body);
                    if (match.Success)
                    {
                        if (match.Groups["text"] != null)
                        {
                            body = match.Groups["text"].Value;
                        }
                    }

                    sr.Close();
                    fs.Close();
                }

            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            // The two passes run in this order on the extracted body, and GetResources sees their
            // output, so any links they produce are counted too.
            body = Utility.RemoveLinkFromQR(body);

            body = Utility.ReadQRandAddLink(body);

            //生成相关资源对象
            GetResources(body);

            return body;
        }

        /// <summary>
        /// 资源显示处理
        /// </summary>
        /// <param name="source"></param>
        private void GetResources(string source)
        {
            // Scans every anchor in the fragment and records a LearnResource for each href whose
            // last path segment is a positive number. Example: "/Home/Twk_AddIn_Play/123" has a
            // slash after position 0 and the marker at index 6, so "123" parses to Id 123 with Lb
            // 0; a ShowOther link gives Lb 1. A non-numeric tail leaves rid at 0 and the link is
            // skipped.
            try
            {
                // The optional quote is captured and must repeat after the url; the url itself
                // stops at a double quote, whitespace or '>'.
                string pattern = "(?is)<a(?:(?!href=).)*href=(['\"]?)(?<url>[^\"\\s>]*)\\1[^>]*>(?<text>(?:(?!</?a\\b).)*)</a>";

                foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(source,pattern))
                {
                    var url = m.Groups["url"].Value;
                    long rid = 0;
                    // Both the slash and the marker tests need position greater than 0, so a url
                    // beginning with either does not qualify.
                    if (url.LastIndexOf('/')>0)
                    {
                        if (url.IndexOf("Twk_AddIn_Play") > 0)
                        {
                            long.TryParse(url.Substring(url.LastIndexOf('/') + 1), out rid);
                            if(rid>0)
                            {
                                m_Resources.Add(new LearnResource { Lb = 0, Id = rid });
                            }
                        }
                        else if (url.IndexOf("Twk_AddIn_ShowOther") > 0)
                        {
                            long.TryParse(url.Substring(url.LastIndexOf('/') + 1), out rid);
                            if (rid > 0)
                            {
                                m_Resources.Add(new LearnResource { Lb = 1, Id = rid });
                            }
                        }
                    }
                } 
            }
            catch (ArgumentException ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Reads an HTML file's body the same way GetHtmlBody does, then rewrites each anchor whose
        /// href contains Twk_AddIn_Play into two anchors; all other anchors are returned unchanged.
        /// </summary>
        private string ReplaceQRtoImage(string srcFileName, string imgsrc)
        {
            string body = null;
            try
            {
                // 取得body部分
                string _body_pattern = @"(?is)<body[^>]*>(?<text>(?:(?!</?body\b).)*)</body>";//body说明
                string _a_pattern = @"(?is)<a(?:(?!href=).)*href=(['\""]?)(?<url>[^'\""\s>]*)\1[^>]*>(?<text>(?:(?!</?a\b).)*)</a>";
                string _img_pattern = "(?is)<img(?:(?!src=).)*src=(['\"]?)(?<src>[^'\"\\s>]*)\\1[^>]*>";
                using (FileStream fs = new FileStream(srcFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var sr = new StreamReader(fs);
                    body = sr.ReadToEnd();

                    Regex reg = new Regex(_body_pattern);
                    Match match = reg.Match(body);
                    if (match.Success)
                    {
                        if (match.Groups["text"] != null)
                        {
                            body = match.Groups["text"].Value;
                        }
                    }
                    sr.Close();
                    fs.Close();
                }

                // The evaluator handles one anchor match at a time; IgnoreCase and Multiline are
                // added on top of the inline (?is) flags.
                return Regex.Replace(body, _a_pattern,match=> {

                    String oldLink=match.ToString();
                    var url = match.Groups["url"].Value;
                    //播放资源
                    if (url.IndexOf("Twk_AddIn_Play")>0)
                    {
                        Regex reg_img = new Regex(_img_pattern);
                        var src = reg_img.Match(oldLink).Groups["src"].Value;
                        long id = 0;

                        string newLink = oldLink;
                        // A media_play anchor carrying data-id and the given image, then a
                        // media_learnopen anchor that opens the original url in a new window.
                        string alink = string.Format("<a href=\"#\" data-id=\"{0}\" class=\"media_play\"><img src=\"{1}\" /></a><a href=\"{2}\" class=\"media_learnopen\" target=\"_blank\"><img src=\"{3}\" /></a>", id, imgsrc, url, "/Images/twk.jpg");
                     
                        if (newLink != null)
                        {
                            newLink = newLink.Replace(oldLink, alink);
                        }
                        return newLink;
                    }

                        return oldLink;

                }, RegexOptions.IgnoreCase | RegexOptions.Multiline);


            }
            catch (ArgumentException ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// One menu entry: the heading text and the anchor id ("para_N") its link targets. Only
        /// Heading 1 entries get Children, and that list stays null until the first Heading 2 below
        /// them is added.
        /// </summary>
        internal class Topic
        {
            private readonly string mTitle;
            private readonly string mHyperName;

            internal Topic(string title, string hyperName)
            {
                mTitle = title;
                mHyperName = hyperName;
            }

            internal List<Topic> Children { get; set; }

            /// <summary>
            /// 标题
            /// </summary>
            internal string Title
            {
                get { return mTitle; }
            }

            internal string HyperName
            {
                get { return mHyperName; }
            }
        }
        /// <summary>
        /// Wraps the rendered entries in a nav and ul; with no Heading 1 topic no nav is emitted at
        /// all.
        /// </summary>
        private string BuilderTopicsHtml()
        {
            if (mTopics.Count > 0)
            {
                return String.Format(@"
<nav class=""bs-docs-sidebar hidden-print"">
    <ul class=""nav nav-stacked bs-docs-sidenav fixed"">
        {0}
    </ul>
</nav>
",BuilderTopicsChildrenHtml(mTopics));
            }
            return "";
        }

        /// <summary>
        /// Recursion is at most two levels deep, since only Heading 1 topics have children. Titles
        /// are HTML-encoded; HyperName is built only from the fixed prefix and an index.
        /// </summary>
        private string BuilderTopicsChildrenHtml(List<Topic> children)
        {
            string sTopics = "";

            foreach (var t in children)
            {
                if (t.Children == null || t.Children.Count == 0)
                {
                    sTopics = sTopics + String.Format(@"
<li><a href=""#{0}"">{1}</a></li>", t.HyperName, WebUtility.HtmlEncode(t.Title));
                }
                else
                {
                    sTopics = sTopics + String.Format(
                        @"
<li><a href=""#{0}"">{1}</a><ul class=""nav nav-stacked"">{2}</ul>", 
                        t.HyperName, WebUtility.HtmlEncode(t.Title),
                        BuilderTopicsChildrenHtml(t.Children));
                }
            }
            return sTopics;
        }


        /// <summary>
        /// 选择一级、二级标题段落，并生成目录主题
        /// </summary>
        /// <returns>
        /// A <see cref="List{Paragraph}"/>
        /// </returns>
        private List<Paragraph> SelectParas()
        {
            // Walks every paragraph in document order, including nested ones. One counter numbers
            // Heading 1 and Heading 2 alike, so H1, H2, H2, H1 get para_0, para_1, para_2, para_3.
            // A Heading 2 before any Heading 1 is still selected and numbered but gets no menu
            // entry. Element i of the result is the heading behind para_i, which BuilderDocHtml
            // relies on through IndexOf.
            List<Paragraph> paraSelected = new List<Paragraph>();
            NodeCollection nodePara = mDoc.GetChildNodes(NodeType.Paragraph, true);
            var topicIdx = 0;

            var curTopic = (Topic)null;

            foreach (Paragraph para in nodePara)
            {
                StyleIdentifier styleIdentifier = para.ParagraphFormat.StyleIdentifier;

                // Headings are recognised only by the built-in style identifier, so custom heading
                // styles are not selected.
                if (styleIdentifier == StyleIdentifier.Heading1)
                {
                    curTopic = new Topic(MakeTopicTitle(para.GetText()), string.Format("{0}_{1}", mHyperBaseName, topicIdx));
                    mTopics.Add(curTopic);
                    paraSelected.Add(para);
                    topicIdx++;
                }
                else if (styleIdentifier == StyleIdentifier.Heading2)
                {
                    if (curTopic != null)
                    {
                        if (curTopic.Children == null)
                            curTopic.Children = new List<Topic>();

                        curTopic.Children.Add(new Topic(MakeTopicTitle(para.GetText()), string.Format("{0}_{1}", mHyperBaseName, topicIdx)));
                    }
                    paraSelected.Add(para);
                    topicIdx++;
                }
            }

            return paraSelected;
        }

        /// <summary>
        /// 在每个标题段落前插入分节符
        /// </summary>
        private void InsertSectionBreaks()
        {
            // Starts a new section at each selected heading by inserting a section break before
            // its first child. A heading that already opens its section needs no break. An empty
            // heading paragraph gets none, so it stays inside the previous section and no div
            // carries its id.
            var builder = new DocumentBuilder(mDoc);

            //插入章节标记
            var paraSelected = mHeadParas = SelectParas();
            foreach (Paragraph para in paraSelected)
            {
                var paraSection = para.ParentSection;
                if (para != paraSection.Body.FirstParagraph && para.FirstChild != null)
                {
                    //为每一章节开始处插入标记
                    builder.MoveTo(para.FirstChild);
                    builder.InsertBreak(BreakType.SectionBreakNewPage);
                }
            }
        }

        /// <summary>
        /// 在一级标题前插入锚点
        /// </summary>
        private void InsertHeadingHyperName()
        {
            // Inserts an empty named anchor "para1_i" before each Heading 1, numbering Heading 1
            // paragraphs only, from 0.
            var builder = new DocumentBuilder(mDoc);

            NodeCollection nodePara = mDoc.GetChildNodes(NodeType.Paragraph, true);
            int i = 0;
            foreach (Paragraph para in nodePara)
            {
                if (para.ParagraphFormat.StyleIdentifier == StyleIdentifier.Heading1)
                {
                    builder.MoveTo(para.FirstChild);
                    builder.InsertHtml(String.Format("<a name=\"para1_{0}\"></a>",i));
                    i++;
                }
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
            // Clears PageBreakBefore on every paragraph and strips page-break characters, but only
            // from text in each paragraph's own runs.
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
            // Works backwards from the second-to-last section so that order is kept: with S0 S1
            // S2, prepending S1 gives S1 S2, then S0 gives S0 S1 S2. The last section's page setup
            // is the one kept; a one-section document is left as it is.
            for (var i = doc.Sections.Count - 2; i >= 0; i--)
            {
                doc.LastSection.PrependContent(doc.Sections[i]);
                doc.Sections[i].Remove();
            }
        }

        /// <summary>
        /// 由段落文本生成标题
        /// </summary>
        /// <param name="paraText">段落文本</param>
        /// <returns>
        /// A <see cref="String"/>
        /// </returns>
        private static string MakeTopicTitle(string paraText)
        {
            // GetText keeps the paragraph mark and any section-break character, e.g. "Intro\r"
            // becomes "Intro".
            return paraText.Replace("\r", "").Replace("\x000C", "");
        }
    }

}
