/*
 * Carries one resource record as plain settable properties: identifiers, title and text, media
 * file, audit state, rating and counts, and the names of its catalogue entry, school paragraph and
 * course. It holds values only, with no checks or logic.
 */
using System.Windows.Controls;

namespace ZalneNix
{
    public class View_Resource
    {
        public long ResourceId { get; set; }
        public int TocId { get; set; }
        public int UserId { get; set; }
        public string HeadTitle { get; set; }
        public string KeyWord { get; set; }
        public string Description { get; set; }
        public string MediaFile { get; set; }
        public string CreateDateString { get; set; }
        public bool IsAudit { get; set; }
        public int Rating { get; set; }
        public long VisitCount { get; set; }

        public string TocTitle { get; set; }
        public string TocPath { get; set; }
        public int SchoolParagraphId { get; set; }
        public string CourseName { get; set; }
        public string SchoolParagraphName { get; set; }
        public int CourseId { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Nullable, so a missing question count stays distinct from zero, unlike the other counts.
        /// </summary>
        public int? QuestionCount { get; set; }
        public long ReCount { get; set; }

        public string AudiResultString { get; set; }
        public string AppraisalResult { get; set; }     
    }

   
}
