/*
 * Wraps one ScreenData object and drives recording through one of two back ends, chosen by
 * screenData.IsMicrosoftEncoder: an encoder Job that can pause and resume, or an FfmpegJob that
 * can only stop. Start, Stop and Pause flip the private isRecording and isPaused flags through the
 * property setters. Those setters also raise change notifications for the read-only properties
 * computed from the flags (IsIdle, CanPause), so bound views stay in step. ScreenData must be
 * assigned before any other member is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DirectShowLib;
using SimpleMvvmToolkit;

namespace MicroVideo
{
    /// <summary>
    /// 屏幕录制的业务方法：开始、暂停、停止录制，选择麦克风和绘图工具
    /// </summary>
    public class ScreenCaptureViewModel : ViewModelBase<ScreenCaptureViewModel>
    {
        /// <summary>
        /// Every member except CanPause dereferences this without a null check.
        /// </summary>
        private ScreenData screenData;
        private bool isRecording;
        private bool isPaused;

        public ScreenData ScreenData
        {
            get { return screenData; }
            set
            {
                screenData = value;
                NotifyPropertyChanged("ScreenData");
                // CanPause reads screenData.IsMicrosoftEncoder, so replacing the data can change
                // it.
                NotifyPropertyChanged("CanPause");
            }
        }

        public bool IsRecording
        {
            get { return isRecording; }
            private set
            {
                isRecording = value;
                NotifyPropertyChanged("IsRecording");
                // IsIdle and CanPause have no setters and are computed from isRecording, so their
                // notifications are raised here.
                NotifyPropertyChanged("IsIdle");
                NotifyPropertyChanged("CanPause");
            }
        }

        public bool IsIdle
        {
            get { return !isRecording; }
        }

        public bool IsPaused
        {
            get { return isPaused; }
            private set
            {
                isPaused = value;
                NotifyPropertyChanged("IsPaused");
            }
        }

        /// <summary>
        /// ffmpeg 的屏幕录制不能暂停，只有 Expression Encoder 录制中可以暂停
        /// </summary>
        public bool CanPause
        {
            // Example: recording through ffmpeg gives false here, so Pause returns without doing
            // anything.
            get { return isRecording && screenData != null && screenData.IsMicrosoftEncoder; }
        }

        /// <summary>
        /// 可选的麦克风：Expression Encoder 找到的设备，或者 ffmpeg 使用的 DirectShow 设备
        /// </summary>
        public IEnumerable<string> AudioNames
        {
            get
            {
                if (screenData.IsMicrosoftEncoder)
                {
                    // On the encoder path the names are the keys of the device dictionary that
                    // SelectAudio looks up.
                    return screenData.AudioItems.Keys.ToList();
                }
                try
                {
                    // Any failure while listing DirectShow audio inputs falls through to the empty
                    // list below rather than throwing into the binding.
                    return DsDevice.GetDevicesOfCat(FilterCategory.AudioInputDevice).Select(d => d.Name).ToList();
                }
                catch
                {
                    return new List<string>();
                }
            }
        }

        /// <summary>
        /// 选择录音的麦克风，null 为不录音
        /// </summary>
        public void SelectAudio(string name)
        {
            if (screenData.IsMicrosoftEncoder)
            {
                // A new dictionary replaces the old selection on each call. A null or unknown name
                // leaves it empty, which records no audio.
                Dictionary<string, object> selected = new Dictionary<string, object>();
                object device;
                if (name != null && screenData.AudioItems.TryGetValue(name, out device))
                {
                    selected.Add(name, device);
                }
                screenData.SelectedAudioItems = selected;
            }
            else
            {
                screenData.AudioName = name;
            }
        }

        public ICommand DrawTypeCommand
        {
            // A new command object is built on each get. Enum.Parse throws if the parameter is not
            // a DrawType member name.
            get { return new DelegateCommand<string>(name => screenData.DrawTypeTool = (DrawType)Enum.Parse(typeof(DrawType), name)); }
        }

        public ICommand DrawColorCommand
        {
            get { return new DelegateCommand<string>(name => screenData.DrawColorTool = (DrawColor)Enum.Parse(typeof(DrawColor), name)); }
        }

        /// <summary>
        /// 开始录制。录制区域按 view 的宽度换算为屏幕像素。
        /// </summary>
        public void Start(Window view)
        {
            // A second Start while recording is ignored.
            if (isRecording)
            {
                return;
            }
            if (screenData.IsMicrosoftEncoder)
            {
                // Only the encoder path prepares its audio source here, before its Start call.
                screenData.SetAudioSource();
            }
            // Recording counts as started only if Start returns a non-empty string. Null or empty
            // leaves IsRecording false, so Stop and Pause stay no-ops.
            IsRecording = !string.IsNullOrEmpty(screenData.Start(view));
        }

        /// <summary>
        /// 停止录制，录好的文件由 ScreenData 的 StopCapture 送出
        /// </summary>
        public void Stop()
        {
            if (!isRecording)
            {
                return;
            }
            IsRecording = false;
            // Both flags are cleared before the job is told to stop.
            IsPaused = false;
            if (screenData.IsMicrosoftEncoder)
            {
                screenData.Job.Stop();
            }
            else if (screenData.FfmpegJob != null)
            {
                screenData.FfmpegJob.Stop();
            }
        }

        /// <summary>
        /// 暂停或继续录制
        /// </summary>
        public void Pause()
        {
            if (!CanPause)
            {
                return;
            }
            // Example: the first call pauses and sets IsPaused true; the next call resumes. The
            // flag flips only after the job call returns.
            if (isPaused)
            {
                screenData.Job.Resume();
            }
            else
            {
                screenData.Job.Pause();
            }
            IsPaused = !isPaused;
        }
    }
}
