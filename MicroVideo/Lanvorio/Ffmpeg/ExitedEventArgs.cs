/*
 * Carries the outcome of one ffmpeg run: the error flag, the collected log text and the path of
 * the file that was meant to be produced.
 */
using System;

namespace Lanvorio.Ffmpeg
{
    /// <summary>
    /// ffmpeg 结束的参数：退出码不为 0 时 HasError，Message 为 ffmpeg 输出的信息
    /// </summary>
    public class ExitedEventArgs : EventArgs
    {
        public ExitedEventArgs(bool hasError, string message, string targetFile)
        {
            HasError = hasError;
            Message = message;
            TargetFile = targetFile;
        }

        public bool HasError { get; private set; }
        public string Message { get; private set; }
        public string TargetFile { get; private set; }
    }
}
