/*
 * Carries the progress value that ffmpeg runs report through CompletePercentChanged.
 */
using System;

namespace Lanvorio.Ffmpeg
{
    /// <summary>
    /// 完成的百分比（0 - 100）
    /// </summary>
    public class CompletePercentChangedEventArgs : EventArgs
    {
        public CompletePercentChangedEventArgs(int percent)
        {
            Percent = percent;
        }

        public int Percent { get; private set; }
    }
}
