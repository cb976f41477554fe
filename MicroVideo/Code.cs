/*
 * Holds the settings and state for one screen recording and runs it with one of two back ends, the
 * Expression Encoder ScreenCaptureJob or an ffmpeg process, chosen once by the constructor flag.
 * The capture area is kept twice: an outer Screen* rectangle and an inner Left/Top/Width/Height
 * rectangle inset by Wiggle, with each edge snapped to a multiple of 4. Start converts the inner
 * rectangle from window units to pixels, builds a time-stamped output name and starts the chosen
 * back end. When either back end finishes, the class raises StopCapture with the output file name.
 * A few WPF converters and an event-args class support binding and that notification.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LanvorioHelperLibrary;
using System.Drawing.Imaging;
using System.Drawing;
using System.IO;

namespace MicroVideo
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Data;
    using System.Runtime.CompilerServices;
    using Microsoft.Expression.Encoder;
    using Microsoft.Expression.Encoder.Devices;
    using Microsoft.Expression.Encoder.ScreenCapture;
    using Lanvorio.Ffmpeg;
    using SystemInformation = System.Windows.Forms.SystemInformation;


    /// <summary>
    /// Tool values are matched by name in DrawTypeConverter, so renaming a member changes which
    /// binding parameter selects it.
    /// </summary>
    public enum DrawType
    {
        none,
        line,
        rect,
        ellipse
    }

    /// <summary>
    /// Matched by name in DrawColorConverter, as with DrawType.
    /// </summary>
    public enum DrawColor
    {
        red,
        yellow,
        blue,
        green,
        barry
    }

    /// <summary>
    /// 录制截图参数
    /// </summary>
    public class ScreenData:INotifyPropertyChanged       // MvvmToolkit中Binable相当于此类的内容，最好可以绑定到MVVM的相关类
    {
        /// <summary>
        /// Picks the back end: true uses Job and the audio device lists, false uses FfmpegJob.
        /// </summary>
        public bool IsMicrosoftEncoder { get; set; }

        private Window parent;
        /// <summary>
        /// Start assigns this. Its Width sets the pixel scale, and its Dispatcher and Close are
        /// used when a recording ends or fails.
        /// </summary>
        public Window Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        /// <summary>
        /// Created only when the constructor gets true. It stays null on the ffmpeg path.
        /// </summary>
        public ScreenCaptureJob Job;                             // 屏幕录制参数类

        /// <summary>
        /// A new instance is created on each ffmpeg Start.
        /// </summary>
        public FfmpegBase FfmpegJob;                             // Ffmpeg 屏幕录制参数类

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised by both back ends with the finished file name. On the ffmpeg path it is raised
        /// only when the process ends without error.
        /// </summary>
        public event EventHandler<CaptureEventArgs> StopCapture;

        private ObservableCollection<EncoderDevice> m_AudioDevices;                         // 声音捕捉设备（麦克风）
        /// <summary>
        /// Video rectangle computed from the capture area by the VideoSize setter.
        /// </summary>
        private int videoWidth;
        private int videoHeight;
        private int videoX;
        private int videoY;
        private int videoSize;
        private bool isFullScreen;
        /// <summary>
        /// Outer capture rectangle. The width, height, left and top fields below hold the inner
        /// rectangle, inset by Wiggle on each side.
        /// </summary>
        private int screenWidth;                                   // 屏幕捕捉参数
        private int screenHeight;
        private int width;
        private int height;
        private int screenX;
        private int screenY;
        private int left;
        private int top;
        private string outputPath;
        private string mediaName;

        public string AudioName { get; set; }

        private DrawType drawTypeTool;
        private DrawColor drawColorTool;
        private double thickNess;
        private double wiggle;
        private double opacity;

        /// <summary>
        /// Set from the finishing back end just before StopCapture is raised.
        /// </summary>
        public string OutFullFileName { get; set; }

        /// <summary>
        /// Raised on the UI thread each time the ffmpeg process exits, whether or not it failed.
        /// </summary>
        public event EventHandler<EventArgs> StopFfmpeg;

        private Dictionary<string, object> _audioItems;
        /// <summary>
        /// Every audio device found, keyed by device name.
        /// </summary>
        public Dictionary<string, object> AudioItems
        {
            get { return _audioItems; }
            set
            {
                _audioItems = value;
                onPropChanged("AudioItems");
            }
        }

        private Dictionary<string, object> _selectedAudioItems;
        /// <summary>
        /// SetupJob fills this with only the first device found, and SetAudioSource() adds each
        /// entry in it to Job.
        /// </summary>
        public Dictionary<string, object> SelectedAudioItems
        {
            get { return _selectedAudioItems; }
            set
            {
                _selectedAudioItems = value;
                onPropChanged("SelectedAudioItems");
            }
        }


        private void OnStopCapture(CaptureEventArgs e)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // null check and the call cannot cause a null call.
            EventHandler<CaptureEventArgs> handler = StopCapture;
            if (handler != null)
                handler(this, e);
        }

        private void OnStopFfmpeg(EventArgs e)
        {
            EventHandler<EventArgs> handler = StopFfmpeg;
            if (handler != null)
                handler(this, e);
        }

        public ObservableCollection<EncoderDevice> AudioDevices             // 可用于屏幕录像时录制声音源集合
        {
            get { return m_AudioDevices; }
            set
            {
                m_AudioDevices = value;
                onPropChanged("AudioDevices");
            }
        }

        /// <summary>
        /// When set, ffmpeg streams to this URL instead of writing the file.
        /// </summary>
        public string LiveServerUrl { get; set; }

        public int VideoWidth
        {
            get { return videoWidth; }
            set
            {
                videoWidth = value;
                onPropChanged("VideoWidth");
            }
        }

        public int VideoHeight
        {
            get { return videoHeight; }
            set
            {
                videoHeight = value;
                onPropChanged("VideoHeight");
            }
        }

        public int VideoX
        {
            get { return videoX; }
            set
            {
                videoX = value;
                onPropChanged("VideoX");
            }
        }

        public int VideoY
        {
            get { return videoY; }
            set
            {
                videoY = value;
                onPropChanged("VideoY");
            }
        }

        /// <summary>
        /// 0 makes the video rectangle equal to the capture area, and 1 to 4 give a quarter-size
        /// rectangle in the top-left, top-right, bottom-left or bottom-right corner. Any other
        /// value is stored and leaves the rectangle unchanged. Only the Video* setters raise
        /// notifications; this setter raises none for VideoSize.
        /// </summary>
        public int VideoSize
        {
            get { return videoSize; }
            set
            {
                videoSize = value;
                if (videoSize == 0)
                {
                    VideoWidth = ScreenWidth;
                    VideoHeight = ScreenHeight;
                    VideoX = ScreenX;
                    VideoY = ScreenY;
                }
                else if (videoSize == 1)
                {
                    VideoWidth = ScreenWidth / 4;
                    VideoHeight = ScreenHeight / 4;
                    VideoX = ScreenX;
                    VideoY = ScreenY;
                }
                else if (videoSize == 2)
                {
                    VideoWidth = ScreenWidth / 4;
                    VideoHeight = ScreenHeight / 4;
                    // Right column: with ScreenX 100 and ScreenWidth 1024, the width is 256 and
                    // VideoX is 100 + 768 = 868.
                    VideoX = ScreenX + ScreenWidth * 3 / 4;
                    VideoY = ScreenY;
                }
                else if (videoSize == 3)
                {
                    VideoWidth = ScreenWidth / 4;
                    VideoHeight = ScreenHeight / 4;
                    VideoX = ScreenX;
                    VideoY = ScreenY + ScreenHeight * 3 / 4;
                }
                else if (videoSize == 4)
                {
                    VideoWidth = ScreenWidth / 4;
                    VideoHeight = ScreenHeight / 4;
                    VideoX = ScreenX + ScreenWidth * 3 / 4;
                    VideoY = ScreenY + ScreenHeight * 3 / 4;
                }
            }
        }

        public bool IsFullScreen
        {
            get { return isFullScreen; }
            set { isFullScreen = value; }
        }

        public int ScreenWidth
        {
            get { return screenWidth; }
            set
            {
                screenWidth = value;
                // Rounds up to a multiple of 4, so 1021 becomes 1024.
                screenWidth += screenWidth % 4 == 0 ? 0 : (4 - screenWidth % 4);
                // The inner width loses Wiggle on both sides, truncated to int. With Wiggle 5,
                // 1024 gives 1014, which FixScreenArea then rounds down to 1012.
                width = screenWidth - 2 * (int)wiggle;
                FixScreenArea();
                onPropChanged("ScreenWidth");
            }
        }

        public int ScreenHeight
        {
            get { return screenHeight; }
            set
            {
                screenHeight = value;
                screenHeight += screenHeight % 4 == 0 ? 0 : (4 - screenHeight % 4);
                height = screenHeight - 2 * (int)wiggle;
                FixScreenArea();
                onPropChanged("ScreenHeight");
            }
        }

        public int Width
        {
            get { return width; }
            set
            {
                // Works opposite to ScreenWidth: the inner width is snapped down first, then the
                // outer width is rebuilt from it. For example, 1013 becomes 1012, and with Wiggle
                // 5 the outer width is 1022, rounded up to 1024. The ScreenWidth setter is not
                // run, so the inner width is not derived again.
                width = value;
                FixScreenArea();
                screenWidth = width + 2 * (int)wiggle;
                screenWidth += screenWidth % 4 == 0 ? 0 : (4 - screenWidth % 4);
                onPropChanged("Width");
                onPropChanged("ScreenWidth");
            }
        }

        /// <summary>
        /// Same as Width, for the vertical size.
        /// </summary>
        public int Height
        {
            get { return height; }
            set
            {
                height = value;
                FixScreenArea();
                screenHeight = height + 2 * (int)wiggle;
                screenHeight += screenHeight % 4 == 0 ? 0 : (4 - screenHeight % 4);
                onPropChanged("Height");
                onPropChanged("ScreenHeight");
            }
        }

        public int ScreenX
        {
            get { return screenX; }
            set
            {
                screenX = value;
                // (-screenX) % 4 is negative for a positive screenX, so this rounds down: 103
                // gives -3, which makes 100.
                screenX += screenX % 4 == 0 ? 0 : -screenX % 4;
                // The inner left edge is the outer edge plus Wiggle, and FixScreenArea then rounds
                // it up: 100 + 5 = 105 becomes 108.
                left = screenX + (int)wiggle;
                FixScreenArea();
                onPropChanged("ScreenX");
            }
        }

        public int ScreenY
        {
            get { return screenY; }
            set
            {
                screenY = value;
                // Same as ScreenX, for the vertical position.
                screenY += screenY % 4 == 0 ? 0 : -screenY % 4;
                top = screenY + (int)wiggle;
                FixScreenArea();
                onPropChanged("ScreenY");
            }
        }

        public int Left
        {
            get { return left; }
            set
            {
                left = value;
                onPropChanged("Left");
            }
        }

        public int Top
        {
            get { return top; }
            set
            {
                top = value;
                onPropChanged("Top");
            }
        }

        public string OutputPath
        {
            get { return outputPath; }
            set
            {
                outputPath = value;
                onPropChanged("OutputPath");
            }
        }

        /// <summary>
        /// This setter raises no change notification, unlike most of the others.
        /// </summary>
        public string MediaName
        {
            get { return mediaName; }
            set
            {
                mediaName = value;
            }
        }

        public DrawType DrawTypeTool
        {
            get { return drawTypeTool; }
            set
            {
                drawTypeTool = value;
                onPropChanged("DrawTypeTool");
            }
        }

        public DrawColor DrawColorTool
        {
            get { return drawColorTool; }
            set
            {
                drawColorTool = value;
                onPropChanged("DrawColorTool");
            }
        }

        public double ThickNess
        {
            get { return thickNess; }
            set
            {
                thickNess = value;
                onPropChanged("ThickNess");
            }
        }

        /// <summary>
        /// Wiggle is read only when the Screen*, Width and Height setters run. Set it before them,
        /// because changing it afterwards does not move the rectangles.
        /// </summary>
        public double Wiggle
        {
            get { return wiggle; }
            set
            {
                wiggle = value;
                onPropChanged("Wiggle");
            }
        }

        public double Opacity
        {
            get { return opacity; }
            set
            {
                opacity = value;
                onPropChanged("Opacity");
            }
        }

        /// <summary>
        /// With false, Job and both audio dictionaries stay null, so SetupJob and the
        /// SetAudioSource overloads belong to the encoder path only.
        /// </summary>
        public ScreenData(bool isEncoder)
        {
            IsMicrosoftEncoder = isEncoder;
            if (isEncoder)
            {
                Job = new ScreenCaptureJob();           // 初始化屏幕录制和截图参数
                AudioItems = new Dictionary<string, object>();
                SelectedAudioItems = new Dictionary<string, object>();
                SetupJob();                             // 根据参数进行屏幕录制设置
            }
        }

        /// <summary>
        /// 设置相关参数
        /// </summary>
        private void SetupJob()
        {
            // 录屏时的声音源
            AudioDevices = new ObservableCollection<EncoderDevice>(EncoderDevices.FindDevices(EncoderDeviceType.Audio));      // 找到录音设备
            // Clearing first means a repeated call does not mix old and new devices.
            AudioItems.Clear();
            SelectedAudioItems.Clear();
            // Marks that the first device has been preselected, so the selection holds exactly one
            // device when any are found and none when the list is empty.
            bool isFirst = false;
            foreach (EncoderDevice item in AudioDevices)
            {
                // Dictionary.Add throws if two devices report the same name.
                AudioItems.Add(item.Name, item);
                if (!isFirst)
                {
                    SelectedAudioItems.Add(item.Name, item);
                    isFirst = true;
                }
            }
        }

        private void onPropChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// 开始录制
        /// </summary>
        /// <param name="win"></param>
        public string Start(Window win)
        {
            try
            {
                parent = win;
                // Creates the missing folders one level at a time. For D:\A\B, the first part plus
                // a backslash gives the root D:\, and then D:\A and D:\A\B are created if absent.
                // Any exception here, including a null outputPath, ends in the catch below.
                if (!Directory.Exists(outputPath))
                {
                    string[] ps = outputPath.Split('\\');
                    string path = ps[0] + "\\";
                    for (int i = 1; i < ps.Length; i++)
                    {
                        path = Path.Combine(path, ps[i]);
                        if (!Directory.Exists(path))
                        {
                            Directory.CreateDirectory(path);
                        }
                    }

                }
                if (IsMicrosoftEncoder)
                {
                    // Removing the handler before adding it keeps repeated Start calls from
                    // attaching it twice and raising StopCapture more than once.
                    Job.ScreenCaptureFinished -= new EventHandler<ScreenCaptureEventArgs>(Job_ScreenCaptureFinished);
                    Job.ScreenCaptureFinished += new EventHandler<ScreenCaptureEventArgs>(Job_ScreenCaptureFinished);

                    if (!String.IsNullOrEmpty(outputPath))
                        Job.OutputPath = outputPath;

                    Job.CaptureMouseCursor = true;
                    Job.ShowFlashingBoundary = true;
                    double ww = SystemInformation.VirtualScreen.Width;
                    double wh = SystemInformation.VirtualScreen.Height;
                    if (isFullScreen)
                    {
                        // The virtual screen size is rounded down to a multiple of 4.
                        wh = wh + (wh % 4 == 0 ? 0 : -wh % 4);
                        ww = ww + (ww % 4 == 0 ? 0 : -ww % 4);
                        Job.CaptureRectangle = new System.Drawing.Rectangle(0, 0, (int)ww, (int)wh);
                    }
                    else
                    {
                        // One factor converts window units to pixels for both axes, taken from the
                        // ratio of virtual-screen width to parent width. For example, 1920 / 1280
                        // = 1.5, so left 100 becomes 150 and width 800 becomes 1200.
                        double realW = ww / parent.Width;
                        int iX = (int)(left * realW);
                        int iY = (int)(top * realW);
                        int wW = (int)(width * realW);
                        int wH = (int)(height * realW);
                        // The size is clamped to the screen before rounding, so rounding down
                        // cannot push it past the screen edge.
                        if (wW > ww) wW = (int)ww;
                        if (wH > wh) wH = (int)wh;
                        // The origin is rounded up and the size is rounded down to multiples of 4,
                        // e.g. 150 becomes 152 and 1202 becomes 1200.
                        iX += iX % 4 == 0 ? 0 : 4 - iX % 4;
                        iY += iY % 4 == 0 ? 0 : 4 - iY % 4;
                        wH += wH % 4 == 0 ? 0 : -wH % 4;
                        wW += wW % 4 == 0 ? 0 : -wW % 4;
                        // A negative origin is moved to 0 and the size shrinks by the same amount,
                        // so the right or bottom edge stays where it was.
                        if (iX < 0)
                        {
                            wW += iX;
                            iX = 0;
                        }
                        if (iY < 0)
                        {
                            wH += iY;
                            iY = 0;
                        }
                        // Finally the size is trimmed so the rectangle ends at the screen edge.
                        if (iX + wW > ww) wW = (int)ww - iX;
                        if (iY + wH > wh) wH = (int)wh - iY;
                        Job.CaptureRectangle = new System.Drawing.Rectangle(iX, iY, wW, wH);
                    }

                    string newName = mediaName;
                    if (String.IsNullOrEmpty(newName))
                        newName = "微课程";

                    // The name follows the pattern name_yyyyMMdd_HHmmss.xesc, in the output
                    // folder. The format index {6} puts the media name first.
                    Job.OutputScreenCaptureFileName = Path.Combine(outputPath, string.Format("{6}_{0}{1}{2}_{3}{4}{5}.xesc", DateTime.Now.Year.ToString(),
                       DateTime.Now.Month.ToString("d2"), DateTime.Now.Day.ToString("d2"), DateTime.Now.Hour.ToString("d2"),
                       DateTime.Now.Minute.ToString("d2"), DateTime.Now.Second.ToString("d2"), newName));             // 生成的文件名

                    Job.Start();
                    // Returns the output name as soon as capture starts. StopCapture reports it
                    // again when the job finishes.
                    return Job.OutputScreenCaptureFileName;
                }
                else
                {
                    string sVideo = "";
                    string sAudio = "";
                    // Same conversion and clamping as the encoder branch. For full screen, sVideo
                    // stays empty, so gdigrab captures the whole desktop.
                    if (!isFullScreen)
                    {
                        double ww = SystemInformation.VirtualScreen.Width;
                        double wh = SystemInformation.VirtualScreen.Height;
                        double realW = ww / parent.Width;
                        int iX = (int)(left * realW);
                        int iY = (int)(top * realW);
                        int wW = (int)(width * realW);
                        int wH = (int)(height * realW);
                        if (wW > ww) wW = (int)ww;
                        if (wH > wh) wH = (int)wh;
                        iX += iX % 4 == 0 ? 0 : 4 - iX % 4;
                        iY += iY % 4 == 0 ? 0 : 4 - iY % 4;
                        wH += wH % 4 == 0 ? 0 : -wH % 4;
                        wW += wW % 4 == 0 ? 0 : -wW % 4;
                        if (iX < 0)
                        {
                            wW += iX;
                            iX = 0;
                        }
                        if (iY < 0)
                        {
                            wH += iY;
                            iY = 0;
                        }
                        if (iX + wW > ww) wW = (int)ww - iX;
                        if (iY + wH > wh) wH = (int)wh - iY;
                        sVideo = string.Format("-offset_x {0} -offset_y {1} -video_size {2}x{3}", iX, iY, wW, wH);
                    }
                    if (!String.IsNullOrEmpty(AudioName))
                    {
                        // Embedded double quotes in the device name are backslash-escaped so the
                        // dshow argument stays one quoted value.
                        sAudio = string.Format("-f dshow -i audio=\"{0}\"", AudioName.Replace("\"", "\\\""));
                    }
                    string newName = mediaName;
                    if (String.IsNullOrEmpty(newName))
                        newName = "微课程";

                    string filePath = Path.Combine(outputPath, string.Format("{6}_{0}{1}{2}_{3}{4}{5}.mp4", DateTime.Now.Year.ToString(),
                       DateTime.Now.Month.ToString("d2"), DateTime.Now.Day.ToString("d2"), DateTime.Now.Hour.ToString("d2"),
                       DateTime.Now.Minute.ToString("d2"), DateTime.Now.Second.ToString("d2"), newName));             // 生成的文件名

                    FfmpegJob = new FfmpegBase();
                    FfmpegJob.FfmpegPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg\\ffmpeg.exe");
                    FfmpegJob.TargetFile = filePath;
                    // Without a URL, ffmpeg writes an MP4 to filePath and -y overwrites any
                    // existing file. With a URL, it streams FLV there, but Start still returns
                    // filePath and TargetFile still holds it.
                    if (String.IsNullOrEmpty(LiveServerUrl))
                        FfmpegJob.CmdArguments = string.Format("-v error -f gdigrab -framerate 15 {0} -i desktop {1} -pix_fmt yuv420p -c:a aac -vcodec libx264 -preset:v ultrafast -tune:v zerolatency -y \"{2}\"",
                                sVideo, sAudio, filePath);
                    else
                        FfmpegJob.CmdArguments = string.Format("-v error -f gdigrab -framerate 15 {0} -i desktop {1} -pix_fmt yuv420p -c:a aac -vcodec libx264 -preset:v ultrafast -tune:v zerolatency -f flv \"{2}\"",
                                sVideo, sAudio, LiveServerUrl.Replace("\"", "\\\""));
                    // The Exited handler is attached after the process starts.
                    FfmpegJob.Start();
                    FfmpegJob.Exited += new FfmpegBase.ExitedHandle(FfmpegJob_Exited);
                    return filePath;
                }
            }
            catch (Exception ex)
            {
                // On any failure the message is shown and the window passed to Start is closed
                // later through its dispatcher. Callers then receive an empty string.
                MessageBox.Show(ex.Message, "错误");
                Parent.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Parent.Close();
                    }));
            }
            return String.Empty;
        }

        void FfmpegJob_Exited(object sender, ExitedEventArgs e)
        {
            try
            {
                // The exit notification is moved to the UI thread through Parent's dispatcher. The
                // surrounding catch covers only scheduling, not exceptions thrown later inside
                // this action.
                Parent.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // 任务执行完毕
                    if (e.HasError)
                    {
                        MessageBox.Show(string.Format("错误：\r\n{0}", e.Message), "信息", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    else
                    {
                        // On success, the path reported by ffmpeg becomes the result and is passed
                        // to StopCapture.
                        OutFullFileName = e.TargetFile;
                        OnStopCapture(new CaptureEventArgs(OutFullFileName));
                    }
                    // Raised on both success and error, after any StopCapture.
                    OnStopFfmpeg(new EventArgs());
                }));
            }
            catch { }
        }

        /// <summary>
        /// 截图结束后，通知录制文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Job_ScreenCaptureFinished(object sender, ScreenCaptureEventArgs e)
        {
            // On the encoder path, the name assigned in Start is the result.
            OutFullFileName = Job.OutputScreenCaptureFileName;
            OnStopCapture(new CaptureEventArgs(Job.OutputScreenCaptureFileName));
        }

        public void SetAudioSource()
        {
            // Each device gets its own try, so one device that cannot be added shows a message and
            // the rest are still added.
            foreach (var item in SelectedAudioItems)
            {
                try
                {
                    EncoderDevice device = item.Value as EncoderDevice;
                    if (device != null)
                        Job.AddAudioDeviceSource(device);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, "错误");
                }
            }
        }

        public void SetAudioSource(int index)
        {
            // Enumerates the devices again, so index refers to the current list, not AudioItems.
            // An index past the end throws ArgumentOutOfRangeException.
            AudioDevices = new ObservableCollection<EncoderDevice>(EncoderDevices.FindDevices(EncoderDeviceType.Audio));
            // Only the first existing source is removed before the new one is added.
            if (Job.AudioDeviceSources.Count > 0)
                Job.RemoveAudioDeviceSource(Job.AudioDeviceSources[0]);

            // A negative index passes null instead of a device.
            Job.AddAudioDeviceSource(index < 0 ? null : AudioDevices[index]);
        }

        public void FixScreenArea()
        {
            // For non-negative values, left and top are rounded up and width and height rounded
            // down to multiples of 4, which can only shrink the inner rectangle. Notifications are
            // raised for all four values even when nothing changed.
            left += left % 4 == 0 ? 0 : 4 - left % 4;
            top += top % 4 == 0 ? 0 : 4 - top % 4;
            height += height % 4 == 0 ? 0 : -height % 4;
            width += width % 4 == 0 ? 0 : -width % 4;
            onPropChanged("Width");
            onPropChanged("Height");
            onPropChanged("Left");
            onPropChanged("Top");
        }
    }

    /// <summary>
    /// 屏幕截图大小信息
    /// </summary>
    public class RecordSize
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public string Name { get; set; }
    }

    [ValueConversion(typeof(DrawType), typeof(Boolean))]
    public class DrawTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns true when the enum member's name equals the converter parameter, e.g.
            // DrawType.rect with parameter "rect" gives true. The parameter must be a string.
            return Enum.GetName(typeof(DrawType), value) == (string)parameter;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns null for every input rather than an enum value.
            return null;
        }
    }

    [ValueConversion(typeof(DrawColor), typeof(Boolean))]
    public class DrawColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Same name comparison as DrawTypeConverter, for DrawColor.
            return Enum.GetName(typeof(DrawColor), value) == (string)parameter;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns null for every input rather than an enum value.
            return null;
        }
    }

    /// <summary>
    /// 屏幕截图完毕事件参数
    /// </summary>
    public class CaptureEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the recording's output file name. It defaults to empty but is replaced by whatever
        /// the constructor gets, including null.
        /// </summary>
        private string _fileName = "";
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        public CaptureEventArgs(string fileName)
        {
            _fileName = fileName;
        }
    }
}
