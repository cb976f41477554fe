/*
 * Carries the progress percentage sent with ProcessPercent events.
 */
using System;

namespace Lanvorio.Office
{
    /// <summary>
    /// PercentArg
    /// </summary>
    public class PercentArg : EventArgs
    {
        public Int32 Percent { get; set; }
    }
}
