// Stand-in for Microsoft Expression Encoder (no longer available). Encoding hands on to ffmpeg
// (found on PATH): a media item is measured with ffprobe, and a job encodes each item to WMV at
// its preset's size and bit rate; a screen capture job records its rectangle with ffmpeg too. Devices
// are a plain stand-in: none are found.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Expression.Encoder.Devices;
using Microsoft.Expression.Encoder.Profiles;

namespace Microsoft.Expression.Encoder
{
    public class InvalidMediaFileException : Exception
    {
        public InvalidMediaFileException(string message) : base(message)
        {
        }
    }

    public enum VideoResizeMode { Stretch, Letterbox }

    public class MediaItem
    {
        /// <summary>Reads the video size and duration; a file that is not media throws InvalidMediaFileException.</summary>
        public MediaItem(string fileName)
        {
            SourceFileName = fileName;
            string error;
            string[] values = Ffmpeg.Run("ffprobe", string.Format("-v error -select_streams v:0 -show_entries stream=width,height:format=duration -of default=noprint_wrappers=1:nokey=1 \"{0}\"", fileName), null, out error)
                .Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            int width, height;
            double seconds;
            if (values.Length < 3 || !int.TryParse(values[0], out width) || !int.TryParse(values[1], out height)
                || !double.TryParse(values[2], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
            {
                throw new InvalidMediaFileException(string.Format("“{0}”不是可以编码的媒体文件。{1}", Path.GetFileName(fileName), error.Trim()));
            }
            OriginalVideoSize = new Size(width, height);
            FileDuration = TimeSpan.FromSeconds(seconds);
            VideoResizeMode = VideoResizeMode.Letterbox;
        }

        public string SourceFileName { get; private set; }
        public Size OriginalVideoSize { get; private set; }
        public TimeSpan FileDuration { get; private set; }
        public VideoResizeMode VideoResizeMode { get; set; }
        public Preset Preset { get; private set; }

        public void ApplyPreset(Preset preset)
        {
            Preset = preset;
        }
    }

    public class EncodeProgressEventArgs : EventArgs
    {
        /// <summary>0 to 100 over all the job's items.</summary>
        public double Progress { get; internal set; }
        /// <summary>Set by a handler to stop the job.</summary>
        public bool Cancel { get; set; }
    }

    public class EncodeCompletedEventArgs : EventArgs
    {
        /// <summary>True when a handler of EncodeProgress stopped the job.</summary>
        public bool Cancel { get; internal set; }
    }

    public class Job : IDisposable
    {
        public Job()
        {
            MediaItems = new Collection<MediaItem>();
        }

        public Collection<MediaItem> MediaItems { get; private set; }
        public string OutputDirectory { get; set; }
        public bool CreateSubfolder { get; set; }
        public string DefaultMediaOutputFileName { get; set; }

        public event EventHandler<EncodeProgressEventArgs> EncodeProgress;
        public event EventHandler<EncodeCompletedEventArgs> EncodeCompleted;

        /// <summary>Encodes the items one after the other; an ffmpeg failure throws with its message.</summary>
        public void Encode()
        {
            bool canceled = false;
            for (int i = 0; i < MediaItems.Count && !canceled; i++)
            {
                MediaItem item = MediaItems[i];
                string name = DefaultMediaOutputFileName ?? Path.GetFileNameWithoutExtension(item.SourceFileName) + ".wmv";
                string folder = CreateSubfolder ? Path.Combine(OutputDirectory, Path.GetFileNameWithoutExtension(item.SourceFileName)) : OutputDirectory;
                Directory.CreateDirectory(folder);

                Preset preset = item.Preset ?? Presets.VC1512kDSLVBR;
                string scale = item.VideoResizeMode == VideoResizeMode.Letterbox
                    ? string.Format("scale={0}:{1}:force_original_aspect_ratio=decrease:force_divisible_by=2,pad={0}:{1}:(ow-iw)/2:(oh-ih)/2", preset.Width, preset.Height)
                    : string.Format("scale={0}:{1}", preset.Width, preset.Height);
                // Video is encoded with ffmpeg's wmv2 codec at the preset's bit rate, and audio as
                // WMA at a fixed 128 kbit/s, so the VC-1 in a preset's name is not honoured here;
                // Expression Encoder encodes these presets with VC-1 and with the preset's own
                // audio settings.
                string arguments = string.Format("-y -v error -nostats -progress pipe:1 -i \"{0}\" -vf \"{1}\" -c:v wmv2 -b:v {2}k -c:a wmav2 -b:a 128k \"{3}\"",
                    item.SourceFileName, scale, preset.VideoBitrate, Path.Combine(folder, name));

                int index = i;
                string error;
                int exitCode;
                Ffmpeg.Run("ffmpeg", arguments, line =>
                {
                    long microseconds;
                    if (!line.StartsWith("out_time_us=") || !long.TryParse(line.Substring("out_time_us=".Length), out microseconds)) return true;
                    double part = item.FileDuration.TotalSeconds > 0 ? Math.Min(1.0, microseconds / 1e6 / item.FileDuration.TotalSeconds) : 0;
                    EncodeProgressEventArgs args = new EncodeProgressEventArgs() { Progress = (index + part) * 100.0 / MediaItems.Count };
                    if (EncodeProgress != null) EncodeProgress(this, args);
                    canceled = args.Cancel;
                    return !canceled;
                }, out error, out exitCode);
                if (exitCode != 0 && !canceled)
                {
                    throw new InvalidOperationException(error.Trim());
                }
            }
            if (EncodeCompleted != null) EncodeCompleted(this, new EncodeCompletedEventArgs() { Cancel = canceled });
        }

        public void Dispose()
        {
            MediaItems.Clear();
        }
    }

    /// <summary>Runs ffmpeg or ffprobe from PATH.</summary>
    internal static class Ffmpeg
    {
        internal static string Run(string program, string arguments, Func<string, bool> onLine, out string error, out int exitCode)
        {
            ProcessStartInfo info = new ProcessStartInfo(program, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8
            };
            StringBuilder output = new StringBuilder(), errors = new StringBuilder();
            try
            {
                using (Process process = Process.Start(info))
                {
                    process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (errors) errors.AppendLine(e.Data); };
                    process.BeginErrorReadLine();
                    string line;
                    while ((line = process.StandardOutput.ReadLine()) != null)
                    {
                        output.AppendLine(line);
                        if (onLine != null && !onLine(line))
                        {
                            process.Kill();
                            break;
                        }
                    }
                    process.WaitForExit();
                    exitCode = process.ExitCode;
                }
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                errors.AppendLine(string.Format("找不到 {0}：{1}", program, ex.Message));
                exitCode = -1;
            }
            lock (errors) error = errors.ToString();
            return output.ToString();
        }

        internal static string Run(string program, string arguments, Func<string, bool> onLine, out string error)
        {
            int exitCode;
            return Run(program, arguments, onLine, out error, out exitCode);
        }
    }
}

namespace Microsoft.Expression.Encoder.Profiles
{
    public class Preset
    {
        internal Preset(string name, int width, int height, int videoBitrate)
        {
            Name = name;
            Width = width;
            Height = height;
            VideoBitrate = videoBitrate;
        }

