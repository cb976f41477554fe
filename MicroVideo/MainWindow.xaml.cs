/*
 * Main window that owns the single ScreenData capture setup and drives login, update checks, the
 * output folder and the hand-off of recordings to myEncoderControl. The constructor builds
 * ScreenData through InitScreenData. Loaded creates the Login dialog and starts a login, and the
 * result comes back through LoginAccount. A failed login or a click on the user name enables a
 * one-second timer that reopens the dialog. Capture hides this window and opens ScreenCaptureView
 * with the shared screenData, and that object's StopCapture event feeds each finished file into
 * the encoder list. Closing only hides the window.
 */
using SimpleMvvmToolkit;
using ZalneNix;

using System;
using System.Data;
using System.Configuration;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;

using System.Diagnostics;
using System.Reflection;
using Microsoft.Win32;
using System.ComponentModel;
using System.Threading;
using System.Windows.Documents;
using System.Web;

using Lanvorio;
using Lanvorio.Controls;
using LanvorioHelperLibrary;

namespace MicroVideo
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created in mainWindow_Loaded. Every path that enables the timer runs after Loaded, so
        /// timer_Tick finds it set.
        /// </summary>
        private Login login = null;
        /// <summary>
        /// Built once in InitScreenData and handed to every ScreenCaptureView, so all captures use
        /// this one object.
        /// </summary>
        private ScreenData screenData = null;

        private int customX = 60;
        private int customY = 60;
        private int customW = 800;
        private int customH = 600;

        private double wiggle = 4.0;
        /// <summary>
        /// Re-login timer. Each tick disables it first, so one enabling opens the login dialog at
        /// most once.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer()
        {
            Interval = new TimeSpan(0, 0, 1)
        };

        /// <summary>
        /// Fires once, ten seconds after InitScreenData enables it, because its tick handler turns
        /// it off.
        /// </summary>
        private DispatcherTimer checkUpdaterTimer = new DispatcherTimer()
        {
            Interval = new TimeSpan(0, 0, 10)
        };


        public MainWindow()
        {
            InitializeComponent();

            checkUpdaterTimer.Tick += (sender, e) =>
            {
                checkUpdaterTimer.IsEnabled = false;
                // The version lookups run on a separate thread so they do not block the UI thread;
                // UI work is sent back through the Dispatcher in CheckUpdater.
                Thread checkUpdaterThread = new Thread(CheckUpdater);
                checkUpdaterThread.Start();
            };


            timer.IsEnabled = false;
            timer.Tick += new EventHandler(timer_Tick);

            // Runs before Loaded, so screenData and txtSelectDir are ready before login starts.
            InitScreenData();
        }

        /// <summary>
        /// Acts only when no user profile is set. The status texts are queued with BeginInvoke on
        /// the same dispatcher that runs the modal dialog's message loop, and LoginIn is called
        /// after the dialog closes.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            timer.IsEnabled = false;
            if (ThisGlobal.UserProFile == null)
            {
                this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    txtLoginStatus.Text = string.Format("准备登录");
                }), null);

                login.ShowDialog();

                this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    txtLoginStatus.Text = string.Format("正在登录服务器...");
                }), null);

                login.LoginIn();
            }
        }

        /// <summary>
        /// The capture area always starts at 60,60 with a size of 800x600. The output path comes
        /// from HKLM, or from AppSettings when the registry holds none. With neither, capture is
        /// refused until a folder is chosen.
        /// </summary>
        public void InitScreenData()
        {
            // The area is reset on every call, so a previous area is discarded.
            customX = 60;
            customY = 60;
            customW = 800;
            customH = 600;

            AppSettings appSetting = new AppSettings();

            bool IsMicrosoftEncoder = false;
            // Only the exact text "1" selects that encoder; any other value leaves it off.
            if (appSetting.IsMicrosoftEncoder == "1") IsMicrosoftEncoder = true;

            
            screenData = new ScreenData(IsMicrosoftEncoder);
            screenData.Wiggle = wiggle;
            screenData.ThickNess = 2.0;

            //自定义输出区域
            screenData.ScreenX = customX;
            screenData.ScreenY = customY;
            screenData.Width = customW;
            screenData.Height = customH;
            // This is called only after all four area values have been set.
            screenData.FixScreenArea();


            string mydir = "";
            try
            {
                string keyName = @"SOFTWARE\Zenvezo\MicroVideo";//写入注册表位置
                 
                RegistryKey regeditKey = Registry.LocalMachine;//RegistryKey根节点可有可无
                regeditKey = regeditKey.OpenSubKey(keyName); // 只读打开，如果不存在返回null

                // On a first run the key is created empty, so mydir stays empty and the
                // AppSettings fallback below applies.
                if (regeditKey == null)
                {
                    regeditKey = Registry.LocalMachine;
                    regeditKey.CreateSubKey(keyName, RegistryKeyPermissionCheck.ReadWriteSubTree).Close();
                }
                else
                {
                    // Formatting a missing value yields an empty string, which also triggers the
                    // fallback.
                    mydir = string.Format("{0}", regeditKey.GetValue("OutputPath"));
                    regeditKey.Close();
                }
            }
            catch (Exception Ecp)
            {
                // A registry error is reported, and setup continues with the folder saved in
                // AppSettings.
                System.Windows.MessageBox.Show(Ecp.Message, "出错", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // btnSelectDir_Click and OptionsView also save the folder in AppSettings, which holds
            // it when the registry could not be written.
            if (string.IsNullOrEmpty(mydir))
            {
                mydir = appSetting.OutputPath;
            }
            screenData.OutputPath = mydir;
            screenData.MediaName = appSetting.MediaName;
            screenData.DrawTypeTool = DrawType.none;
            screenData.DrawColorTool = DrawColor.red;
            screenData.Opacity = 1.0;
            screenData.StopCapture += new EventHandler<CaptureEventArgs>(screenData_StopCapture);
            txtSelectDir.Text = screenData.OutputPath;


            if ((System.Windows.Application.Current as App).AllowUserChangeSize)
            {
                myEncoderControl.IsEnableMediaSize = true;
            }
            else
            {
                myEncoderControl.IsEnableMediaSize = false;
            }

            // Accepts "1" or "true" in any letter case.
            if (appSetting.IsAutoCheckUpdate == "1" || appSetting.IsAutoCheckUpdate.ToLower() == "true")
            {
                checkUpdaterTimer.IsEnabled = true;
            }
            else
            {
                checkUpdaterTimer.IsEnabled = false;
            }
        }

        /// <summary>
        /// Runs on the worker thread started by checkUpdaterTimer. The updater window is opened
        /// through BeginInvoke on the UI thread, with this window hidden while it is shown, then
        /// shown again and restored to the normal state.
        /// </summary>
        private void CheckUpdater()
        {
            string localVer = UpdaterUtility.LocalVersion();
            string remoteVer = UpdaterUtility.RemoteVersion();
            // Compared as versions, not as text: 1.10.0.0 is newer than 1.9.0.0.
            Version remote;
            if (Version.TryParse(remoteVer, out remote) && remote > new Version(localVer) && System.Windows.MessageBox.Show("存在可用的更新程序，你现在下载安装更新吗?", "信息", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                this.Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        this.Hide();
                        new UpdaterView().ShowDialog();
                        this.Show();
                        this.ShowActivated = true;
                        this.WindowState = WindowState.Normal;
                    }), null);

             }
        }

        private void mainWindow_StateChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Removes the tray icon, then kills every process named after the entry assembly's module
        /// without its extension (for example "MicroVideo.exe" gives "MicroVideo", and also
        /// "MicroVideo.vshost"). This can include the current process.
        /// </summary>
        private void mainWindow_Closed(object sender, EventArgs e)
        {
            App.RemoveTrayIcon();

            // 运行后开启的程序
            Assembly asm = System.Reflection.Assembly.GetEntryAssembly();
            string pname = asm.ManifestModule.Name.Substring(0, asm.ManifestModule.Name.LastIndexOf('.'));
            Process[] pList = Process.GetProcessesByName(pname);
            foreach (var p in pList)
            {
                p.Kill();
            }
            pname += ".vshost";
            pList = Process.GetProcessesByName(pname);
            foreach (var p in pList)
            {
                p.Kill();
            }
        }

        /// <summary>
        /// The text box and screenData take the new folder at once. The registry write comes next,
        /// and AppSettings is saved whether or not the registry write succeeded.
        /// </summary>
        private void btnSelectDir_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dir = new System.Windows.Forms.FolderBrowserDialog();
            dir.Description = "请选择保存到的文件夹";
            dir.ShowNewFolderButton = true;
            dir.SelectedPath = txtSelectDir.Text;

            if (dir.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtSelectDir.Text = dir.SelectedPath;
                screenData.OutputPath = dir.SelectedPath;

                try
                {
                    string keyName = @"SOFTWARE\Zenvezo\MicroVideo";//写入注册表位置
                 
                    RegistryKey regeditKey = Registry.LocalMachine;//RegistryKey根节点可有可无
                    regeditKey = regeditKey.OpenSubKey(keyName, true); // 可写打开， 如果不存在返回null

                    if (regeditKey == null)
                    {
                        regeditKey = Registry.LocalMachine;
                        regeditKey.CreateSubKey(keyName, RegistryKeyPermissionCheck.ReadWriteSubTree).Close();
                        // The key is opened again as writable because the result of CreateSubKey
                        // is closed.
                        regeditKey = regeditKey.OpenSubKey(keyName, true); // 可写打开
                    }
                    regeditKey.SetValue("OutputPath", dir.SelectedPath);
                    regeditKey.Close();
                }
                catch (Exception Ecp)
                {
                    System.Windows.MessageBox.Show(Ecp.Message, "出错", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                AppSettings appSetting = new AppSettings();
                appSetting.OutputPath = dir.SelectedPath;
                appSetting.Save();
            }
        }

        /// <summary>
        /// The list refresh is delegated entirely to myEncoderControl.
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            myEncoderControl.RefreshFiles();
        }

        private void btnScreenCapture_Click(object sender, RoutedEventArgs e)
        {
            // Checks the text box rather than screenData.OutputPath; InitScreenData and
            // btnSelectDir_Click set both together.
            if (string.IsNullOrEmpty(txtSelectDir.Text))
            {
                 System.Windows.MessageBox.Show("你还没有设置输出的目录!", "出错", MessageBoxButton.OK, MessageBoxImage.Error);
                 return;
            }

            // The capture view is shown without blocking, with the main window hidden.
            System.Windows.Application.Current.MainWindow.Hide();
            ScreenCaptureView scv = new ScreenCaptureView();
            scv.CurrentScreenData = screenData;
            scv.Show();
        }

        private void screenData_StopCapture(object sender, CaptureEventArgs e)
        {
            // An empty file name is ignored, so nothing is added to the list.
            string filename = e.FileName;
            if (!string.IsNullOrEmpty(filename))
            {
                myEncoderControl.InsertFile(filename, true);
            }
        }

        /// <summary>
        /// LoginIn is called directly here, without the dialog; the dialog appears only through
        /// timer_Tick. The auto-run flag is cleared after hiding, so the window hides only on this
        /// first load.
        /// </summary>
        private void mainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            login = new Login();
            login.Owner = this;
            login.LoginAccount += new EventHandler<LoginEventArgs>(login_LoginAccount);
            login.LoginCancel += new EventHandler(login_LoginCancel);
            login.LoginIn();

            ThisGlobal.MainWindow = this;
            if (ThisGlobal.IsAutoRun)
            {
                this.Hide();
                ThisGlobal.IsAutoRun = false;
            }
        }

        /// <summary>
        /// Stops any pending re-login tick before shutting the application down.
        /// </summary>
        private void login_LoginCancel(object sender, EventArgs e)
        {
            timer.IsEnabled = false;

            App app = App.Current as App;
            app.Shutdown();
        }

        private void login_LoginAccount(object sender, LoginEventArgs e)
        {
            // The result is applied through BeginInvoke, so the UI update works whichever thread
            // raises LoginAccount.
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                App app = App.Current as App;
                if (ThisGlobal.UserProFile != null)
                {
                    txtLoginStatus.Inlines.Clear();
                    txtLoginStatus.Inlines.Add("当前用户:");
                    Hyperlink hyperLink = new Hyperlink(new Run(ThisGlobal.UserProFile.Name));
                    hyperLink.Click += new RoutedEventHandler(linkUserName_Click);
                    txtLoginStatus.Inlines.Add(hyperLink);
                }
                else
                {
                    string errMessage = e.ErrorMessage;
                    if (!string.IsNullOrEmpty(e.ErrorMessage) && e.ErrorMessage.IndexOf("http://") > 0) errMessage = "无法连接到服务器";

                    if (System.Windows.MessageBox.Show(string.Format("登录错误: {0}。\n\r请重新登录, 填写正确的登录信息!\n\r\n\r你现在想重新登录吗?", errMessage), "错误", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
                    {
                        // OK re-enables the timer, so the login dialog reopens about a second
                        // later; Cancel shuts the application down.
                        timer.IsEnabled = true;
                    }
                    else
                    {
                        app.Shutdown();
                    }
                }
            }), null);
        }

        /// <summary>
        /// Logs out: the profile is cleared before the next tick, so timer_Tick sees null and shows
        /// the login dialog.
        /// </summary>
        private void linkUserName_Click(object sender, RoutedEventArgs e)
        {
            timer.IsEnabled = true;

            ThisGlobal.UserProFile = null;
        }


        //使用方法
        private void help1_Click(object sender, RoutedEventArgs e)
        {
            // The config value is URL-decoded and passed to Process.Start. A missing or empty key
            // does nothing. help2 and help0 differ from this handler only in the key they read.
            string str = ConfigurationManager.AppSettings["helpurl1"];
            if (!string.IsNullOrEmpty(str))
            {
                str = HttpUtility.UrlDecode(str);
                Process.Start(str);
            }
        }

        //常见问题
        private void help2_Click(object sender, RoutedEventArgs e)
        {
            string str = ConfigurationManager.AppSettings["helpurl2"];
            if (!string.IsNullOrEmpty(str))
            {
                str = HttpUtility.UrlDecode(str);
                Process.Start(str);
            }
        }

        //文档中心
        private void help0_Click(object sender, RoutedEventArgs e)
        {
            string str = ConfigurationManager.AppSettings["helpurl0"];
            if (!string.IsNullOrEmpty(str))
            {
                str = HttpUtility.UrlDecode(str);
                Process.Start(str);
            }
        }


        private void mainWindow_Closing(object sender, CancelEventArgs e)
        {
            this.Hide();
            // Closing is always cancelled, so the window only hides to the tray. The notice
            // repeats until the user answers No, which stores "0".
            e.Cancel = true;

            AppSettings appSetting = new AppSettings();
            if (appSetting.IsShowTrayIconMessage == "1")
            {
                if (System.Windows.MessageBox.Show("程序已经最小化到任务栏右下角的托盘中了！\n\t\n\t下次继续提醒吗？", "信息", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    appSetting.IsShowTrayIconMessage = "0";
                    appSetting.Save();
                }
            }
        }


    }
}
