namespace Lanvorio.Office
{
    /// <summary>
    /// Built from media links found in the converted HTML; Id is always positive.
    /// </summary>
    public class LearnResource
    {
        /// <summary>
        /// 来自哪个库，0 本项目，1 通用库
        /// </summary>
        public int Lb { get; set; }
        /// <summary>
        /// Numeric last path segment of the link; zero or unparsable values are skipped.
        /// </summary>
        public long Id { get; set; }
    }
}
