// Portal stand-in: GetDataSet. The stand-in has no database; it decrypts the statement (DES, as the
// client sends it), recognises the fixed statements of ReportView, UploadsView, AddResourceView,
// AddResourceOtherView and Utility by the tables they name, takes their values from the text and
// answers from the in-memory data. Any other statement is not run.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using LanvorioHelperLibrary;

namespace PortalServer
{
    /// <summary>A row of Report_Data; its PdfFile and HtmlFile are kept by StoreBinaryToDatabase.</summary>
    public class ReportRow
    {
        public string ReportID { get; set; }
        public int UserId { get; set; }
        public DateTime CreateDate { get; set; }
    }

    public partial class PortalService
    {
        private const string QuotedValue = @"N'(?<{0}>(?:[^']|'')*)'";
        private readonly List<ReportRow> reports = new List<ReportRow>();
        private int lastReportNo;

        public DataSet GetDataSet(out string message, string sql)
        {
            CheckHeaders();
            string s = new DESEncrypt().DecryptString(sql);
            DataSet ds = new DataSet();
            message = "";
            Match m;
            if ((m = Find(s, @"Report_UserLimitCount WHERE UserId = (?<user>\d+)[\s\S]*SET @LimitCount = (?<limit>-?\d+)")).Success)
            {
                int userId = int.Parse(m.Groups["user"].Value);
                ReportLimit own = data.ReportLimits.FirstOrDefault(l => l.UserId == userId);
                int year = DateTime.Now.Year;
                ds.Tables.Add(Table(new[] { new object[] { own != null ? own.LimitCount : int.Parse(m.Groups["limit"].Value),
                    reports.Count(r => r.UserId == userId && r.CreateDate.Year == year), year } },
                    "LimiCount", typeof(int), "Gs", typeof(int), "Year", typeof(int)));
            }
            else if (Find(s, @"^\s*exec my_GetReport_No\s*$").Success)
            {
                ds.Tables.Add(Table(new[] { new object[] { (++lastReportNo).ToString("D6") } }, "ReportNo", typeof(string)));
            }
            else if ((m = Find(s, @"INSERT INTO Report_Data\s+\(ReportID, UserId\)\s+VALUES \(" + string.Format(QuotedValue, "id") + @", (?<user>\d+)\)")).Success)
            {
                reports.Add(new ReportRow() { ReportID = Value(m, "id"), UserId = int.Parse(m.Groups["user"].Value), CreateDate = DateTime.Now });
            }
            else if ((m = Find(s, @"FROM view_Course_Resource\s+WHERE \(UserId = (?<user>\d+)\) and \(AudiResult = 1\)[\s\S]*from Report_Data where ReportID = "
                + string.Format(QuotedValue, "id") + @"[\s\S]*FROM School\s+WHERE \(SchoolKey = " + string.Format(QuotedValue, "school") + @"\)")).Success)
            {
                int userId = int.Parse(m.Groups["user"].Value);
                string id = Value(m, "id"), school = Value(m, "school");
                ds.Tables.Add(Table(data.Resources.Where(r => r.UserId == userId && r.AudiResult).OrderBy(r => r.ResourceId)
                    .Select(r => new object[] { r.ResourceId, r.HeadTitle, r.CreateDate.ToString("yyyy.MM.dd"), r.SchoolParagraphName + "-" + r.CourseName, r.AppraisalResult }),
                    "ResourceId", typeof(long), "HeadTitle", typeof(string), "CreateDate", typeof(string), "CourseName", typeof(string), "AppraisalResult", typeof(string)));
                ds.Tables.Add(Table(reports.Where(r => r.ReportID == id).Select(r => new object[] { r.ReportID, r.UserId, r.CreateDate }),
                    "ReportID", typeof(string), "UserId", typeof(int), "CreateDate", typeof(DateTime)));
                ds.Tables.Add(Table(data.Schools.Where(x => x.SchoolKey == school).Select(x => new object[] { x.SchoolId, x.SchoolKey, x.SchoolName, x.CountyKey }),
                    "SchoolId", typeof(int), "SchoolKey", typeof(string), "SchoolName", typeof(string), "CountyKey", typeof(string)));
            }
            else if ((m = Find(s, @"^\s*DELETE FROM Report_Data\s+WHERE \(ReportID = " + string.Format(QuotedValue, "id") + @"\)\s*$")).Success)
            {
                string id = Value(m, "id");
                reports.RemoveAll(r => r.ReportID == id);
                stored.Remove(Key("Report_Data", "ReportID", id, "PdfFile"));
                stored.Remove(Key("Report_Data", "ReportID", id, "HtmlFile"));
            }
            else if ((m = Find(s, @"^\s*SELECT ReportID, CreateDate\s+FROM Report_Data\s+WHERE \(UserId = (?<user>\d+)\)\s*$")).Success)
            {
                int userId = int.Parse(m.Groups["user"].Value);
                ds.Tables.Add(Table(reports.Where(r => r.UserId == userId).Select(r => new object[] { r.ReportID, r.CreateDate }),
                    "ReportID", typeof(string), "CreateDate", typeof(DateTime)));
            }
            else if ((m = Find(s, @"FROM\s+Course_ResourceLearn_Res\s+WHERE\s+\(ResourceId = (?<id>\d+)\)")).Success)
            {
                long id = long.Parse(m.Groups["id"].Value);
                ds.Tables.Add(Table(LearnsLinking("Twk_AddIn_Play", id).Select(l => new object[] { l, id }), "ResLearnId", typeof(long), "ResourceId", typeof(long)));
            }
            else if ((m = Find(s, @"FROM\s+Course_ResourceLearn_OtherRes\s+WHERE\s+\(ResourceOtherId = (?<id>\d+)\)")).Success)
            {
                long id = long.Parse(m.Groups["id"].Value);
                ds.Tables.Add(Table(LearnsLinking("Twk_AddIn_ShowOther", id).Select(l => new object[] { l, id }), "ResLearnId", typeof(long), "ResourceOtherId", typeof(long)));
            }
            else if ((m = Find(s, @"SELECT\s+MediaFile\s+FROM\s+Course_ResourceOther\s+WHERE\s+\(ResourceOtherId = (?<id>\d+)\)")).Success)
            {
                long id = long.Parse(m.Groups["id"].Value);
                ds.Tables.Add(Table(data.Others.Where(o => o.ResourceOtherId == id).Select(o => new object[] { o.MediaFile }), "MediaFile", typeof(string)));
            }
            else
            {
                message = "门户替身服务器不执行 SQL 查询";
            }
            return ds;
        }

