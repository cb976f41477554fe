/*
 * Shows the QuestionError.html page of the configured server in an embedded browser. The page's
 * right-click menu and script errors are suppressed, and the browser is disposed when the window
 * closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZalneNix;

namespace MicroVideo
{
    /// <summary>
    /// QuestionErrorView.xaml 的交互逻辑
    /// </summary>
    public partial class QuestionErrorView : Window
    {
        public QuestionErrorView()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(QuestionErrorView_Loaded);
            this.Closed += new EventHandler(QuestionErrorView_Closed);

            webBrowser1.LoadCompleted += new System.Windows.Navigation.LoadCompletedEventHandler(WebBrowser1_LoadCompleted);

            Utility.SuppressScriptErrors(webBrowser1, true);
        }
        /// <summary>
        /// Returning false from an oncontextmenu handler cancels the page's right-click menu.
        /// </summary>
        private bool QuestionErrorView_oncontextmenu()
        {
            return false;
        }

        /// <summary>
        /// 网页载入后，右键菜单由 QuestionErrorView_oncontextmenu 屏蔽
        /// </summary>
        void WebBrowser1_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            MSHTML.HTMLDocumentEvents_Event document = webBrowser1.Document as MSHTML.HTMLDocumentEvents_Event;
            if (document != null)
            {
                document.oncontextmenu += new MSHTML.HTMLDocumentEvents_oncontextmenuEventHandler(QuestionErrorView_oncontextmenu);
            }
        }

        void QuestionErrorView_Closed(object sender, EventArgs e)
        {
            webBrowser1.Dispose();
        }

        void QuestionErrorView_Loaded(object sender, RoutedEventArgs e)
        {
            AppSettings _setting = new AppSettings();
            string _domain = _setting.Domain;

            ZalneNix.LoginInfoSettings loginInfo = new ZalneNix.LoginInfoSettings();
            loginInfo.Read();

            // A non-empty domain from the login settings takes precedence over AppSettings.
            if (!string.IsNullOrEmpty(loginInfo.Domain))
            {
                _domain = loginInfo.Domain;
            }

            // Only the domain varies, so every opening shows the same page.
            string str = string.Format("http://{0}/QuestionError.html", _domain);
            webBrowser1.Navigate(str);
        }

    }
}
