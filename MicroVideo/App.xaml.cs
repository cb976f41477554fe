/*
 * Sets up the application: it notes whether it was started with an autorun switch, then adds a
 * notification-area icon whose menu or double-click brings back the main window and whose menu can
 * shut the app down. AllowUserChangeSize is read from App.config on every access. On exit the icon
 * is hidden and disposed, and RemoveTrayIcon is static so that other code can do the same.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Application = System.Windows.Application;

namespace MicroVideo
{
    /// <summary>
    /// App.xaml 的交互逻辑：启动主窗口，托盘图标的菜单显示主窗口或退出
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Static so that the static RemoveTrayIcon can reach it; it is null before startup and
        /// after removal.
        /// </summary>
        private static NotifyIcon trayIcon;

        /// <summary>
        /// 是否允许用户选择编码的视频尺寸（App.config 中 AllowUserChangeSize 为 1 或 true）
        /// </summary>
        public bool AllowUserChangeSize
        {
            get
            {
                string value = ConfigurationManager.AppSettings["AllowUserChangeSize"];
                // A missing key gives null and so false; "TRUE" counts as true, while values such
                // as "yes" or "2" count as false.
                return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // 随系统自动运行时带参数 /autorun（或 -autorun），主窗口载入后隐藏到托盘
            ThisGlobal.IsAutoRun = e.Args.Any(a => a.TrimStart('/', '-').Equals("autorun", StringComparison.OrdinalIgnoreCase));
            // IsAutoRun is set before base.OnStartup runs, so anything created from there on
            // already sees it; TrimStart strips every leading / or -, so "--AutoRun" matches as
            // well.
            base.OnStartup(e);

            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.Add("显示主窗口", null, (s, args) => ShowMainWindow());
            menu.Items.Add("退出", null, (s, args) => Shutdown());
            trayIcon = new NotifyIcon()
            {
                Text = "微课程",
                Icon = new System.Drawing.Icon(GetResourceStream(new Uri("/MicroVideo;component/Images/MicroVideo.ico", UriKind.Relative)).Stream),
                ContextMenuStrip = menu,
                Visible = true
            };
            trayIcon.DoubleClick += (s, args) => ShowMainWindow();
        }

        private void ShowMainWindow()
        {
            // Nothing is shown until a main window exists.
            if (MainWindow == null) return;
            MainWindow.Show();
            // Restoring the state brings back a window that was minimized rather than hidden.
            MainWindow.WindowState = WindowState.Normal;
            MainWindow.Activate();
        }

        /// <summary>
        /// 移除托盘图标
        /// </summary>
        public static void RemoveTrayIcon()
        {
            if (trayIcon != null)
            {
                // Hiding before disposing takes the icon off the notification area at once.
                trayIcon.Visible = false;
                trayIcon.Dispose();
                trayIcon = null;
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            RemoveTrayIcon();
            base.OnExit(e);
        }
    }
}
