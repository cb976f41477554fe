/*
 * Defines the data contracts exchanged with the portal WCF service: read models for users,
 * courses, chapters, resources and questions, upload models sent back to it, and search rows that
 * carry a total count. Each class is partial and marks its properties with DataMember, so
 * DataContractSerializer sends exactly these properties by name and leaves any other members off
 * the wire.
 */
using System;
using System.Runtime.Serialization;

namespace ZalneNix.ServiceReferenceMv
{
    /// <summary>
    /// 登录用户
    /// </summary>
    [DataContract]
    public partial class UserProfile
    {
        /// <summary>
        /// No DataMember here sets a Name, so each element name is the property name itself.
        /// Renaming a property changes the wire format, and the service would no longer match it.
        /// </summary>
        [DataMember] public int UserId { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string IdentityCard { get; set; }
        [DataMember] public string SchoolKey { get; set; }
    }

    /// <summary>
    /// 课程
    /// </summary>
    [DataContract]
    public partial class View_Course
    {
        [DataMember] public int CourseId { get; set; }
        [DataMember] public string CourseName { get; set; }
        [DataMember] public string SchoolParagraphName { get; set; }
    }

    /// <summary>
    /// 课程的用户
    /// </summary>
    [DataContract]
    public partial class View_Course_User
    {
        [DataMember] public int CourseId { get; set; }
        [DataMember] public int UserId { get; set; }
    }

    /// <summary>
    /// 课程目录（章节）
    /// </summary>
    [DataContract]
    public partial class Course_Toc
    {
        [DataMember] public int TocId { get; set; }
        [DataMember] public int CourseId { get; set; }
        [DataMember] public string TocTitle { get; set; }
        [DataMember] public string TocPath { get; set; }
        /// <summary>
        /// Kid is a plain bool. Members are not marked IsRequired, so if the reply omits this
        /// element it stays false rather than failing deserialization.
        /// </summary>
        [DataMember] public bool Kid { get; set; }
    }

