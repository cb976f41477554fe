/*
 * Runs ffmpeg as a hidden process and reports its progress and its end without blocking the
 * caller. Start launches the process, reads stderr line by line into a shared log, and starts a
 * background thread that waits for the process to exit. Each stderr line is checked for the
 * input's Duration and then for time= progress, and their ratio becomes a percent. When the
 * process exits, that background thread raises Exited with the log, clears the current process and
 * disposes of it. Stop asks ffmpeg to quit through stdin and kills it if it is still running after
 * five seconds.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Lanvorio.Ffmpeg
{
    /// <summary>
    /// 运行 ffmpeg 的任务：隐藏窗口运行 FfmpegPath，参数为 CmdArguments。
    /// 进度来自 ffmpeg 输出的 time（相对输入的 Duration），结束时报告是否出错及 ffmpeg 的输出。
    /// </summary>
    public class FfmpegBase
    {
        public delegate void ExitedHandle(object sender, ExitedEventArgs e);

        /// <summary>
        /// ffmpeg 结束（正常结束、出错或被停止）
        /// </summary>
        public event ExitedHandle Exited;

        /// <summary>
        /// 完成的百分比改变
        /// </summary>
        public event EventHandler<CompletePercentChangedEventArgs> CompletePercentChanged;

        /// <summary>
        /// ffmpeg 程序的路径
        /// </summary>
        public string FfmpegPath { get; set; }

        /// <summary>
        /// ffmpeg 的命令行参数
        /// </summary>
        public string CmdArguments { get; set; }

        /// <summary>
        /// 生成的文件
        /// </summary>
        public string TargetFile { get; set; }

        /// <summary>
        /// This is replaced on every Start and set back to null by the wait thread once that same
        /// process has ended, which is how Stop can tell whether anything is still running.
        /// </summary>
        private Process process;
        /// <summary>
        /// Stderr lines arrive on a thread-pool thread while the wait thread reads the log, so both
        /// take a lock on this builder.
        /// </summary>
        private readonly StringBuilder output = new StringBuilder();
        private TimeSpan duration;
        /// <summary>
        /// The value -1 ensures that the first computed percent, even 0, raises the event. Start
        /// does not reset duration, percent or output, so on a reused instance they carry over from
        /// the previous run.
        /// </summary>
        private int percent = -1;

        /// <summary>
        /// 启动 ffmpeg，不等待它结束。不能启动时抛出异常。
        /// </summary>
        public void Start()
        {
            process = new Process();
            // Stdin is redirected so that Stop can send "q", and stderr is read as UTF-8 because
            // ffmpeg writes both its log and its progress lines there.
            process.StartInfo = new ProcessStartInfo(FfmpegPath, CmdArguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardErrorEncoding = Encoding.UTF8
            };
            process.ErrorDataReceived += process_ErrorDataReceived;
            // Stdout is read and thrown away so that the output pipe keeps draining.
            process.OutputDataReceived += (s, e) => { };
            process.Start();
            process.BeginErrorReadLine();
            process.BeginOutputReadLine();

            // A local copy ties the wait thread to this process even if Start is called again and
            // the field is replaced.
            Process started = process;
            new Thread(() => WaitForExit(started)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// 停止：向 ffmpeg 发送 q 正常结束（录制的文件完整），5 秒内没有结束则强制结束
        /// </summary>
        public void Stop()
        {
            Process running = process;
            if (running == null || running.HasExited)
            {
                return;
            }
            try
            {
                running.StandardInput.Write("q");
                running.StandardInput.Flush();
            }
            catch
            {
            }
            // The wait and the kill run on a background thread so that Stop returns at once.
            new Thread(() =>
            {
                if (!running.WaitForExit(5000))
                {
                    try
                    {
                        running.Kill();
                    }
                    catch
                    {
                    }
                }
            }) { IsBackground = true }.Start();
        }

        private void WaitForExit(Process running)
        {
            // Without a timeout this also waits until the redirected output is read to its end.
            running.WaitForExit();
            string message;
            lock (output)
            {
                message = output.ToString().Trim();
            }
            ExitedHandle handler = Exited;
            if (handler != null)
            {
                // Exited is raised on the background wait thread, so handlers that touch the UI
                // must switch to the UI thread themselves.
                handler(this, new ExitedEventArgs(running.ExitCode != 0, message, TargetFile));
            }
            // Stop after the end has nothing to stop (a disposed process can't be asked).
            Interlocked.CompareExchange(ref process, null, running);
            running.Dispose();
        }

        private void process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e.Data == null)
            {
                return;
            }
            lock (output)
            {
                output.AppendLine(e.Data);
            }

            // The first Duration is the input's; each progress line then gives the time reached.
            Match match = Regex.Match(e.Data, @"(Duration: |time=)(\d+):(\d\d):(\d\d(\.\d+)?)");
            if (!match.Success)
            {
                return;
            }
            // Hours and minutes go into the TimeSpan and the seconds are added separately, for
            // example "time=00:01:30.50" gives 1 minute plus 30.5 seconds, which is 90.5 seconds.
            TimeSpan time = new TimeSpan(0, int.Parse(match.Groups[2].Value), int.Parse(match.Groups[3].Value), 0)
                + TimeSpan.FromSeconds(double.Parse(match.Groups[4].Value, CultureInfo.InvariantCulture));
            if (match.Groups[1].Value == "Duration: ")
            {
                // Only the first Duration is kept, so any later Duration lines leave the total
                // unchanged.
                if (duration == TimeSpan.Zero) duration = time;
                return;
            }
            // Without a Duration line, for example when the input has no known length, no progress
            // is reported.
            if (duration > TimeSpan.Zero)
            {
                // For example, a time of 50 s against a duration of 200 s gives 25; times past the
                // end are capped at 100.
                int value = (int)Math.Min(100, time.TotalMilliseconds * 100 / duration.TotalMilliseconds);
                if (value != percent)
                {
                    percent = value;
                    EventHandler<CompletePercentChangedEventArgs> handler = CompletePercentChanged;
                    if (handler != null) handler(this, new CompletePercentChangedEventArgs(value));
                }
            }
        }
    }
}
