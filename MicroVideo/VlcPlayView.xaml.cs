using System;
using System.IO;
using System.Windows;
using LibVLCSharp.Shared;

namespace MicroVideo
{
    /// <summary>
    /// VLC 播放窗口：播放本地文件、网络地址（http、rtmp 等）或 dshow:// 设备（选项跟在后面，如 dshow://:dshow-vdev=摄像头）。
    /// 需要安装 VLC 播放器（libvlc）。
    /// </summary>
    public partial class VlcPlayView : Window
    {
        /// <summary>
        /// Created once and shared; nothing in this class disposes it.
        /// </summary>
        private static LibVLC libVLC;
        private MediaPlayer player;
        private Media media;

        public VlcPlayView()
        {
            InitializeComponent();
        }

        public void Play(string source)
        {
            try
            {
                if (libVLC == null)
                {
                    string vlcDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "VideoLAN", "VLC");
                    // Passing null when the default install folder is absent lets Core.Initialize
                    // use its own search for the native libraries.
                    Core.Initialize(Directory.Exists(vlcDirectory) ? vlcDirectory : null);
                    libVLC = new LibVLC();
                }
                media = Open(source);
                player = new MediaPlayer(media);
                // The handler updates the text box through the Dispatcher, because LibVLC raises
                // this event off the UI thread.
                player.EncounteredError += (s, e) => Dispatcher.BeginInvoke(new Action(() => txtMessage.Text = "无法播放：" + source));
                txtMessage.Text = source;
                // Before loading, the panel has no handle yet, so Window_Loaded starts playback
                // instead.
                if (IsLoaded)
                {
                    Start();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including missing native libraries, is shown in the message box
                // rather than thrown.
                txtMessage.Text = "无法播放，请安装 VLC 播放器：" + ex.Message;
            }
        }

        private static Media Open(string source)
        {
            if (source.StartsWith("dshow://", StringComparison.OrdinalIgnoreCase))
            {
                string options = source.Substring("dshow://".Length);
                return options.Length > 0 ? new Media(libVLC, "dshow://", FromType.FromLocation, options) : new Media(libVLC, "dshow://", FromType.FromLocation);
            }
            Uri uri;
            // Absolute non-file URIs such as http or rtmp are opened as locations. Plain paths,
            // and file URIs such as "C:\a.mp4", are opened from the path.
            if (Uri.TryCreate(source, UriKind.Absolute, out uri) && !uri.IsFile)
            {
                return new Media(libVLC, source, FromType.FromLocation);
            }
            return new Media(libVLC, source, FromType.FromPath);
        }

        /// <summary>
        /// The picture goes into the hosted panel, whose handle exists once the window is loaded.
        /// </summary>
        private void Start()
        {
            // The handle must be set before Play, or the picture will not go into the panel.
            player.Hwnd = videoPanel.Handle;
            player.Play();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (player != null)
            {
                Start();
            }
        }

        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            if (player == null)
            {
                return;
            }
            // The button label always names the action a click will take next.
            if (player.IsPlaying)
            {
                player.Pause();
                btnPlay.Content = "播放";
            }
            else
            {
                player.Play();
                btnPlay.Content = "暂停";
            }
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            if (player != null)
            {
                player.Stop();
                btnPlay.Content = "播放";
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (player != null)
            {
                // The player is stopped before it is disposed, and the media is disposed after the
                // player.
                player.Stop();
                player.Dispose();
            }
            if (media != null)
            {
                media.Dispose();
            }
        }
    }
}
