// Portal stand-in: answers the portal's WCF operations from the in-memory data. It checks the
// message headers that AddInUtility.AddMessageHeader adds; GetDataSet is in PortalSql.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using LanvorioHelperLibrary;
using ZalneNix.ServiceReferenceMv;

namespace PortalServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single,
        IncludeExceptionDetailInFaults = true, UseSynchronizationContext = false)]
    public partial class PortalService : IMyWcfService
    {
        private readonly PortalData data;
        private readonly Dictionary<string, byte[]> stored = new Dictionary<string, byte[]>();

        public PortalService(PortalData data)
        {
            this.data = data;
        }

        /// <summary>Every call must carry the service user name and password headers.</summary>
        private static void CheckHeaders()
        {
            var headers = OperationContext.Current.IncomingMessageHeaders;
            var des = new DESEncrypt();
            int user = headers.FindHeader("username", "http://tempuri.org");
            int password = headers.FindHeader("password", "http://tempuri.org");
            if (user < 0 || password < 0
                || des.DecryptString(headers.GetHeader<string>(user)) != "SERVICE_USERNAME"
                || des.DecryptString(headers.GetHeader<string>(password)) != "SERVICE_PASSWORD")
            {
                throw new FaultException("服务验证失败");
            }
        }

        public UserProfile GetUser(string username, string password)
        {
            CheckHeaders();
            PortalUser user = data.Users.FirstOrDefault(u => u.UserName == username && u.Password == password);
            if (user == null)
            {
                throw new FaultException("用户名或密码错误");
            }
            return user.Profile;
        }

        public View_Course_Resource[] GetResourceForUserNoAudi(int userId)
        {
            CheckHeaders();
            return data.Resources.Where(r => r.UserId == userId && !r.IsAudit).ToArray();
        }

        public View_Course_Resource[] GetResourceForUser(int userId)
        {
            CheckHeaders();
            return data.Resources.Where(r => r.UserId == userId).ToArray();
        }

        public View_Course_ResourceLearn[] GetResourceLearnForUser(int userId)
        {
            CheckHeaders();
            return data.Learns.Where(r => r.UserId == userId).ToArray();
        }

        public View_Course_ResourceOther[] GetResourceOtherForUser(int userId)
        {
            CheckHeaders();
            return data.Others.Where(r => r.UserId == userId).ToArray();
        }

        /// <summary>The media path on the portal's web server, as uploaded through Uploader/upload.</summary>
        public string GetResourceMediaFile(long resourceId)
        {
            CheckHeaders();
            View_Course_Resource r = data.Resources.FirstOrDefault(x => x.ResourceId == resourceId);
            return r == null ? "" : string.Format("/Upload/{0}/{1}", r.CourseId, r.MediaFile);
        }

        public string GetResourceMediaUrl(long resourceId)
        {
            string file = GetResourceMediaFile(resourceId);
            Uri to = OperationContext.Current.IncomingMessageHeaders.To;
            return file.Length == 0 ? "" : string.Format("http://{0}{1}", to.Authority, file);
        }

        public View_Course[] GetCourses()
        {
            CheckHeaders();
            return data.Courses.ToArray();
        }

        public View_Course[] GetMyCourses(int userId)
        {
            CheckHeaders();
            PortalUser user = data.Users.FirstOrDefault(u => u.Profile.UserId == userId);
            return user == null ? new View_Course[0] : data.Courses.Where(c => user.Courses.Contains(c.CourseId)).ToArray();
        }

        public View_Course[] GetMyLearnCaseCourses(int userId)
        {
            CheckHeaders();
            PortalUser user = data.Users.FirstOrDefault(u => u.Profile.UserId == userId);
            return user == null ? new View_Course[0] : data.Courses.Where(c => user.LearnCaseCourses.Contains(c.CourseId)).ToArray();
        }

        /// <summary>
        /// A negative id asks for the top chapters of course -id; a positive one for the children
        /// of that chapter. TocPath lists the TocIds from the top chapter down to the chapter itself.
        /// </summary>
        public Course_Toc[] GetCourse_Tocs(int parentId)
        {
            CheckHeaders();
            return data.Tocs.Where(t =>
            {
                string[] path = t.TocPath.Split(',');
                return parentId < 0
                    ? t.CourseId == -parentId && path.Length == 1
                    : path.Length > 1 && path[path.Length - 2] == parentId.ToString();
            }).ToArray();
        }

        public string GetTocPathTitle(int tocId)
        {
            CheckHeaders();
            Course_Toc toc = data.Toc(tocId);
            View_Course course = data.Course(toc.CourseId);
            IEnumerable<string> titles = toc.TocPath.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(id => data.Toc(int.Parse(id)).TocTitle);
            return string.Join(" / ", new[] { course.SchoolParagraphName + "-" + course.CourseName }.Concat(titles));
        }

        public View_Course_Resource UploadResource(Course_Resource_Upload resource_Up)
        {
            CheckHeaders();
            View_Course_Resource r = data.Resources.FirstOrDefault(x => resource_Up.ResourceId > 0 && x.ResourceId == resource_Up.ResourceId);
            if (r == null)
            {
                r = new View_Course_Resource() { ResourceId = PortalData.NextId(data.Resources.Select(x => x.ResourceId)), CreateDate = DateTime.Now, AppraisalResult = "" };
                data.Resources.Add(r);
            }
            r.TocId = resource_Up.TocId;
            r.UserId = resource_Up.UserId;
            r.HeadTitle = resource_Up.HeadTitle;
            r.KeyWord = resource_Up.KeyWord;
            r.Description = resource_Up.Description;
            r.MediaFile = resource_Up.MediaFile;
            data.Fill(r);
            return r;
        }

        public View_Course_ResourceLearn UploadResourceLearn(Course_ResourceLearn_Upload learn_Up)
        {
            CheckHeaders();
            View_Course_ResourceLearn r = data.Learns.FirstOrDefault(x => learn_Up.ResLearnId > 0 && x.ResLearnId == learn_Up.ResLearnId);
            if (r == null)
            {
                r = new View_Course_ResourceLearn() { ResLearnId = PortalData.NextId(data.Learns.Select(x => x.ResLearnId)), CreateDate = DateTime.Now };
                data.Learns.Add(r);
            }
            r.TocId = learn_Up.TocId;
            r.CourseId = data.Toc(learn_Up.TocId).CourseId;
            r.UserId = learn_Up.UserId;
            r.HeadTitle = learn_Up.HeadTitle;
            r.KeyWord = learn_Up.KeyWord;
            r.Description = learn_Up.Description;
            return r;
        }

        public View_Course_ResourceOther UploadResourceOther(Course_ResourceOther_Upload other_Up)
        {
            CheckHeaders();
            View_Course_ResourceOther r = data.Others.FirstOrDefault(x => other_Up.ResourceOtherId > 0 && x.ResourceOtherId == other_Up.ResourceOtherId);
            if (r == null)
            {
                r = new View_Course_ResourceOther() { ResourceOtherId = PortalData.NextId(data.Others.Select(x => x.ResourceOtherId)), CreateDate = DateTime.Now };
                data.Others.Add(r);
            }
            r.TocId = other_Up.TocId;
            r.UserId = other_Up.UserId;
            r.HeadTitle = other_Up.HeadTitle;
            r.KeyWord = other_Up.KeyWord;
            r.Description = other_Up.Description;
            r.MediaFile = other_Up.MediaFile;
            data.Fill(r);
            return r;
        }

        private static bool Delete<T>(List<T> rows, Predicate<T> match, out string message)
        {
            message = rows.RemoveAll(match) > 0 ? "" : "记录不存在";
            return message.Length == 0;
        }

        public bool DeleteResource(out string message, long resourceId)
        {
            CheckHeaders();
            data.Questions.RemoveAll(q => q.ResourceId == resourceId);
            return Delete(data.Resources, r => r.ResourceId == resourceId, out message);
        }

        public bool DeleteResourceLearn(out string message, long resLearnId)
        {
            CheckHeaders();
            data.LearnQuestions.RemoveAll(q => q.ResLearnId == resLearnId);
            return Delete(data.Learns, r => r.ResLearnId == resLearnId, out message);
        }

        public bool DeleteResourceOther(out string message, long resourceOtherId)
        {
            CheckHeaders();
            return Delete(data.Others, r => r.ResourceOtherId == resourceOtherId, out message);
        }

        public long UploadQuestion(Course_Resource_Question_Insert question)
        {
            CheckHeaders();
            view_Course_Resource_Question q = data.Questions.FirstOrDefault(x => question.QuestionID > 0 && x.QuestionID == question.QuestionID);
            if (q == null)
            {
                q = new view_Course_Resource_Question() { QuestionID = PortalData.NextId(data.Questions.Select(x => x.QuestionID)) };
                data.Questions.Add(q);
            }
            q.ResourceId = question.ResourceId;
            q.Answer = question.Answer;
            return q.QuestionID;
        }

        public long UploadQuestionLearn(Course_ResourceLearn_Question_Insert question)
        {
            CheckHeaders();
            view_Course_ResourceLearn_Question q = data.LearnQuestions.FirstOrDefault(x => question.QuestionID > 0 && x.QuestionID == question.QuestionID);
            if (q == null)
            {
                q = new view_Course_ResourceLearn_Question() { QuestionID = PortalData.NextId(data.LearnQuestions.Select(x => x.QuestionID)) };
                data.LearnQuestions.Add(q);
            }
            q.ResLearnId = question.ResLearnId;
            q.Answer = question.Answer;
            return q.QuestionID;
        }

        private static string Key(string tableName, string keyFieldName, object keyFieldValue, string fieldName)
        {
            return string.Join("|", tableName, keyFieldName, Convert.ToString(keyFieldValue), fieldName);
        }

        public bool StoreBinaryToDatabase(out string message, string tableName, string keyFieldName, object keyFieldValue, string fieldName, byte[] value)
        {
            CheckHeaders();
            stored[Key(tableName, keyFieldName, keyFieldValue, fieldName)] = value;
            message = "";
            return true;
        }

        public bool StoreStringMAXToDatabase(out string message, string tableName, string keyFieldName, object keyFieldValue, string fieldName, string value)
        {
            return StoreBinaryToDatabase(out message, tableName, keyFieldName, keyFieldValue, fieldName, System.Text.Encoding.UTF8.GetBytes(value ?? ""));
        }

        public bool ReadBinaryFromDatabase(out byte[] value, out string message, string tableName, string keyFieldName, object keyFieldValue, string fieldName)
        {
            CheckHeaders();
            bool found = stored.TryGetValue(Key(tableName, keyFieldName, keyFieldValue, fieldName), out value);
            message = found ? "" : "没有找到数据";
            return found;
        }

        public view_Course_Resource_Question[] GetCourse_Resource_Question(long resourceId)
        {
            CheckHeaders();
            return data.Questions.Where(q => q.ResourceId == resourceId).ToArray();
        }

        public view_Course_ResourceLearn_Question[] GetCourse_ResourceLearn_Question(long resLearnId)
        {
            CheckHeaders();
            return data.LearnQuestions.Where(q => q.ResLearnId == resLearnId).ToArray();
        }

        public bool DeleteQuestion(long questionID)
        {
            CheckHeaders();
            return data.Questions.RemoveAll(q => q.QuestionID == questionID) > 0;
        }

        public bool DeleteQuestionLearn(long questionID)
        {
            CheckHeaders();
            return data.LearnQuestions.RemoveAll(q => q.QuestionID == questionID) > 0;
        }

        /// <summary>
        /// The rows under a node (course -id, or chapter id and its sub-chapters), of one teacher
        /// when userId &gt; 0, matching the search text.
        /// </summary>
        private bool Matches(int id, int userId, string searchtext, int tocId, int rowUserId, params string[] texts)
        {
            Course_Toc toc = data.Toc(tocId);
            bool inNode = id < 0 ? toc.CourseId == -id : toc.TocPath.Split(',').Contains(id.ToString());
            return inNode && (userId <= 0 || rowUserId == userId)
                && (string.IsNullOrEmpty(searchtext) || texts.Any(t => t != null && t.Contains(searchtext)));
        }

        /// <summary>One page of rows, each carrying the total count in ReCount.</summary>
        private static T[] Page<T>(List<T> rows, int pagesize, int page, Action<T, long> setCount)
        {
            rows.ForEach(r => setCount(r, rows.Count));
            return rows.Skip(Math.Max(page - 1, 0) * pagesize).Take(pagesize).ToArray();
        }

        public View_Resource[] GetResource_Search(int id, int userId, string searchtext, int pagesize, int page)
        {
            return GetResource_SearchABCD(id, userId, searchtext, "", pagesize, page);
        }

        /// <summary>appraisalResult A to D keeps the rows of that grade; "x" or "" keeps all.</summary>
        public View_Resource[] GetResource_SearchABCD(int id, int userId, string searchtext, string appraisalResult, int pagesize, int page)
        {
            CheckHeaders();
            bool allGrades = string.IsNullOrEmpty(appraisalResult) || appraisalResult == "x";
            List<View_Resource> rows = data.Resources
                .Where(r => r.IsAudit && Matches(id, userId, searchtext, r.TocId, r.UserId, r.HeadTitle, r.KeyWord, r.Description)
                    && (allGrades || r.AppraisalResult == appraisalResult))
                .Select(r => new View_Resource()
                {
                    ResourceId = r.ResourceId, TocId = r.TocId, CourseId = r.CourseId, UserId = r.UserId, Name = r.Name,
                    HeadTitle = r.HeadTitle, KeyWord = r.KeyWord, Description = r.Description, MediaFile = r.MediaFile,
                    CreateDate = r.CreateDate, IsAudit = r.IsAudit, AppraisalResult = r.AppraisalResult, Rating = r.Rating,
                    VisitCount = r.VisitCount, TocTitle = r.TocTitle, TocPath = r.TocPath, SchoolParagraphId = r.SchoolParagraphId,
                    SchoolParagraphName = r.SchoolParagraphName, CourseName = r.CourseName, QuestionCount = r.QuestionCount
                }).ToList();
            return Page(rows, pagesize, page, (r, count) => r.ReCount = count);
        }

        public View_ResourceOther[] GetResourceOther_Search(int id, int userId, string searchtext, int pagesize, int page)
        {
            CheckHeaders();
            List<View_ResourceOther> rows = data.Others
                .Where(r => Matches(id, userId, searchtext, r.TocId, r.UserId, r.HeadTitle, r.KeyWord, r.Description))
                .Select(r =>
                {
                    Course_Toc toc = data.Toc(r.TocId);
                    View_Course course = data.Course(toc.CourseId);
                    return new View_ResourceOther()
                    {
                        ResourceOtherId = r.ResourceOtherId, TocId = r.TocId, CourseId = toc.CourseId, UserId = r.UserId,
                        Name = data.UserName(r.UserId), HeadTitle = r.HeadTitle, KeyWord = r.KeyWord, Description = r.Description,
                        MediaFile = r.MediaFile, CreateDate = r.CreateDate, TocTitle = toc.TocTitle, TocPath = toc.TocPath,
                        SchoolParagraphName = course.SchoolParagraphName, CourseName = course.CourseName
                    };
                }).ToList();
            return Page(rows, pagesize, page, (r, count) => r.ReCount = count);
        }

        public bool Update_ResourceLearn_Res(long resLearnId)
        {
            CheckHeaders();
            return data.Learns.Any(l => l.ResLearnId == resLearnId);
        }
    }
}