        public string Name { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        /// <summary>Kilobits per second.</summary>
        public int VideoBitrate { get; private set; }
    }

    public static class Presets
    {
        public static readonly Preset VC1256kDSLVBR = new Preset("VC-1 256k DSL VBR", 320, 240, 256);
        public static readonly Preset VC1512kDSLVBR = new Preset("VC-1 512k DSL VBR", 640, 480, 512);
        public static readonly Preset VC1HD720pVBR = new Preset("VC-1 HD 720p VBR", 1280, 720, 4000);
        public static readonly Preset VC1HD1080pVBR = new Preset("VC-1 HD 1080p VBR", 1920, 1080, 8000);
        public static readonly Preset VC1Xbox360HD720p = new Preset("VC-1 Xbox 360 HD 720p", 1280, 720, 6000);
        public static readonly Preset VC1Xbox360HD1080p = new Preset("VC-1 Xbox 360 HD 1080p", 1920, 1080, 10000);
    }

    /// <summary>Windows Media output; the job always writes WMV.</summary>
    public class WindowsMediaOutputFormat
    {
    }
}

namespace Microsoft.Expression.Encoder.Devices
{
    public enum EncoderDeviceType { Audio, Video }

    public class EncoderDevice
    {
        public EncoderDevice(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public static class EncoderDevices
    {
        /// <summary>The devices of a type: none are found here.</summary>
        public static Collection<EncoderDevice> FindDevices(EncoderDeviceType deviceType)
        {
            // This stub finds no devices of any type, unlike Expression Encoder, which returns the
            // audio or video capture devices present on the machine.
            return new Collection<EncoderDevice>();
        }
    }
}

namespace Microsoft.Expression.Encoder.ScreenCapture
{
    public class ScreenCaptureEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Records CaptureRectangle with ffmpeg (gdigrab on Windows, else x11grab on $DISPLAY) into
    /// OutputScreenCaptureFileName, as Matroska whatever the file is named. Pause ends the part being
    /// recorded and Resume starts the next; Stop ends ffmpeg with "q", joins the parts into the file and
    /// then reports the capture finished.
    /// </summary>
    public class ScreenCaptureJob : IDisposable
    {
        private readonly List<string> parts = new List<string>();
        private Process ffmpeg;

