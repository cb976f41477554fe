/*
 * Hosts a WebBrowser that navigates to a given address and scales the loaded page by running a
 * script that sets document.body.style.zoom. Any comma in the number's text is replaced by a dot,
 * so a value shown as 1,5 in a comma-decimal culture is sent as 1.5. A button toggles between two
 * view states kept as text in its Tag, swaps its icon to match and then raises FullScreen so the
 * host can resize. The Zoom property only stores a number; SetZoom neither reads nor updates it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using MSHTML;

namespace ZalneNix
{
    /// <summary>
    /// WebBrowserControl.xaml 的交互逻辑
    /// </summary>
    public partial class WebBrowserControl : UserControl
    {
        private double m_Zoom;
        /// <summary>
        /// 设置或获取缩放比例
        /// </summary>
        public double Zoom
        {
            get { return m_Zoom; }
            set { m_Zoom = value; }
        }
        /// <summary>
        /// 全屏幕查看事件
        /// </summary>
        public event EventHandler<EventArgs> FullScreen;
        //全屏幕查看事件。触发全屏模式或默认模式
        private void OnFullScreen(EventArgs e)
        {
            // Tag holds the current state, and a null or any other text counts as 默认. Starting
            // from the constructor's 默认, a click switches to 全屏 and shows the mediaScreenDefault
            // icon; the next click switches back and shows the mediaScreenFull icon.
            if (this.btnScreenFull.Tag != null && this.btnScreenFull.Tag.ToString() == "全屏")
            {
                this.btnScreenFull.Tag = "默认";
                this.btnScreenFullImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/ZalneNix;component/Resources/Media/mediaScreenFull.png", UriKind.Relative));
            }
            else
            {
                this.btnScreenFull.Tag = "全屏";
                this.btnScreenFullImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/ZalneNix;component/Resources/Media/mediaScreenDefault.png", UriKind.Relative));
            }

            // The event is raised after Tag has changed, so a handler can read the new state from
            // btnScreenFull.Tag; with no subscribers, only the button changes.
            if (FullScreen != null)
            {
                FullScreen(this, e);
            }
        }

        #region  Zoom Code
        /// <summary>
        /// Nested so that inside this class the name refers to this COM interface rather than
        /// System.IServiceProvider.
        /// </summary>
        [ComImport]
        [Guid("6d5140c1-7436-11ce-8034-00aa006009fa")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IServiceProvider
        {
            [return: MarshalAs(UnmanagedType.IUnknown)]
            object QueryService(ref Guid guidService, ref Guid riid);
        }
        int OLECMDID_OPTICAL_ZOOM = 63;
        int OLECMDEXECOPT_DONTPROMPTUSER = 2;
        #endregion
        /// <summary>
        /// 构造函数
        /// </summary>
        public WebBrowserControl()
        {
            InitializeComponent();
            this.btnScreenFull.Tag = "默认";
            this.btnScreenFullImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/ZalneNix;component/Resources/Media/mediaScreenFull.png", UriKind.Relative));
            playBarGrid.Visibility = System.Windows.Visibility.Visible;
        }

        private void WebBrowser1_NewWindow2(ref object ppDisp, ref bool Cancel)
        {

        }
        /// <summary>
        /// 设置OPEN FLOW 文件的URL
        /// </summary>
        /// <param name="uri"></param>
        public void OpenUrl(string uri)
        {
            WebBrowser1.Navigate(uri);
            
            WebBrowser1.LoadCompleted += WebBrowser1_LoadCompleted;
            
        }

        private void WebBrowser1_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {

        }

        /// <summary>
        /// 设置OPEN FLOW 文件的缩放比例
        /// </summary>
        /// <param name="zoom"></param>
        public void SetZoom(double zoom)
        {
            (WebBrowser1.Document as IHTMLDocument2).parentWindow.execScript("document.body.style.zoom=" + zoom.ToString().Replace(",",".") + ";", "JScript");
        }
        
        private void btnScreenFull_Click(object sender, RoutedEventArgs e)
        {
            OnFullScreen(new EventArgs());
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
