using System.Collections.ObjectModel;

namespace MicroVideo.Office
{
    /// <summary>
    /// 一道题目：拆分后的题文、解析文档及其网页，或服务器上已有的题目（QuestionID &gt; 0）
    /// </summary>
    public class QuestionFile
    {
        public string Title { get; set; }
        public string DocFile { get; set; }
        public string HtmlFile { get; set; }
        public string AnsDocFile { get; set; }
        public string AnsHtmlFile { get; set; }
        /// <summary>
        /// 题目文件夹的编号
        /// </summary>
        public long QuestionFileId { get; set; }
        /// <summary>
        /// 服务器上的题目编号，未上传时为 0
        /// </summary>
        public long QuestionID { get; set; }
        /// <summary>
        /// 答案：A=1 B=2 C=4 D=8 的组合，解答题为 -1
        /// </summary>
        public int Answer { get; set; }
        /// <summary>
        /// 0：基础资源的题目，1：同步学案的题目
        /// </summary>
        public int Lb { get; set; }
    }

    /// <summary>
    /// 题目列表
    /// </summary>
    public class QuestionCollection : ObservableCollection<QuestionFile>
    {
    }
}