        public ScreenCaptureJob()
        {
            AudioDeviceSources = new Collection<EncoderDevice>();
        }

        public string OutputPath { get; set; }
        public string OutputScreenCaptureFileName { get; set; }
        public bool CaptureMouseCursor { get; set; }
        /// <summary>
        /// Stored but never read, so no flashing border appears around the captured area, unlike
        /// Expression Encoder, which draws one when this is true.
        /// </summary>
        public bool ShowFlashingBoundary { get; set; }
        public Rectangle CaptureRectangle { get; set; }
        /// <summary>
        /// Devices added here are never passed to ffmpeg, so recordings carry no sound, whereas
        /// Expression Encoder records the chosen audio sources along with the screen.
        /// </summary>
        public Collection<EncoderDevice> AudioDeviceSources { get; private set; }
        public bool IsRunning { get; private set; }
        public bool IsPaused { get; private set; }

        public event EventHandler<ScreenCaptureEventArgs> ScreenCaptureFinished;

        public void AddAudioDeviceSource(EncoderDevice device)
        {
            AudioDeviceSources.Add(device);
        }

        public void RemoveAudioDeviceSource(EncoderDevice device)
        {
            AudioDeviceSources.Remove(device);
        }

        public void Start()
        {
            if (IsRunning) return;
            parts.Clear();
            StartPart();
            IsRunning = true;
            IsPaused = false;
        }

        public void Pause()
        {
            if (!IsRunning || IsPaused) return;
            StopPart();
            IsPaused = true;
        }

        public void Resume()
        {
            if (!IsPaused) return;
            StartPart();
            IsPaused = false;
        }

        public void Stop()
        {
            if (!IsRunning) return;
            if (!IsPaused) StopPart();
            IsRunning = false;
            IsPaused = false;

            string list = OutputScreenCaptureFileName + ".txt";
            File.WriteAllLines(list, parts.Where(File.Exists).Select(part => string.Format("file '{0}'", part.Replace("'", @"'\''"))));
            string error;
            // Expression Encoder saves captures in its own screen capture format, while here the
            // joined parts are always written as Matroska.
            Ffmpeg.Run("ffmpeg", string.Format("-y -v error -f concat -safe 0 -i \"{0}\" -c copy -f matroska \"{1}\"", list, OutputScreenCaptureFileName), null, out error);
            File.Delete(list);
            parts.ForEach(File.Delete);
            if (ScreenCaptureFinished != null) ScreenCaptureFinished(this, new ScreenCaptureEventArgs());
        }

        private void StartPart()
        {
            string part = string.Format("{0}.{1}.mkv", OutputScreenCaptureFileName, parts.Count);
            Rectangle r = CaptureRectangle;
            string input = Environment.OSVersion.Platform == PlatformID.Win32NT
                ? string.Format("-f gdigrab -offset_x {0} -offset_y {1} -video_size {2}x{3} -i desktop", r.X, r.Y, r.Width, r.Height)
                : string.Format("-f x11grab -video_size {2}x{3} -i {4}+{0},{1}", r.X, r.Y, r.Width, r.Height, Environment.GetEnvironmentVariable("DISPLAY"));
            ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg", string.Format("-y -v error -nostats -framerate 15 -draw_mouse {0} {1} -pix_fmt yuv420p -c:v libx264 -preset:v ultrafast -f matroska \"{2}\"",
                CaptureMouseCursor ? 1 : 0, input, part)) { UseShellExecute = false, CreateNoWindow = true, RedirectStandardInput = true });
            parts.Add(part);
        }

        /// <summary>Asks ffmpeg to finish the part ("q") and waits for it to close the file.</summary>
        private void StopPart()
        {
            if (!ffmpeg.HasExited)
            {
                ffmpeg.StandardInput.Write("q");
                ffmpeg.StandardInput.Close();
            }
            if (!ffmpeg.WaitForExit(10000)) ffmpeg.Kill();
            ffmpeg.Dispose();
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
