// Portal stand-in: the in-memory data of the stand-in server, loaded from seed.xml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using ZalneNix.ServiceReferenceMv;

namespace PortalServer
{
    public class PortalUser
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public UserProfile Profile { get; set; }
        /// <summary>Courses the user teaches (我的课程).</summary>
        public List<int> Courses { get; set; }
        /// <summary>Courses with learning cases (视导报告).</summary>
        public List<int> LearnCaseCourses { get; set; }
    }

    /// <summary>A row of the School table.</summary>
    public class School
    {
        public int SchoolId { get; set; }
        public string SchoolKey { get; set; }
        public string SchoolName { get; set; }
        public string CountyKey { get; set; }
    }

    /// <summary>A row of Report_UserLimitCount: a teacher's own yearly limit of report certificates.</summary>
    public class ReportLimit
    {
        public int UserId { get; set; }
        public int LimitCount { get; set; }
    }

    public class PortalData
    {
        public List<PortalUser> Users { get; set; }
        public List<View_Course> Courses { get; set; }
        public List<Course_Toc> Tocs { get; set; }
        public List<View_Course_Resource> Resources { get; set; }
        public List<View_Course_ResourceLearn> Learns { get; set; }
        public List<View_Course_ResourceOther> Others { get; set; }
        public List<view_Course_Resource_Question> Questions { get; set; }
        public List<view_Course_ResourceLearn_Question> LearnQuestions { get; set; }
        public List<School> Schools { get; set; }
        /// <summary>Teachers without a row here get the limit that the statement gives.</summary>
        public List<ReportLimit> ReportLimits { get; set; }

        public static PortalData Load(string seedFile)
        {
            using (FileStream fs = File.OpenRead(seedFile))
            {
                PortalData data = (PortalData)new XmlSerializer(typeof(PortalData)).Deserialize(fs);
                data.Resources.ForEach(r => data.Fill(r));
                data.Others.ForEach(o => data.Fill(o));
                data.Learns.ForEach(l => l.CourseId = data.Toc(l.TocId).CourseId);
                return data;
            }
        }

        public Course_Toc Toc(int tocId)
        {
            return Tocs.FirstOrDefault(t => t.TocId == tocId) ?? new Course_Toc() { TocPath = "" };
        }

        public View_Course Course(int courseId)
        {
            return Courses.FirstOrDefault(c => c.CourseId == courseId) ?? new View_Course();
        }

        public string UserName(int userId)
        {
            PortalUser user = Users.FirstOrDefault(u => u.Profile.UserId == userId);
            return user == null ? "" : user.Profile.Name;
        }

        /// <summary>Course, chapter and teacher columns of a resource row, from its TocId and UserId.</summary>
        public void Fill(View_Course_Resource r)
        {
            Course_Toc toc = Toc(r.TocId);
            View_Course course = Course(toc.CourseId);
            r.CourseId = toc.CourseId;
            r.TocTitle = toc.TocTitle;
            r.TocPath = toc.TocPath;
            r.CourseName = course.CourseName;
            r.SchoolParagraphName = course.SchoolParagraphName;
            r.Name = UserName(r.UserId);
            r.QuestionCount = Questions.Count(q => q.ResourceId == r.ResourceId);
        }

        public void Fill(View_Course_ResourceOther r)
        {
            Course_Toc toc = Toc(r.TocId);
            r.CourseId = toc.CourseId;
        }

        /// <summary>A new id, one above the largest in use.</summary>
        public static long NextId(IEnumerable<long> ids)
        {
            return ids.DefaultIfEmpty(0).Max() + 1;
        }
    }
}
