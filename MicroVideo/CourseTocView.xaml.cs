/*
 * Lets the user pick a course chapter from a tree filled by WCF service calls, and hands the pick
 * back through public properties. The constructor's formType decides which course list
 * CreateTocTree asks the service for. It also decides which of the tree, txt_Err and the myCourse
 * element is shown. A double click on an item whose Course_Toc has Kid false stores its TocId and
 * CourseId, fetches TocPathTitle from the service and hides the window, so the owner can read the
 * three properties afterwards. Closing is turned into hiding, so the same instance and its loaded
 * tree stay alive between uses.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xaml;
using ZalneNix.ServiceReferenceMv;
using ZalneNix;
using System.ServiceModel;
using MicroVideo.ViewModels;

namespace MicroVideo
{
    /// <summary>
    /// CourseTocView.xaml 的交互逻辑
    /// </summary>
    public partial class CourseTocView : Window
    {
        /// <summary>
        /// Read by CreateTocTree and by the double-click handler. It must hold its value before
        /// CreateTocTree runs, which is why the second constructor assigns it before that call.
        /// </summary>
        private int formType;//formType 0:我的课程，1:视导报告
        public int TocId { get; set; }
        public string TocPathTitle { get; set; }

        /// <summary>
        /// 课程id
        /// </summary>
        public int CourseId { get; set; }
        /// <summary>
        /// 扩展参数
        /// </summary>
        public object AddInUtility { get; private set; }

        /// <summary>
        /// 窗体类型： 0:我的课程，1:视导报告
        /// </summary>
        public int FormType
        {
            // Setting this after construction does not reload the tree; only the constructors call
            // CreateTocTree.
            get
            {
                return formType;
            }
            set
            { formType = value; }
        }

        /// <summary>
        /// Leaves formType at 0, so the tree lists the user's own courses.
        /// </summary>
        public CourseTocView()
        {
            InitializeComponent();
            CreateTocTree();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="formType">窗体类型： 0:我的课程，1:视导报告</param>
        public CourseTocView(int formType)
        {
            InitializeComponent();
            this.formType = formType;
            CreateTocTree();
        }

        /// <summary>
        /// Does nothing when ThisGlobal.WcfClient is null, leaving the controls as the XAML
        /// declares them. Values of formType other than 0 and 1 match no case and also change
        /// nothing.
        /// </summary>
        private void CreateTocTree()
        {
            if (ThisGlobal.WcfClient != null)
            {
                try
                {
                    // AddMessageHeader is called inside the scope and before the service call, so
                    // anything it places on the current operation context goes out with that call.
                    using (OperationContextScope scope = new OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                    {
                        ZalneNix.AddInUtility.AddMessageHeader();
                        switch (formType)
                        {
                            case 0:
                                View_Course[] courses = ThisGlobal.WcfClient.GetMyCourses(ThisGlobal.UserProFile.UserId);
                                // For formType 0, an empty list shows myCourse rather than
                                // txt_Err. With courses, the status row opens to a height of 21
                                // and myCourse_status is shown.
                                if (courses.Length == 0)
                                {
                                    txt_Err.Visibility = System.Windows.Visibility.Collapsed;
                                    tocTree.Visibility = System.Windows.Visibility.Collapsed;
                                    myCourse.Visibility = System.Windows.Visibility.Visible;
                                    myCourse_status.Visibility = System.Windows.Visibility.Collapsed;
                                    status_row.Height = new GridLength(0);
                                }
                                else
                                {
                                    txt_Err.Visibility = System.Windows.Visibility.Collapsed;
                                    tocTree.Visibility = System.Windows.Visibility.Visible;
                                    myCourse.Visibility = System.Windows.Visibility.Collapsed;
                                    myCourse_status.Visibility = System.Windows.Visibility.Visible;
                                    status_row.Height = new GridLength(21);
                                    tocTree.ItemsSource = CourseTocTreeItemModel.Create(courses, 0);
                                }
                                break;
                            case 1:
                                View_Course[] shidaoCourses = ThisGlobal.WcfClient.GetMyLearnCaseCourses(ThisGlobal.UserProFile.UserId);
                                if (shidaoCourses.Length == 0)
                                {
                                    // For formType 1, an empty list shows txt_Err with whatever
                                    // text it already holds. The status row stays at height 0 in
                                    // both branches of this case.
                                    txt_Err.Visibility = System.Windows.Visibility.Visible;
                                    tocTree.Visibility = System.Windows.Visibility.Collapsed;
                                    myCourse.Visibility = System.Windows.Visibility.Collapsed;
                                    myCourse_status.Visibility = System.Windows.Visibility.Collapsed;
                                    status_row.Height = new GridLength(0);
                                }
                                else
                                {
                                    txt_Err.Visibility = System.Windows.Visibility.Collapsed;
                                    tocTree.Visibility = System.Windows.Visibility.Visible;
                                    myCourse.Visibility = System.Windows.Visibility.Collapsed;
                                    myCourse_status.Visibility =  System.Windows.Visibility.Collapsed;
                                    status_row.Height = new GridLength(0);
                                    tocTree.ItemsSource = CourseTocTreeItemModel.Create(shidaoCourses, 3);
                                }

                                break;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // Shown in place of the tree when the window opens.
                    txt_Err.Text = ex.Message;
                    txt_Err.Visibility = System.Windows.Visibility.Visible;
                    tocTree.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Cancelling and hiding keeps the instance reusable. The Close call in myCourse_Click also
        /// comes through here, so it ends up hiding the window too.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
        }

        private void tocTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            
        }

        private void tocTree_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // With nothing selected, the double click is ignored.
            if (tocTree.SelectedItem == null)
                return;

            // toc is null when the selected item's Current is not a Course_Toc. Such items, like
            // those with Kid true, are ignored and the window stays open.
            Course_Toc toc = (tocTree.SelectedItem as CourseTocTreeItemModel).Current as Course_Toc;
            // Both cases run the same steps; any other formType makes a double click do nothing.
            switch (formType)
            {
                case 0:
                    if (toc != null && (!toc.Kid))
                    {
                        // TocId and CourseId are set before the service call. If that call fails,
                        // they already hold the new pick while TocPathTitle keeps its earlier
                        // value.
                        TocId = toc.TocId;
                        CourseId = toc.CourseId;
                        try
                        {
                            using (OperationContextScope scope = new OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                            {
                                ZalneNix.AddInUtility.AddMessageHeader();
                                TocPathTitle = ThisGlobal.WcfClient.GetTocPathTitle(TocId);
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // The chapter's path is unknown: the window stays open to try again.
                            MessageBox.Show(ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                        // The window is hidden, not closed, so the caller can still read TocId,
                        // CourseId and TocPathTitle.
                        this.Hide();
                    }
                    break;
                case 1:
                    if (toc!=null && (!toc.Kid))
                    {
                        TocId = toc.TocId;
                        CourseId = toc.CourseId;
                        try
                        {
                            using (OperationContextScope scope = new OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                            {
                                ZalneNix.AddInUtility.AddMessageHeader();
                                TocPathTitle = ThisGlobal.WcfClient.GetTocPathTitle(TocId);
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // The chapter's path is unknown: the window stays open to try again.
                            MessageBox.Show(ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                        this.Hide();
                    }
                    break;
            }
        }

        private void myCourse_Click(object sender, RoutedEventArgs e)
        {
            // Opens the site's course page in the default browser, logging in through a token. The
            // domain comes from AppSettings unless LoginInfoSettings holds a non-empty one;
            // GetLoginToken uses the same rule to choose which credentials it packs.
            AppSettings settings = new AppSettings();
            string domain = settings.Domain;
            ZalneNix.LoginInfoSettings loginInfoSettings = new ZalneNix.LoginInfoSettings();
            loginInfoSettings.Read();
            if (!string.IsNullOrEmpty(loginInfoSettings.Domain))
            {
                domain = loginInfoSettings.Domain;
            }
            // Only an owner that implements ITocView gets its TocView set to null; any other
            // owner, or none, is left alone.
            ITocView tocView = this.Owner as ITocView;
            if (tocView != null)
            {
                tocView.TocView = null;
            }
            this.Close();
            // The token is already URL-encoded by GetLoginToken, while the returnUrl path is
            // inserted as it stands.
            System.Diagnostics.Process.Start(string.Format("http://{0}/account/LoginForToken?token={1}&returnUrl={2}", domain, UpdaterUtility.GetLoginToken(), "/Resource/MyCourse"));
            
        }
    }
}