        private static Match Find(string sql, string pattern)
        {
            return Regex.Match(sql, pattern);
        }

        /// <summary>A quoted value of the statement, its doubled quotes made single again.</summary>
        private static string Value(Match m, string group)
        {
            return m.Groups[group].Value.Replace("''", "'");
        }

        /// <summary>A table of the named columns, each name followed by its type, holding the rows.</summary>
        private static DataTable Table(IEnumerable<object[]> rows, params object[] columns)
        {
            DataTable table = new DataTable();
            for (int i = 0; i < columns.Length; i += 2)
            {
                table.Columns.Add((string)columns[i], (Type)columns[i + 1]);
            }
            foreach (object[] row in rows)
            {
                table.Rows.Add(row);
            }
            return table;
        }

        /// <summary>
        /// The learning cases whose stored document (DocHtml) links to the resource: Twk_AddIn_Play for a
        /// resource, Twk_AddIn_ShowOther for an other resource.
        /// </summary>
        private IEnumerable<long> LearnsLinking(string action, long id)
        {
            Regex link = new Regex(action + "/" + id + @"(?!\d)");
            return data.Learns.Select(l => l.ResLearnId).Where(learnId =>
            {
                byte[] html;
                return stored.TryGetValue(Key("Course_ResourceLearn", "ResLearnId", learnId, "DocHtml"), out html) && link.IsMatch(Encoding.UTF8.GetString(html));
            }).ToList();
        }
    }
}
