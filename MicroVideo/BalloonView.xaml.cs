/*
 * Shows a borderless notification window that slides up from the bottom-right corner of the work
 * area while fading in. It stays for a configurable number of seconds, then fades out over two
 * seconds and closes. The constructor reads the delay from app settings and parks the window just
 * below the work area. Window_Loaded starts MoveTimer, whose ticks raise the window and its
 * opacity until it is fully shown and then start CloseTimer, whose tick runs the fade-out
 * storyboard. Any close stops both timers and clears ThisGlobal.BalloonView, and http or https
 * hyperlinks in the Doc content open through the shell.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Ink;
using System.Windows.Documents;
using System.Diagnostics;
using System.Media;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Configuration;


namespace MicroVideo
{
    /// <summary>
    /// BalloonView.xaml 的互動邏輯
    /// </summary>
    public partial class BalloonView : CustomControl.CustomChromeWindow
    {
        /// <summary>
        /// Five seconds by default, replaced by the BalloonCloseSeconds setting when that parses as
        /// an integer.
        /// </summary>
        private DispatcherTimer CloseTimer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(5) };//顯示秒數

        /// <summary>
        /// Ticks every 10 ms, and each tick raises the window by STEP units.
        /// </summary>
        private DispatcherTimer MoveTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(10) };

        private const int STEP = 2; //一定量移動
        private double m_MoveHeight; //目前移動高度
        private double _Opacity;
        private int _BalloonCloseSeconds = 5;//設定多少秒後關閉
        public BalloonView()
        {
            InitializeComponent();
            CloseTimer.Stop();
            MoveTimer.Stop();

            string secondString = ConfigurationManager.AppSettings["BalloonCloseSeconds"];
            int seconds;
            // A missing or non-numeric setting keeps the five-second default; a value of zero or
            // less later stops CloseTimer from ever starting, so the balloon stays until it is
            // closed another way.
            if (Int32.TryParse(secondString, out seconds))
            {
                _BalloonCloseSeconds = seconds;
                CloseTimer.Interval = TimeSpan.FromSeconds(_BalloonCloseSeconds);
            }

            CloseTimer.Tick += new System.EventHandler(this.CloseTimer_Tick);
            MoveTimer.Tick += new System.EventHandler(this.MoveTimer_Tick);

            // The right edge lines up with the work area and the top sits at its bottom edge, so
            // the window starts fully below the visible area with opacity 0.
            this.Left = SystemParameters.WorkArea.Width - this.Width;
            this.Top = SystemParameters.WorkArea.Height;
            this.Opacity = 0;
        }

        private void MoveTimer_Tick(object sender, EventArgs e)
        {
            // Example: with Height 200 the window rises 2 units per 10 ms tick and opacity goes
            // 0.01, 0.02 and so on; on the 101st tick m_MoveHeight is 202 > 200, so the slide
            // stops after about one second with opacity clamped to 1.
            m_MoveHeight += STEP;
            if (m_MoveHeight > this.Height)
            {
                MoveTimer.Stop();
                // A close delay of zero or less skips the automatic close.
                if (_BalloonCloseSeconds > 0)
                {
                    CloseTimer.Start();
                }
                _Opacity = 1;
            }
            _Opacity = (m_MoveHeight / this.Height);
            if (_Opacity > 1)
            {
                _Opacity = 1;
            }
            this.Opacity = _Opacity;
            this.Top = SystemParameters.WorkArea.Height - m_MoveHeight;
        }

        private void CloseTimer_Tick(object sender, EventArgs e)
        {
            // Both timers stop first so the fade-out starts only once and the window does not keep
            // moving while it fades.
            CloseTimer.Stop();
            MoveTimer.Stop();

            Storyboard stb = new Storyboard();
            // The storyboard is added to the window resources under a fresh GUID key, so every
            // added storyboard has its own key.
            this.Resources.Add(Guid.NewGuid().ToString(), stb);
            DoubleAnimation db = new DoubleAnimation();
            Storyboard.SetTarget(db, this);
            Storyboard.SetTargetProperty(db, new PropertyPath("Opacity"));
            db.From = 1;
            db.To = 0;
            stb.Duration = new Duration(TimeSpan.FromSeconds(2));
            stb.Children.Add(db);
            // When the two-second fade ends, the shared reference is cleared before Close so
            // nothing reaches this window once it has closed.
            stb.Completed += (ss, ee) =>
                {
                    ThisGlobal.BalloonView = null;
                    this.Close();

                };
            stb.Begin();

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.ShowInTaskbar = false;
            this.Left = SystemParameters.WorkArea.Width - this.Width;
            // Placement is redone at load using m_MoveHeight, which is 0 unless ticks have already
            // run, so the slide starts at the work-area bottom.
            this.Top = SystemParameters.WorkArea.Height - m_MoveHeight;
            MoveTimer.Start();
        }

        public FlowDocument Doc
        {
            set
            {
                DocumentView1.Document = value;

                // The handler sits on the document, so Click events bubbling up from any Hyperlink
                // inside it arrive here; each Doc assignment attaches it to the new document.
                DocumentView1.Document.AddHandler(Hyperlink.ClickEvent, new RoutedEventHandler(HandleHyperlinkClick));
            }
        }
        /// <summary>
        /// 超連結click事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void HandleHyperlinkClick(object sender, RoutedEventArgs args)
        {
            //連結有指定才做clik
            Hyperlink a = args.Source as Hyperlink;
            if (a != null && a.NavigateUri != null)
            {
                string url = a.NavigateUri.AbsoluteUri;
                if (!String.IsNullOrEmpty(url))
                {
                    // Only http and https links are launched with Process.Start, which hands the
                    // URL to the default browser; other schemes such as file or mailto do nothing.
                    if (a.NavigateUri.Scheme == Uri.UriSchemeHttp || a.NavigateUri.Scheme == Uri.UriSchemeHttps)
                    {
                        Process.Start(url);
                    }
                }
            }
        }

        private void CustomChromeWindow_Closed(object sender, EventArgs e)
        {
            // Closed while still sliding in or waiting: the timers must not close it again later.
            CloseTimer.Stop();
            MoveTimer.Stop();
            // The fade path and every other way of closing both reach this handler, so the shared
            // reference is cleared in each case.
            ThisGlobal.BalloonView = null;
        }

    }
}
