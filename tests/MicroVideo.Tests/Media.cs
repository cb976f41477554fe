/*
 * Helpers for the media tests. FfmpegPath makes sure ffmpeg.exe exists in an ffmpeg folder under
 * the base directory, linking it to /usr/bin/ffmpeg when it is absent. Run starts a process and
 * waits for it to finish. Clip uses Run to render a short test clip. PumpUntil drives the current
 * thread's dispatcher until a condition holds or time runs out.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Threading;

namespace MicroVideo.Tests
{
    /// <summary>
    /// ffmpeg where the program looks for it (ffmpeg\ffmpeg.exe beside it), test clips, and a
    /// pump for the dispatcher that UserFile posts its state changes to.
    /// </summary>
    internal static class Media
    {
        public static string FfmpegPath
        {
            get
            {
                string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg");
                string exe = Path.Combine(dir, "ffmpeg.exe");
                if (!File.Exists(exe))
                {
                    Directory.CreateDirectory(dir);
                    // ln -sf replaces any link already at that path, so a second call does no
                    // harm.
                    Run("ln", "-sf /usr/bin/ffmpeg \"" + exe + "\"");
                }
                return exe;
            }
        }

        public static void Run(string program, string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardError = true }))
            {
                // Standard error is read to the end before waiting, so the child cannot block on a
                // full pipe; the text is discarded.
                process.StandardError.ReadToEnd();
                process.WaitForExit();
            }
        }

        /// <summary>A test-pattern clip with sound.</summary>
        public static string Clip(string dir, string name, int seconds)
        {
            string file = Path.Combine(dir, name);
            // Two lavfi inputs are used: a 320x240, 10 fps test pattern and a sine tone, each
            // lasting the given number of seconds. -y overwrites an existing file.
            Run("ffmpeg", string.Format("-y -v error -f lavfi -i testsrc=duration={0}:size=320x240:rate=10 -f lavfi -i sine=duration={0} -shortest \"{1}\"", seconds, file));
            return file;
        }

        public static void PumpUntil(Func<bool> done, int timeoutSeconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The condition is tested before each pass. On timeout the loop just stops, so callers
            // must assert the condition themselves.
            while (!done() && watch.Elapsed.TotalSeconds < timeoutSeconds)
            {
                DispatcherFrame frame = new DispatcherFrame();
                // The Background item ends the frame only after queued higher-priority work has
                // run, so PushFrame returns once each pass is done.
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
                Dispatcher.PushFrame(frame);
                Thread.Sleep(20);
            }
        }
    }
}
