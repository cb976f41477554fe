/*
 * Shows another course resource in an embedded browser. On load it navigates to the
 * ResourceOtherView page of CurrentItem on the configured domain, or to a blank page when there is
 * no item. Every loaded page has its right-click menu suppressed, script errors are suppressed,
 * and the browser is disposed when the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZalneNix.ServiceReferenceMv;
using ZalneNix;

namespace MicroVideo
{
    /// <summary>
    /// OtherShowView.xaml 的交互逻辑
    /// </summary>
    public partial class OtherShowView : Window
    {
        public View_Course_ResourceOther CurrentItem { get; set; }
        public OtherShowView()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(OtherShowView_Loaded);
            this.Closed += new EventHandler(OtherShowView_Closed);

            webBrowser1.LoadCompleted += new System.Windows.Navigation.LoadCompletedEventHandler(WebBrowser1_LoadCompleted);

            Utility.SuppressScriptErrors(webBrowser1, true);
        }
        /// <summary>
        /// Returning false from an oncontextmenu handler cancels the browser's right-click menu.
        /// </summary>
        private bool OtherShowView_oncontextmenu()
        {
            return false;
        }

        /// <summary>
        /// 网页载入后，右键菜单由 OtherShowView_oncontextmenu 屏蔽
        /// </summary>
        void WebBrowser1_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            MSHTML.HTMLDocumentEvents_Event document = webBrowser1.Document as MSHTML.HTMLDocumentEvents_Event;
            if (document != null)
            {
                document.oncontextmenu += new MSHTML.HTMLDocumentEvents_oncontextmenuEventHandler(OtherShowView_oncontextmenu);
            }
        }

        void OtherShowView_Closed(object sender, EventArgs e)
        {
            webBrowser1.Dispose();
        }

        void OtherShowView_Loaded(object sender, RoutedEventArgs e)
        {
            AppSettings _setting = new AppSettings();
            string _domain = _setting.Domain;

            LoginInfoSettings loginInfo = new LoginInfoSettings();
            loginInfo.Read();

            // A non-empty domain from the login settings overrides the AppSettings one.
            if (!string.IsNullOrEmpty(loginInfo.Domain))
            {
                _domain = loginInfo.Domain;
            }

            if (this.CurrentItem != null)
            {
                string str = string.Format("http://{0}/learn/ResourceOtherView/{1}", _domain, CurrentItem.ResourceOtherId);
                webBrowser1.Navigate(str);
                // The item title goes before the window's existing title.
                Title = CurrentItem.HeadTitle + string.Format(" - [{0}]", Title);
            }
            else
            {
                webBrowser1.Navigate("about:blank");
            }
        }


    }
}
