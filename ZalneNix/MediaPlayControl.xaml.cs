/*
 * Hosts a MediaElement with a play/pause button, a full-screen toggle, a seek slider counted in
 * milliseconds and a progress label. Play and Open reset the overlay, set an absolute Source and
 * start dTimer. MediaOpened then sizes the slider to the media length and seeks to
 * StartPlayPosition, and dTimer copies the position into the slider and label every 100 ms. Button
 * states live in the string Tags of btnPlay and btnScreenFull, which the handlers compare and
 * swap. Open only previews: isFirstPlay makes the timer pause the media once it passes 200 ms.
 * MediaFailed puts a message where the wait indicator was.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ZalneNix
{
    public partial class MediaPlayControl : UserControl
    {
        /// <summary>
        /// Set by Open and cleared by Play. While it is true, dTimer_Tick pauses the media once the
        /// position passes 200 ms, then clears it so that pause happens only once per Open.
        /// </summary>
        private bool isFirstPlay;
        /// <summary>
        /// dTimer runs every 100 ms to copy the position into the slider and label; dPlayBarTimer
        /// hides the play bar 10 s after a mouse move showed it.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer dTimer, dPlayBarTimer;

        /// <summary>
        /// Stored by Play and Open before Source changes, and applied in MediaOpened, so it affects
        /// only the media that opens next.
        /// </summary>
        public TimeSpan StartPlayPosition
        {
            get;
            set;
        }
        /// <summary>
        /// 全屏事件
        /// </summary>
        public event EventHandler<EventArgs> FullScreen;

        /// <summary>
        /// 全屏事件
        /// </summary>
        private void OnFullScreen(EventArgs e)
        {
            // The tag holds the current mode. The first call finds "默认" from the constructor and
            // switches to "全屏". The tag and icon change before FullScreen is raised, so handlers
            // already see the new mode in btnScreenFull.Tag.
            if (btnScreenFull.Tag != null && btnScreenFull.Tag.ToString() == "全屏")    //如果该文件为全屏状态
            {
                btnScreenFull.Tag = "默认";
                timeSlider.Visibility = System.Windows.Visibility.Visible;

                // The icon shows the action that is available next: in default mode the
                // full-screen image, and in full-screen mode the default image.
                btnScreenFullImage.Source = new BitmapImage(new Uri("/ZalneNix;component/Resources/Media/mediaScreenFull.png", UriKind.Relative));
            }
            else    //如果该文件为默认窗口状态
            {
                btnScreenFull.Tag = "全屏";
                timeSlider.Visibility = System.Windows.Visibility.Visible;

                btnScreenFullImage.Source = new BitmapImage(new Uri("/ZalneNix;component/Resources/Media/mediaScreenDefault.png", UriKind.Relative));
            }

            // Copying the delegate to a local first means a handler removed after the null check
            // cannot leave a null to invoke.
            EventHandler<EventArgs> handler = FullScreen;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public MediaPlayControl()
        {
            // Runs first so that the named elements exist before the handlers below are attached
            // to them.
            InitializeComponent();

            myMediaElement.MediaOpened += new RoutedEventHandler(myMediaElement_MediaOpened);
            myMediaElement.MediaEnded += new RoutedEventHandler(myMediaElement_MediaEnded);
            myMediaElement.MouseLeftButtonDown += new MouseButtonEventHandler(myMediaElement_MouseLeftButtonDown);
            timeSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(timeSlider_ValueChanged);
            timeSlider.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(timeSlider_PreviewMouseLeftButtonDown);
            timeSlider.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(timeSlider_PreviewMouseLeftButtonUp);
            // Both timers start disabled. Play, Open and the play button turn dTimer on, and
            // MouseMove turns dPlayBarTimer on.
            dTimer = new System.Windows.Threading.DispatcherTimer();
            dTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            dTimer.IsEnabled = false;
            dTimer.Tick += new EventHandler(dTimer_Tick);

            dPlayBarTimer = new System.Windows.Threading.DispatcherTimer();
            dPlayBarTimer.Interval = new TimeSpan(0, 0, 0, 10, 0);
            dPlayBarTimer.IsEnabled = false;
            dPlayBarTimer.Tick += new EventHandler(dPlayBarTimer_Tick);

            // This initial tag sends the first OnFullScreen call into its full-screen branch.
            btnScreenFull.Tag = "默认";
            btnScreenFullImage.Source = new BitmapImage(new Uri("/ZalneNix;component/Resources/Media/mediaScreenFull.png", UriKind.Relative));

            // The bar stays hidden until the first mouse move over the control.
            playBarGrid.Visibility = Visibility.Hidden;

            this.MouseMove+=new MouseEventHandler(MediaPlayControl_MouseMove);
        }

        void MediaPlayControl_MouseMove(object sender, MouseEventArgs e)
        {
            // The bar is shown only from the Hidden state, so the 10 s countdown starts when it
            // appears. Moves while it is visible do not restart the timer, so the bar hides 10 s
            // after it appeared even if the mouse keeps moving.
            if (playBarGrid.Visibility==System.Windows.Visibility.Hidden)
            {
                playBarGrid.Visibility = System.Windows.Visibility.Visible;
                dPlayBarTimer.IsEnabled = true;
            }
        }

        void dPlayBarTimer_Tick(object sender, EventArgs e)
        {
            playBarGrid.Visibility =System.Windows.Visibility.Hidden;
            dPlayBarTimer.IsEnabled = false;
        }

        /// <summary>
        /// 双击全屏事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void myMediaElement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only the second click of a double click toggles full screen, the same as the button;
            // a single click does nothing.
            if (e.ClickCount == 2)
            {
                OnFullScreen(new EventArgs());  //等于单击了全屏按钮
            }
        }

        /// <summary>
        /// 计时器控制进度条的进度
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void dTimer_Tick(object sender, EventArgs e)
        {
            // This is the preview for Open. The element was started only to render a first frame,
            // and once it is past 200 ms it is paused with btnPlay still showing play.
            if (isFirstPlay)
            {
                if (myMediaElement.Position.TotalMilliseconds > 200)
                {
                    isFirstPlay = false;
                    myMediaElement.Pause();
                }
            }

            // Keeps Value within Maximum. Setting Value raises timeSlider_ValueChanged, but a step
            // of about 100 ms is normally below its Maximum/5 threshold, so no seek follows. For
            // example, a 60 000 ms clip needs a jump of more than 12 000 ms.
            if (myMediaElement.Position.TotalMilliseconds < timeSlider.Maximum)
            {
                timeSlider.Value = myMediaElement.Position.TotalMilliseconds;
            }
            if (myMediaElement.NaturalDuration.HasTimeSpan)
            {
                try
                {
                    // Shows hours:minutes:seconds of the position and the duration. If formatting
                    // fails, the label keeps its previous text.
                    lblProgress.Content = string.Format("{0} / {1}", myMediaElement.Position.ToString(@"hh\:mm\:ss"), myMediaElement.NaturalDuration.TimeSpan.ToString(@"hh\:mm\:ss"));
                }
                catch
                { }
            }
        }

        /// <summary>
        /// 文件结束播放
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void myMediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The timer stops first so that a pending tick cannot write the end position back
                // after the reset below.
                dTimer.IsEnabled = false;
                myMediaElement.Position = new TimeSpan(0, 0, 0, 0, 0);
                // Moving from near the end to 0 exceeds Maximum/5, so ValueChanged also seeks to
                // 0. This happens while the timer is already off.
                timeSlider.Value = 0;
                myMediaElement.Stop();

                lblProgress.Content = string.Format("{0} / {1}", myMediaElement.Position.ToString(@"hh\:mm\:ss"), myMediaElement.NaturalDuration.TimeSpan.ToString(@"hh\:mm\:ss"));

                // Resetting the tag makes the next btnPlay click play again from the start.
                btnPlay.Tag = "播放";
                btnPlayImage.Source = new BitmapImage(new Uri("/ZalneNix;component/Resources/Media/mediaplay.png", UriKind.Relative));
            }
            catch
            { }
        }

        /// <summary>
        /// 鼠标左键按下的时候进行滑动Slider
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void timeSlider_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Stops the timer while the thumb is dragged so that ticks do not move it back under
            // the mouse.
            dTimer.IsEnabled = false;
        }

        /// <summary>
        ///  鼠标左键按下的时候进行滑动了Slider
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void timeSlider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            dTimer.IsEnabled = true;
            // The (int) cast drops fractions of a millisecond; the timer resumes and the media
            // seeks to the released value.
            int milliseconds = (int)timeSlider.Value;
            TimeSpan t = new TimeSpan(0, 0, 0, 0, milliseconds);
            myMediaElement.Position = t;

        }

        void timeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Seeks only on jumps larger than a fifth of the range, from the thumb, the keyboard
            // or code, so the small steps written by dTimer do not seek. For example, with Maximum
            // 300 000 the threshold is 60 000 ms. The timer state is saved and restored around the
            // seek.
            if (Math.Abs(e.NewValue - e.OldValue) > timeSlider.Maximum / 5)
            {
                bool isTimerEnable = dTimer.IsEnabled;
                dTimer.IsEnabled = false;
                int milliseconds = (int)timeSlider.Value;
                TimeSpan t = new TimeSpan(0, 0, 0, 0, milliseconds);
                myMediaElement.Position = t;

                dTimer.IsEnabled = isTimerEnable;
            }
        }

        /// <summary>
        /// 文件打开成功触发事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void myMediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            // Shows the video and hides the wait overlay and any earlier error text.
            myMediaElement.Visibility = System.Windows.Visibility.Visible;
            myWaitGrid.Visibility = Visibility.Hidden;
            myErrorMessage.Inlines.Clear();
            myErrorMessage.Visibility = System.Windows.Visibility.Hidden;
            myWait.Visibility = System.Windows.Visibility.Visible;

            if (myMediaElement.NaturalDuration.HasTimeSpan)
            {
                // Maximum is set only when the duration is known; otherwise the slider keeps its
                // earlier maximum.
                timeSlider.Maximum = myMediaElement.NaturalDuration.TimeSpan.TotalMilliseconds;
            }
            timeSlider.IsEnabled = myMediaElement.IsLoaded;

            if (myMediaElement.NaturalDuration.HasTimeSpan)
            {
                try
                {
                    // Applies the start position requested through Play or Open. The range check
                    // keeps the slider valid when the start lies past the end.
                    myMediaElement.Position = StartPlayPosition;
                    if (myMediaElement.Position.TotalMilliseconds < timeSlider.Maximum)
                    {
                        timeSlider.Value = myMediaElement.Position.TotalMilliseconds;
                    }
                    lblProgress.Content = string.Format("{0} / {1}", myMediaElement.Position.ToString(@"hh\:mm\:ss"), myMediaElement.NaturalDuration.TimeSpan.ToString(@"hh\:mm\:ss"));
                    // The bar is re-enabled only here. Without a known duration, or after an
                    // exception, it stays disabled as Play or Open left it.
                    playBarGrid.IsEnabled = true;
                }
                catch
                { }
            }
        }

        /// <summary>
        /// 播放一个视频文件
        /// </summary>
        /// <param name="fileName"></param>
        public void Play(string fileName)
        {
            Play(fileName, new TimeSpan(0, 0, 0, 0, 0));
        }

        /// <summary>
        /// 播放一个视频文件
        /// </summary>
        /// <param name="fileName"></param>
        public void Play(string fileName, TimeSpan startPosition)
        {
            // Disables the bar until MediaOpened succeeds. With an empty name the method returns
            // here and leaves it disabled.
            playBarGrid.IsEnabled = false;
            StartPlayPosition = startPosition;
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }
            // This plays on: a preview pause left from an earlier Open must not stop it.
            isFirstPlay = false;
            // The element stays hidden, with the wait indicator shown, until MediaOpened or
            // MediaFailed.
            myMediaElement.Visibility = System.Windows.Visibility.Hidden;
            myWaitGrid.Visibility = Visibility.Visible;
            myErrorMessage.Inlines.Clear();
            myErrorMessage.Visibility = System.Windows.Visibility.Hidden;
            myWait.Visibility = Visibility.Visible;
            // The current media is stopped before the Source changes.
            myMediaElement.Stop();

            lblProgress.Content = "00:00:00 / 00:00:00";
            try
            {
                // The "暂停" tag makes the next btnPlay click pause.
                btnPlay.Tag = "暂停";
                myMediaElement.Play();
                dTimer.IsEnabled = true;
                btnPlayImage.Source = new BitmapImage(new Uri("/ZalneNix;component/Resources/Media/mediapause.png", UriKind.Relative));
                // fileName must be absolute. A relative path makes UriKind.Absolute throw; the
                // message then shows in place of the wait indicator, as in MediaFailed.
                myMediaElement.Source = new Uri(fileName, System.UriKind.Absolute);
            }
            catch (Exception ex)
            {
                Stop();
                myErrorMessage.Inlines.Add(ex.Message);
                myErrorMessage.Visibility = Visibility.Visible;
                myWait.Visibility = Visibility.Hidden;
                return;
            }
            // Runs only after the Source was set without an exception: it starts the new media and
            // keeps the timer on.
            myMediaElement.Play();
            dTimer.IsEnabled = true;
        }

        
        /// <summary>
        /// 播放一个视频文件
        /// </summary>
        /// <param name="fileName"></param>
        public void Open(string fileName)
        {
            Open(fileName, new TimeSpan(0, 0, 0, 0, 0));
        }
        /// <summary>
        /// 播放一个视频文件
        /// </summary>
        /// <param name="fileName"></param>
        public void Open(string fileName,TimeSpan startPosition)
        {
            // Prepares the control the same way as Play, but leaves the tag on "播放" so a click
            // starts playback after the preview.
            playBarGrid.IsEnabled = false;
            StartPlayPosition = startPosition;
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }
            myMediaElement.Visibility = System.Windows.Visibility.Hidden;
            myWaitGrid.Visibility = Visibility.Visible;
            myErrorMessage.Inlines.Clear();
            myErrorMessage.Visibility = System.Windows.Visibility.Hidden;
            myWait.Visibility = Visibility.Visible;
            myMediaElement.Stop();

            lblProgress.Content = "00:00:00 / 00:00:00";
            btnPlay.Tag = "播放";
            try
            {
                btnPlayImage.Source = new BitmapImage(new Uri("/ZalneNix;component/Resources/Media/mediaplay.png", UriKind.Relative));
                if (string.IsNullOrEmpty(fileName))
                {
                    myMediaElement.Source = null;
                }
                else
                {
                    myMediaElement.Source = new Uri(fileName, System.UriKind.Absolute);
                }
            }
            catch (Exception ex)
            {
                // Unlike Play, this error goes to a message box, and execution still reaches the
                // preview start below.
                System.Windows.MessageBox.Show(ex.Message);
            }
            isFirstPlay = true; //首次播放比较不正常，要先preview一下，然后再正常播放
            myMediaElement.Play();
            dTimer.IsEnabled = true;

        }

        /// <summary>
        /// 停止播放
        /// </summary>
        public void Stop()
        {
            // Resets the tag and icon so the next click plays. dTimer is left running, so the
            // slider follows the stopped position.
            btnPlay.Tag = "播放";
            btnPlayImage.Source = new BitmapImage(new Uri("/ZalneNix;component/Resources/Media/mediaplay.png", UriKind.Relative));

            myMediaElement.Stop();
        }

        /// <summary>
        /// 播放/暂停
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            // The tag is the state: "播放" means the next click plays and "暂停" means it pauses. Any
            // other tag value does nothing.
            if (btnPlay.Tag.ToString() == "播放")
            {
                btnPlay.Tag = "暂停";
                myMediaElement.Play();
                dTimer.IsEnabled = true;
                btnPlayImage.Source = new BitmapImage(new Uri("/ZalneNix;component/Resources/Media/mediapause.png", UriKind.Relative));
            }
            else if (btnPlay.Tag.ToString() == "暂停")
            {
                btnPlay.Tag = "播放";
                if (myMediaElement.CanPause)
                {
                    myMediaElement.Pause();
                    dTimer.IsEnabled = false;
                    btnPlayImage.Source = new BitmapImage(new Uri("/ZalneNix;component/Resources/Media/mediaplay.png", UriKind.Relative));
                }
            }
        }
        /// <summary>
        /// 全屏/默认状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnScreenFull_Click(object sender, RoutedEventArgs e)
        {
            OnFullScreen(new EventArgs());
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // An old value of true means the control has just become hidden, so playback stops.
            // Becoming visible again does not resume it.
            if ((bool)e.OldValue)
            {
                myMediaElement.Stop();
            }
        }

        /// <summary>
        /// 视频文件播放时出错。报给用户
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void myMediaElement_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            // Supplies the Domain used to build the download link that each hyperlink opens
            // through Process.Start.
            AppSettings appSetting = new AppSettings();
            // The branches are checked in order, and each one clears the earlier text before
            // adding its own. A missing file also gets the decoder hint.
            if (e.ErrorException is System.IO.FileNotFoundException)         //文件在指定路径没有找到，或未安装MP4解码
            {
                myErrorMessage.Inlines.Clear();
                myErrorMessage.Inlines.Add("资源文件不存在，或者不能识别MP4格式文件！");

                myErrorMessage.Inlines.Add("需要安装 MP4 解码。建议安装");
                Hyperlink hl = new Hyperlink(new Run("K-Lite_Codec_Pack"));
                hl.Foreground = new SolidColorBrush(System.Windows.Media.Colors.LightSkyBlue);
                hl.Click += (linksender, arge) =>
                {
                    System.Diagnostics.Process.Start(string.Format("http://{0}/Home/Download", appSetting.Domain));
                };
                myErrorMessage.Inlines.Add(hl);    

            }else if (e.ErrorException is System.IO.FileFormatException)         //文件解析错误=没安装MP4
            {
                myErrorMessage.Inlines.Clear();

                myErrorMessage.Inlines.Add("需要安装 MP4 解码。建议安装");
                Hyperlink hl = new Hyperlink(new Run("K-Lite_Codec_Pack"));
                hl.Foreground = new SolidColorBrush(System.Windows.Media.Colors.LightSkyBlue);
                hl.Click += (linksender, arge) =>
                {
                    System.Diagnostics.Process.Start(string.Format("http://{0}/Home/Download", appSetting.Domain));
                };
                myErrorMessage.Inlines.Add(hl);   

            }else if (e.ErrorException is NotSupportedException)            //没安装升级WindowsMedioPlay
            {
                myErrorMessage.Inlines.Clear();
                myErrorMessage.Inlines.Add("请升级到");
                Hyperlink hl = new Hyperlink(new Run("Windows Media Player 10"));
                hl.Foreground = new SolidColorBrush(System.Windows.Media.Colors.LightSkyBlue);
                hl.Click += (linksender, arge) =>
                {
                    System.Diagnostics.Process.Start(string.Format("http://{0}/Home/Download", appSetting.Domain));
                };
                myErrorMessage.Inlines.Add(hl);   
            }else if (e.ErrorException is InvalidWmpVersionException)        //如果安装的不是Windows Media Player 10版本
            {
                myErrorMessage.Inlines.Clear();
                myErrorMessage.Inlines.Add("请升级到");
                Hyperlink hl = new Hyperlink(new Run("Windows Media Player 10"));
                hl.Foreground = new SolidColorBrush(System.Windows.Media.Colors.LightSkyBlue);
                hl.Click += (linksender, arge) =>
                {
                    System.Diagnostics.Process.Start(string.Format("http://{0}/Home/Download", appSetting.Domain));
                };
                myErrorMessage.Inlines.Add(hl);   
            }
            else
            {
                // Any other exception shows its own message.
                myErrorMessage.Inlines.Clear();
                myErrorMessage.Inlines.Add(e.ErrorException.Message);
            }
            // The error takes the place of the wait indicator; the wait grid stays visible and the
            // media element stays hidden.
            myErrorMessage.Visibility = Visibility.Visible;
            myWait.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 窗口装载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// 窗口卸载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
