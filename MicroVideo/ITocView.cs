/*
 * Lets a window expose the course table-of-contents selection window it uses.
 */
namespace MicroVideo
{
    /// <summary>
    /// 使用课程目录选择窗口的窗口
    /// </summary>
    public interface ITocView
    {
        CourseTocView TocView { get; set; }
    }
}