    /// <summary>
    /// 基础资源（视频）
    /// </summary>
    [DataContract]
    public partial class View_Course_Resource
    {
        /// <summary>
        /// ResourceId is a long while TocId, CourseId and UserId are int. The question contracts
        /// refer back to a resource through their own long ResourceId.
        /// </summary>
        [DataMember] public long ResourceId { get; set; }
        [DataMember] public int TocId { get; set; }
        [DataMember] public int CourseId { get; set; }
        [DataMember] public int UserId { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string HeadTitle { get; set; }
        [DataMember] public string KeyWord { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string MediaFile { get; set; }
        /// <summary>
        /// CreateDate is a non-nullable DateTime, so an omitted element leaves DateTime.MinValue,
        /// never null.
        /// </summary>
        [DataMember] public DateTime CreateDate { get; set; }
        [DataMember] public bool IsAudit { get; set; }
        /// <summary>
        /// IsAudit and AudiResult are independent bools, and both false is also what missing
        /// elements produce.
        /// </summary>
        [DataMember] public bool AudiResult { get; set; }
        [DataMember] public string AppraisalResult { get; set; }
        [DataMember] public int Rating { get; set; }
        [DataMember] public long VisitCount { get; set; }
        [DataMember] public string TocTitle { get; set; }
        [DataMember] public string TocPath { get; set; }
        [DataMember] public int SchoolParagraphId { get; set; }
        [DataMember] public string SchoolParagraphName { get; set; }
        [DataMember] public string CourseName { get; set; }
        /// <summary>
        /// QuestionCount is nullable, unlike Rating and VisitCount, so a reply can carry no value
        /// and callers must handle null before doing arithmetic with it.
        /// </summary>
        [DataMember] public int? QuestionCount { get; set; }
    }

    /// <summary>
    /// 同步学案
    /// </summary>
    [DataContract]
    public partial class View_Course_ResourceLearn
    {
        /// <summary>
        /// ResLearnId is the long key that Course_ResourceLearn_Question_Insert and
        /// view_Course_ResourceLearn_Question point back to.
        /// </summary>
        [DataMember] public long ResLearnId { get; set; }
        [DataMember] public int TocId { get; set; }
        [DataMember] public int CourseId { get; set; }
        [DataMember] public int UserId { get; set; }
        [DataMember] public string HeadTitle { get; set; }
        [DataMember] public string KeyWord { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public DateTime CreateDate { get; set; }
    }

    /// <summary>
    /// 其它资源
    /// </summary>
    [DataContract]
    public partial class View_Course_ResourceOther
    {
        /// <summary>
        /// ResourceOtherId is a long like the other resource keys, while TocId and CourseId stay
        /// int.
        /// </summary>
        [DataMember] public long ResourceOtherId { get; set; }
        [DataMember] public int TocId { get; set; }
        [DataMember] public int CourseId { get; set; }
        [DataMember] public int UserId { get; set; }
        [DataMember] public string HeadTitle { get; set; }
        [DataMember] public string KeyWord { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string MediaFile { get; set; }
        [DataMember] public DateTime CreateDate { get; set; }
    }

    /// <summary>
    /// 资源查询结果，ReCount 为符合条件的总数
    /// </summary>
    [DataContract]
    public partial class View_Resource
    {
        /// <summary>
        /// View_Resource carries the View_Course_Resource fields except AudiResult, plus ReCount.
        /// </summary>
        [DataMember] public long ResourceId { get; set; }
        [DataMember] public int TocId { get; set; }
        [DataMember] public int CourseId { get; set; }
        [DataMember] public int UserId { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string HeadTitle { get; set; }
        [DataMember] public string KeyWord { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string MediaFile { get; set; }
        [DataMember] public DateTime CreateDate { get; set; }
        [DataMember] public bool IsAudit { get; set; }
        [DataMember] public string AppraisalResult { get; set; }
        [DataMember] public int Rating { get; set; }
        [DataMember] public long VisitCount { get; set; }
        [DataMember] public string TocTitle { get; set; }
        [DataMember] public string TocPath { get; set; }
        [DataMember] public int SchoolParagraphId { get; set; }
        [DataMember] public string SchoolParagraphName { get; set; }
        [DataMember] public string CourseName { get; set; }
        [DataMember] public int? QuestionCount { get; set; }
        /// <summary>
        /// ReCount counts all matches, not just this page. With ReCount 45 and a page size of 20,
        /// the results span 3 pages, which is 45 / 20 rounded up.
        /// </summary>
        [DataMember] public long ReCount { get; set; }
    }

    /// <summary>
    /// 其它资源查询结果，ReCount 为符合条件的总数
    /// </summary>
    [DataContract]
    public partial class View_ResourceOther
    {
        /// <summary>
        /// Beyond View_Course_ResourceOther, this adds Name, Rating, VisitCount, the chapter and
        /// course names, SchoolParagraphId and ReCount.
        /// </summary>
        [DataMember] public long ResourceOtherId { get; set; }
        [DataMember] public int TocId { get; set; }
        [DataMember] public int CourseId { get; set; }
        [DataMember] public int UserId { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string HeadTitle { get; set; }
        [DataMember] public string KeyWord { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string MediaFile { get; set; }
        [DataMember] public DateTime CreateDate { get; set; }
        [DataMember] public int Rating { get; set; }
        [DataMember] public long VisitCount { get; set; }
        [DataMember] public string TocTitle { get; set; }
        [DataMember] public string TocPath { get; set; }
        [DataMember] public int SchoolParagraphId { get; set; }
        [DataMember] public string SchoolParagraphName { get; set; }
        [DataMember] public string CourseName { get; set; }
        [DataMember] public long ReCount { get; set; }
    }

    /// <summary>
    /// 上传的基础资源，ResourceId 为 0 时新增
    /// </summary>
    [DataContract]
    public partial class Course_Resource_Upload
    {
        /// <summary>
        /// The upload types have no CourseId, CreateDate, Rating or VisitCount member, so a client
        /// cannot send those values.
        /// </summary>
        [DataMember] public long ResourceId { get; set; }
        [DataMember] public int TocId { get; set; }
        [DataMember] public int UserId { get; set; }
        [DataMember] public string HeadTitle { get; set; }
        [DataMember] public string KeyWord { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string MediaFile { get; set; }
    }

    /// <summary>
    /// 上传的同步学案，ResLearnId 为 0 时新增
    /// </summary>
    [DataContract]
    public partial class Course_ResourceLearn_Upload
    {
        /// <summary>
        /// Unlike the two other upload types, this one has no MediaFile member.
        /// </summary>
        [DataMember] public long ResLearnId { get; set; }
        [DataMember] public int TocId { get; set; }
        [DataMember] public int UserId { get; set; }
        [DataMember] public string HeadTitle { get; set; }
        [DataMember] public string KeyWord { get; set; }
        [DataMember] public string Description { get; set; }
    }

    /// <summary>
    /// 上传的其它资源，ResourceOtherId 为 0 时新增
    /// </summary>
    [DataContract]
    public partial class Course_ResourceOther_Upload
    {
        [DataMember] public long ResourceOtherId { get; set; }
        [DataMember] public int TocId { get; set; }
        [DataMember] public int UserId { get; set; }
        [DataMember] public string HeadTitle { get; set; }
        [DataMember] public string KeyWord { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string MediaFile { get; set; }
    }

    /// <summary>
    /// 基础资源的题目，QuestionID 为 0 时新增；Answer：A=1 B=2 C=4 D=8，解答题为 -1
    /// </summary>
    [DataContract]
    public partial class Course_Resource_Question_Insert
    {
        [DataMember] public long QuestionID { get; set; }
        [DataMember] public long ResourceId { get; set; }
        [DataMember] public int UserId { get; set; }
        /// <summary>
        /// The letter values are distinct powers of two, so each one occupies its own bit, while -1
        /// lies outside that positive range.
        /// </summary>
        [DataMember] public int Answer { get; set; }
    }

    /// <summary>
    /// 同步学案的题目，QuestionID 为 0 时新增
    /// </summary>
    [DataContract]
    public partial class Course_ResourceLearn_Question_Insert
    {
        [DataMember] public long QuestionID { get; set; }
        [DataMember] public long ResLearnId { get; set; }
        [DataMember] public int UserId { get; set; }
        /// <summary>
        /// Same int Answer field as Course_Resource_Question_Insert, but the question is tied to a
        /// learning case through ResLearnId instead of ResourceId.
        /// </summary>
        [DataMember] public int Answer { get; set; }
    }

    /// <summary>
    /// 基础资源的题目
    /// </summary>
    [DataContract]
    public partial class view_Course_Resource_Question
    {
        /// <summary>
        /// This is the read-back form of a question: it has the ids and Answer but no UserId.
        /// </summary>
        [DataMember] public long QuestionID { get; set; }
        [DataMember] public long ResourceId { get; set; }
        [DataMember] public int Answer { get; set; }
    }

    /// <summary>
    /// 同步学案的题目
    /// </summary>
    [DataContract]
    public partial class view_Course_ResourceLearn_Question
    {
        [DataMember] public long QuestionID { get; set; }
        [DataMember] public long ResLearnId { get; set; }
        [DataMember] public int Answer { get; set; }
    }
}
