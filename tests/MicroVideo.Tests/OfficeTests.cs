/*
 * Tests for the Lanvorio.Office converters: splitting a question document into question/answer
 * files, turning a learning document into a topic menu, HTML and a resource list, and linking QR
 * images in HTML. Each test builds its .docx with the Docx helper in its own folder. It then
 * creates the converter without running its constructor, fills the private fields it needs through
 * reflection, and checks the files or strings produced.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using Lanvorio.Office;
using Xunit;

namespace MicroVideo.Tests
{
    public class OfficeTests
    {
        private const string PlayUrl = "http://learn.example/Home/Twk_AddIn_Play/12";
        /// <summary>
        /// xUnit makes a new instance for each test, so every test writes to a fresh folder.
        /// </summary>
        private readonly string dir = Path.Combine(TestEnvironment.Root, Guid.NewGuid().ToString("N"));

        public OfficeTests()
        {
            TestEnvironment.Init();
            Directory.CreateDirectory(dir);
        }

        /// <summary>
        /// The Aspose licence check refuses (there is no licence file), so the tests begin behind
        /// it: an instance made without its constructor.
        /// </summary>
        private static T BehindLicence<T>()
        {
            // GetUninitializedObject runs no constructor and no field initializer, so every field
            // starts at its default. Any field that Execute reads must be set afterwards.
            return (T)FormatterServices.GetUninitializedObject(typeof(T));
        }

        private static SplitQuestion Splitter()
        {
            SplitQuestion split = BehindLicence<SplitQuestion>();
            // These are the tags Execute looks for. Left unset, they would be null.
            typeof(SplitQuestion).GetField("q_tag", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(split, "题文");
            typeof(SplitQuestion).GetField("a_tag", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(split, "解析");
            return split;
        }

        [Fact]
        public void SplitQuestionWritesEachQuestionAndAnswer()
        {
            string source = Path.Combine(dir, "questions.docx");
            using (Docx docx = new Docx(source))
            {
                // The second question tag has a space in it, yet the count of 2 below shows it is
                // still treated as a tag.
                docx.Paragraph("题文").Paragraph("1 + 1 = ?").Paragraph("解析").Paragraph("等于 2")
                    .Paragraph("题 文").Paragraph("扫码看讲解").QrPicture(PlayUrl).Paragraph("解析").Paragraph("看视频");
            }
            string output = Path.Combine(dir, "out");

            // Execute returns the number of question/answer pairs. It names the files from the
            // prefix, a three-digit index and _Q or _A, and writes each one as both .docx and
            // .html.
            int count = Splitter().Execute(source, "f", output);

            Assert.Equal(2, count);
            foreach (string name in new[] { "f001_Q", "f001_A", "f002_Q", "f002_A" })
            {
                Assert.True(File.Exists(Path.Combine(output, name + ".docx")), name);
                Assert.True(File.Exists(Path.Combine(output, name + ".html")), name);
            }
            string question1 = File.ReadAllText(Path.Combine(output, "f001_Q.html"));
            Assert.Contains("1 + 1 = ?", question1);
            // The tag paragraph itself is left out of the question, and the answer text stays in
            // its own file.
            Assert.DoesNotContain("题文", question1);
            Assert.DoesNotContain("等于 2", question1);
            Assert.Contains("等于 2", File.ReadAllText(Path.Combine(output, "f001_A.html")));
            // The QR code of a resource is turned into a link to it.
            Assert.Contains("<a href=\"" + PlayUrl + "\" data-file=\"\"><img", File.ReadAllText(Path.Combine(output, "f002_Q.html")));
            // The .docx copy is checked through Aspose.Words, to show the text survives there as
            // well as in the HTML.
            Assert.Contains("扫码看讲解", new Aspose.Words.Document(Path.Combine(output, "f002_Q.docx")).Range.Text);

            // A title before the first tag is not saved, and the pairs stay in step.
            string titled = Path.Combine(dir, "titled.docx");
            using (Docx docx = new Docx(titled))
            {
                docx.Paragraph("第一单元练习").Paragraph("题文").Paragraph("1 + 1 = ?").Paragraph("解析").Paragraph("等于 2");
            }
            string titledOutput = Path.Combine(dir, "titled");
            Assert.Equal(1, Splitter().Execute(titled, "t", titledOutput));
            // The sorted listing must match exactly, so the title paragraph produced no file of
            // its own.
            Assert.Equal(new[] { "t001_A.docx", "t001_A.html", "t001_Q.docx", "t001_Q.html" }, Directory.GetFiles(titledOutput).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Contains("1 + 1 = ?", File.ReadAllText(Path.Combine(titledOutput, "t001_Q.html")));
            Assert.Contains("等于 2", File.ReadAllText(Path.Combine(titledOutput, "t001_A.html")));
        }

        [Fact]
        public void SplitQuestionRejectsUnmatchedTags()
        {
            string twoQuestions = Path.Combine(dir, "two.docx");
            using (Docx docx = new Docx(twoQuestions))
            {
                docx.Paragraph("题文").Paragraph("a").Paragraph("题文").Paragraph("b").Paragraph("解析");
            }
            string noAnswer = Path.Combine(dir, "noanswer.docx");
            using (Docx docx = new Docx(noAnswer))
            {
                docx.Paragraph("题文").Paragraph("a");
            }
            string answerFirst = Path.Combine(dir, "answerfirst.docx");
            using (Docx docx = new Docx(answerFirst))
            {
                docx.Paragraph("解析").Paragraph("a");
            }

            // Three layouts are refused, each with a plain Exception: two question tags before one
            // answer, a question with no answer, and an answer with no question before it.
            Assert.Equal("没有找到相匹配的 题文 !", Assert.Throws<Exception>(() => Splitter().Execute(twoQuestions, "f", dir)).Message);
            Assert.Equal("习题文档格式不正确！", Assert.Throws<Exception>(() => Splitter().Execute(noAnswer, "f", dir)).Message);
            Assert.Equal("没有找到与 题文 相匹配的 解析 !", Assert.Throws<Exception>(() => Splitter().Execute(answerFirst, "f", dir)).Message);
        }

        [Fact]
        public void LearningCaseBecomesTopicsHtmlAndResources()
        {
            string source = Path.Combine(dir, "learn.docx");
            using (Docx docx = new Docx(source))
            {
                docx.Paragraph("第一节 集合", "Heading1").Paragraph("集合的概念")
                    .Paragraph("1.1 元素", "Heading2").Paragraph("看视频").QrPicture(PlayUrl)
                    .Paragraph("第二节 运算", "Heading1").Paragraph("交集与并集");
            }
            ConverLearnDocToHtml convert = BehindLicence<ConverLearnDocToHtml>();
            // The anchor base name becomes the prefix of the section ids: para_0, para_1 and so
            // on.
            typeof(ConverLearnDocToHtml).GetField("mHyperBaseName", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(convert, "para");

            Assert.Equal(1, convert.Execute(source));

            // Ids are counted over all headings in document order, whatever their level. The
            // Heading2 under the first Heading1 makes that entry hold a nested list; the last
            // heading has none.
            Assert.Contains("<li><a href=\"#para_0\">" + WebUtility.HtmlEncode("第一节 集合") + "</a><ul class=\"nav nav-stacked\">", convert.TopicsHtml);
            Assert.Contains("<li><a href=\"#para_1\">1.1 " + WebUtility.HtmlEncode("元素") + "</a></li>", convert.TopicsHtml);
            Assert.Contains("<li><a href=\"#para_2\">" + WebUtility.HtmlEncode("第二节 运算") + "</a></li>", convert.TopicsHtml);
            Assert.Contains("集合的概念", convert.DocHtml);
            // Each menu link reaches its own heading's section, the first one included.
            Assert.StartsWith("<div id=\"para_0\" class=\"toc_content\">", convert.DocHtml);
            Assert.Contains("<div id=\"para_1\" class=\"toc_content\">", convert.DocHtml);
            Assert.Matches("(?s)<div id=\"para_2\" class=\"toc_content\">.*交集与并集", convert.DocHtml);
            // The one QR image yields one resource. Id 12 comes from the last segment of the
            // Twk_AddIn_Play URL, which gives Lb 0.
            LearnResource resource = Assert.Single(convert.Resources);
            Assert.Equal(0, resource.Lb);
            Assert.Equal(12, resource.Id);
        }

        [Fact]
        public void QrCodesOfResourcesGetLinks()
        {
            string qr = "<img src=\"data:image/png;base64," + Convert.ToBase64String(Docx.QrPng(PlayUrl)) + "\" />";
            string plain = "<img src=\"data:image/png;base64," + Convert.ToBase64String(Docx.BlankPng()) + "\" />";

            // Only the image whose QR code decodes is wrapped in a link with an empty data-file;
            // the blank image is left as it was.
            string linked = Utility.ReadQRandAddLink("<p>" + qr + plain + "</p>");

            Assert.Equal("<p><a href=\"" + PlayUrl + "\" data-file=\"\">" + qr + "</a>" + plain + "</p>", linked);
            // RemoveLinkFromQR gives back exactly the HTML from before the link was added.
            Assert.Equal("<p>" + qr + plain + "</p>", Utility.RemoveLinkFromQR(linked));

            string html = Path.Combine(dir, "page.html");
            File.WriteAllText(html, "<html><body><a href=\"" + PlayUrl + "\">v</a> <a href=\"http://learn.example/Home/Twk_AddIn_ShowOther/7\">o</a>" +
                " <a href=\"http://learn.example/Home/Other/9\">x</a></body></html>");
            var resources = Utility.GetResources(html);
            // Twk_AddIn_Play links give Lb 0 and Twk_AddIn_ShowOther links give Lb 1, each with
            // its final number as Id. The Home/Other link is ignored, and the results keep page
            // order.
            Assert.Equal(new[] { "0:12", "1:7" }, resources.Select(r => r.Lb + ":" + r.Id));
        }
    }
}
