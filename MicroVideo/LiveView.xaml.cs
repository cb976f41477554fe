/*
 * Lets the user pick a live source (screen, DirectShow camera, video file or network stream) and a
 * target point, previews sources in VlcPlayView, and pushes the stream to the target by running
 * the bundled ffmpeg.exe. Start runs Validate, then a short ffmpeg probe of the target, and that
 * probe's Exited handler either reports the point busy or calls StartLive. StartLive hands the
 * screen source to ScreenCaptureView and closes this window; for the other sources it runs a
 * second ffmpeg job. m_ffmpegJob holds whichever job is running and lets the probe handler detect
 * Stop or close. The cboSource indices 0–3 select the same source in the layout, validation,
 * preview and argument code.
 */
using DirectShowLib;
using Lanvorio.Controls;
using Lanvorio.Ffmpeg;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace MicroVideo {

    public partial class LiveView : Window {

        /// <summary>
        /// Fills the device lists and hides every source-specific control; the real layout is set
        /// once Window_Loaded selects a source and cboSource_SelectionChanged runs.
        /// </summary>
        public LiveView() {
            InitializeComponent();

            // 视频和音频设备
            this.audioDeviceNames.Clear();
            this.videoDeviceNames.Clear();
            // Any exception during enumeration shows the DirectX message, and the lists are still
            // bound with whatever names were added before the failure, possibly none.
            try {
                foreach (var item in DsDevice.GetDevicesOfCat(FilterCategory.AudioInputDevice)) {
                    audioDeviceNames.Add(item.Name);
                }
                foreach (var item in DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice)) {
                    videoDeviceNames.Add(item.Name);
                }
            }
            catch  {
                MessageBox.Show("系统没有安装相应的 DirectX，请检查!");
            }
            // The combo boxes show the names of the DirectShow input devices; StartLive later
            // passes these names to ffmpeg's dshow input as they stand.
            cboAudio.ItemsSource = audioDeviceNames;
            cboVideo.ItemsSource = videoDeviceNames;

            // 视频源
            lblFile.Visibility = Visibility.Collapsed;
            txtFile.Visibility = Visibility.Collapsed;
            btnFile.Visibility = Visibility.Collapsed;
            lblUrl.Visibility = Visibility.Collapsed;
            txtUrl.Visibility = Visibility.Collapsed;
            btnPlay.Visibility = Visibility.Collapsed;
            txtStatus.Visibility = Visibility.Collapsed;
            lblAudio.Visibility = Visibility.Collapsed;
            cboAudio.Visibility = Visibility.Collapsed;
            lblVideo.Visibility = Visibility.Collapsed;
            cboVideo.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Field initializers run before the constructor body, so these lists already exist when
        /// the constructor clears and fills them.
        /// </summary>
        private List<string> videoDeviceNames = new List<string>();
        private List<string> audioDeviceNames = new List<string>();

        /// <summary>
        /// Selecting index 0 in each box raises its SelectionChanged handler, so the screen source
        /// and the public point are the starting layout when those boxes have items.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            if (cboAudio.Items.Count > 0) {
                cboAudio.SelectedIndex = 0;
            }
            if (cboVideo.Items.Count > 0) {
                cboVideo.SelectedIndex = 0;
            }

            if (cboSource.Items.Count > 0) {
                cboSource.SelectedIndex = 0;
            }
            if (cboTarget.Items.Count > 0) {
                cboTarget.SelectedIndex = 0;
            }
        }

        private void Window_Closed(object sender, EventArgs e) {
            // The probe or the live job ends with the window.
            if (m_ffmpegJob != null) {
                m_ffmpegJob.Stop();
                m_ffmpegJob = null;
            }
            // The screen source closes this window in StartLive and hands over to
            // ScreenCaptureView, so the main window is shown again unless that happened.
            if (!m_screenLive) {
                Application.Current.MainWindow.Show();
            }
        }

        /// <summary>
        /// Only indices 0–3 change the layout; with no selection (-1) the controls keep their
        /// current visibility. The screen source has no preview, so btnPlay is hidden for it.
        /// </summary>
        private void cboSource_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (cboSource.SelectedIndex == 0) {   // 屏幕
                lblFile.Visibility = Visibility.Collapsed;
                txtFile.Visibility = Visibility.Collapsed;
                btnFile.Visibility = Visibility.Collapsed;
                lblUrl.Visibility = Visibility.Collapsed;
                txtUrl.Visibility = Visibility.Collapsed;
                btnPlay.Visibility = Visibility.Collapsed;

                lblAudio.Visibility = Visibility.Collapsed;
                cboAudio.Visibility = Visibility.Collapsed;
                lblVideo.Visibility = Visibility.Collapsed;
                cboVideo.Visibility = Visibility.Collapsed;
            }
            else if (cboSource.SelectedIndex == 1) { // USB摄像头
                lblFile.Visibility = Visibility.Collapsed;
                txtFile.Visibility = Visibility.Collapsed;
                btnFile.Visibility = Visibility.Collapsed;
                lblUrl.Visibility = Visibility.Collapsed;
                txtUrl.Visibility = Visibility.Collapsed;
                btnPlay.Visibility = Visibility.Visible;

                lblAudio.Visibility = Visibility.Visible;
                cboAudio.Visibility = Visibility.Visible;
                lblVideo.Visibility = Visibility.Visible;
                cboVideo.Visibility = Visibility.Visible;
            }
            else if (cboSource.SelectedIndex == 2) { // 视频文件
                lblFile.Visibility = Visibility.Visible;
                txtFile.Visibility = Visibility.Visible;
                btnFile.Visibility = Visibility.Visible;
                lblUrl.Visibility = Visibility.Collapsed;
                txtUrl.Visibility = Visibility.Collapsed;
                btnPlay.Visibility = Visibility.Visible;

                lblAudio.Visibility = Visibility.Collapsed;
                cboAudio.Visibility = Visibility.Collapsed;
                lblVideo.Visibility = Visibility.Collapsed;
                cboVideo.Visibility = Visibility.Collapsed;
            }
            else if (cboSource.SelectedIndex == 3) { // 网络直播
                lblFile.Visibility = Visibility.Collapsed;
                txtFile.Visibility = Visibility.Collapsed;
                btnFile.Visibility = Visibility.Collapsed;
                lblUrl.Visibility = Visibility.Visible;
                txtUrl.Visibility = Visibility.Visible;
                btnPlay.Visibility = Visibility.Visible;

                lblAudio.Visibility = Visibility.Collapsed;
                cboAudio.Visibility = Visibility.Collapsed;
                lblVideo.Visibility = Visibility.Collapsed;
                cboVideo.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The target address box is shown only for a user-specified point; the public point uses
        /// the fixed address in GetLiveServer.
        /// </summary>
        private void cboTarget_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (cboTarget.SelectedIndex == 0) {   // 公共直播点
                lblUrlTo.Visibility = Visibility.Collapsed;
                txtUrlTo.Visibility = Visibility.Collapsed;
            }
            else if (cboTarget.SelectedIndex == 1) { // 指定直播点
                lblUrlTo.Visibility = Visibility.Visible;
                txtUrlTo.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Only an OK result writes the path, so cancelling keeps whatever file was chosen before.
        /// </summary>
        private void btnFile_Click(object sender, RoutedEventArgs e) {
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.Multiselect = false;
            dlg.Filter = "所有视频|*.wmv;*.mp4;*.flv;*.mkv;*.rmvb;*.f4v|所有文件|*.*";
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                txtFile.Text = dlg.FileName;
            }
        }

        /// <summary>
        /// Builds a VLC source string for the chosen source and opens a modal preview; the screen
        /// source leaves it empty, so nothing opens.
        /// </summary>
        private void btnPlay_Click(object sender, RoutedEventArgs e) {
            string strSource = string.Empty;
            if (cboSource.SelectedIndex == 1) {
                strSource = string.Format("dshow://:dshow-vdev={0}", cboVideo.SelectedItem == null ? "" : cboVideo.SelectedItem.ToString());
            }
            else if (cboSource.SelectedIndex == 2) {
                strSource = txtFile.LongText;
            }
            else if (cboSource.SelectedIndex == 3) {
                strSource = txtUrl.Text;
            }

            if (!string.IsNullOrEmpty(strSource)) {
                VlcPlayView view = new VlcPlayView();
                view.Width = 800;
                view.Height = 600;
                // Playback starts before ShowDialog, which blocks this handler until the preview
                // window closes.
                view.Play(strSource);
                view.ShowDialog();
            }
        }

        /// <summary>
        /// The checks run in order and the first one that fails shows its message and returns
        /// false. The screen source and the public point need no further input.
        /// </summary>
        private bool Validate() {
            if (cboSource.SelectedIndex < 0) {
                MessageBox.Show("必须选择视频源！", "信息", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }

            if (cboSource.SelectedIndex == 1) {
                if (cboVideo.SelectedItem == null) {
                    MessageBox.Show("必须视频设备！", "信息", MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }
            }
            else if (cboSource.SelectedIndex == 2) {
                if (string.IsNullOrEmpty(txtFile.Text)) {
                    MessageBox.Show("必须填写视频文件！", "信息", MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }
            }
            else if (cboSource.SelectedIndex == 3) {
                if (string.IsNullOrEmpty(txtUrl.Text)) {
                    MessageBox.Show("必须填写视频源网址！", "信息", MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }
            }

            if (cboTarget.SelectedIndex < 0) {
                MessageBox.Show("必须选择直播服务器！", "信息", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }
            if (cboTarget.SelectedIndex == 1) {
                if (string.IsNullOrEmpty(txtUrlTo.Text)) {
                    MessageBox.Show("必须填写直播点地址！", "信息", MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }
            }

            return true;
        }

        private void btnStart_Click(object sender, RoutedEventArgs e) {
            if (!Validate()) {
                return;
            }

            // Start stays disabled during the probe, so a second Start cannot run while the first
            // check is pending.
            btnStart.IsEnabled = false;
            btnStop.IsEnabled = true;
            txtStatus.Visibility = Visibility.Visible;
            txtStatus.Text = "检查直播点...";

            FfmpegBase ffmpegJob = new Lanvorio.Ffmpeg.FfmpegBase();
            ffmpegJob.FfmpegPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg\\ffmpeg.exe");
            // Probe run: only an input is given, so ffmpeg opens the target as a source and exits.
            // A point with nothing published sends no data, so reads time out after 5 seconds.
            // The Exited handler below reads its message to decide whether the point is busy.
            ffmpegJob.CmdArguments = string.Format("-rw_timeout 5000000 -i \"{0}\"", EscapeArgument(GetLiveServer()));
            // Held like the live job, so Stop and closing the window end the probe too.
            m_ffmpegJob = ffmpegJob;
            // The handler queues its work on the window's Dispatcher, so the buttons, the status
            // text and StartLive run on the UI thread.
            ffmpegJob.Exited += delegate(object s, ExitedEventArgs ee) {
                try {
                    this.Dispatcher.BeginInvoke(new Action(() => {
                        btnStart.IsEnabled = true;
                        btnStop.IsEnabled = false;
                        txtStatus.Visibility = Visibility.Collapsed;

                        // Stopped, or the window closed, while checking: no live stream follows.
                        if (m_ffmpegJob != ffmpegJob) {
                            return;
                        }
                        m_ffmpegJob = null;

                        // ffmpeg prints this text only after it has opened the input, so a match
                        // means a stream is already being published at the point. An idle point
                        // times out or fails with a different message, and the live stream then
                        // starts.
                        if (!string.IsNullOrEmpty(ee.Message) && ee.Message.IndexOf("At least one output file must be specified") >= 0) {
                            MessageBox.Show("该直播点正在直播中，请稍后！", "信息", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }

                        this.StartLive();
                    }));
                }
                catch {
                }
            };
            // Started only once the handler is attached, so a quick exit is not missed.
            ffmpegJob.Start();
        }

        /// <summary>
        /// Exited handler of the live job: it puts the buttons back in their idle state and shows
        /// ffmpeg's message only when the job reports an error.
        /// </summary>
        private void ffmpegJob_Exited(object sender, ExitedEventArgs e) {
            try {
                this.Dispatcher.BeginInvoke(new Action(() => {
                    btnStart.IsEnabled = true;
                    btnStop.IsEnabled = false;
                    txtStatus.Visibility = Visibility.Collapsed;

                    if (e.HasError) {
                        MessageBox.Show(string.Format("直播错误了！\r\n{0}", e.Message), "信息", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }));
            }
            catch {
            }
        }

        /// <summary>
        /// Start is re-enabled only by the Exited handlers, not here.
        /// </summary>
        private void btnStop_Click(object sender, RoutedEventArgs e) {
            btnStop.IsEnabled = false;
            txtStatus.Visibility = Visibility.Collapsed;

            if (m_ffmpegJob != null) {
                m_ffmpegJob.Stop();
                // Clearing the reference is what the probe's Exited handler compares against, so a
                // probe stopped here never goes on to StartLive.
                m_ffmpegJob = null;
            }
        }

        /// <summary>
        /// Index 0 gives the fixed public RTMP address, index 1 the typed address, and no selection
        /// an empty string.
        /// </summary>
        private string GetLiveServer() {
            string liveServer = string.Empty;
            if (cboTarget.SelectedIndex == 0) {  // 公共直播点
                liveServer = "rtmp://203.0.113.10:1935/live/livestream";
            }
            else if (cboTarget.SelectedIndex == 1) { // 指定直播点
                liveServer = txtUrlTo.Text;
            }
            return liveServer;
        }

        /// <summary>
        /// Backslash-escapes double quotes so a value stays inside the quoted ffmpeg argument: a"b
        /// becomes a\"b. Null becomes an empty string.
        /// </summary>
        private static string EscapeArgument(string value) {
            return value == null ? string.Empty : value.Replace("\"", "\\\"");
        }

        /// <summary>
        /// The running probe or live job, or null when idle. Only one job is held at a time, and
        /// Stop and Window_Closed stop whatever it holds.
        /// </summary>
        private FfmpegBase m_ffmpegJob = null;

        /// <summary>
        /// Set when the screen source has been handed over to ScreenCaptureView.
        /// </summary>
        private bool m_screenLive = false;

        /// <summary>
        /// Runs only from the probe's Exited handler, after the target was found free.
        /// </summary>
        private void StartLive() {
            txtStatus.Text = "视频直播中...";

            string strSource=string.Empty;
            
            if (cboSource.SelectedIndex == 0) {   // 屏幕
                ScreenCaptureView view = new ScreenCaptureView();
                view.TitleText = "屏幕直播";
                view.LiveServerUrl = GetLiveServer();
                view.Show();
                // Closing here runs Window_Closed after the hand-over, which leaves the main
                // window hidden.
                m_screenLive = true;
                this.Close();
            }
            else if (cboSource.SelectedIndex == 1) { // USB摄像头
                if (cboVideo.SelectedItem != null) {
                    if (cboAudio.SelectedItem != null) {
                        // For video "Cam" and audio "Mic" this gives -f dshow -i
                        // video="Cam":audio="Mic", one dshow input carrying both streams.
                        strSource = string.Format("-f dshow -i video=\"{0}\":audio=\"{1}\"", EscapeArgument(cboVideo.SelectedItem.ToString()), EscapeArgument(cboAudio.SelectedItem.ToString()));
                    }
                    else {
                        strSource = string.Format("-f dshow -i video=\"{0}\"", EscapeArgument(cboVideo.SelectedItem.ToString()));
                    }
                }
            }
            else if (cboSource.SelectedIndex == 2) { // 视频文件
                // -re reads the file at its own frame rate, as a live stream goes out.
                strSource = string.Format("-re -i \"{0}\"", EscapeArgument(txtFile.LongText));
            }
            else if (cboSource.SelectedIndex == 3) { // 网络直播
                strSource = string.Format("-i \"{0}\"", EscapeArgument(txtUrl.LongText));
            }

            // The screen source has already closed the window, so only the camera, file and
            // network sources start a job here.
            if (cboSource.SelectedIndex > 0) {
                btnStart.IsEnabled = false;
                btnStop.IsEnabled = true;
                txtStatus.Visibility = Visibility.Visible;

                m_ffmpegJob = new FfmpegBase();
                m_ffmpegJob.FfmpegPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg\\ffmpeg.exe");
                // The output is encoded with AAC audio and x264 video and sent to the target as
                // FLV, the container RTMP carries.
                m_ffmpegJob.CmdArguments = string.Format("{0} -f mp4 -c:a aac -vcodec libx264 -f flv \"{1}\" -v error", strSource, EscapeArgument(GetLiveServer()));
                // The handler comes first, so an immediate failure is still reported.
                m_ffmpegJob.Exited += ffmpegJob_Exited;
                m_ffmpegJob.Start();
            }
        }
    }
}
