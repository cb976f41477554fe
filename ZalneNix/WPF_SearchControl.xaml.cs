/*
 * A WPF control for browsing a course table-of-contents tree, listing that tree's resources page
 * by page from a WCF service, previewing the chosen resource, and handing links to it to the
 * parent form. Picking a tree node stores an id in m_CurrentTocId and starts GetResources or
 * GetResourceOthers, chosen by ResLb. Each query starts an asynchronous service call and fills a
 * fresh collection on the worker thread. The dispatcher then passes that collection to BindData,
 * which binds the list and builds pager links that call back into the same query methods. Picking
 * a list item opens a media URL in MPlay or a page in OtherWebBrowser. Two full-screen toggles
 * share one set of saved column widths and row heights, and an Escape hotkey, registered on
 * Loaded, leaves whichever mode is on.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Documents;
using System.Configuration;
using System.ServiceModel;

using BusyIndicator;
using MicroVideo.ViewModels;

namespace ZalneNix 
{
    public partial class WPF_SearchControl : UserControl
    {
        #region Members
        /// <summary>
        /// Dereferenced without a null check by the ResLb setter, both full-screen toggles and the
        /// insert handlers, so it must be assigned before any of those run.
        /// </summary>
        public SearchFormBase ParentForm { get; set; }
        /// <summary>
        /// Host used in built links when the LearnDomain app setting is missing or empty.
        /// </summary>
        private string defaultDomain = "learn.example";
        /// <summary>
        /// Filter passed to the basic-resource search. The constructor's reply sets it to "x" when
        /// the user has learn-case courses and to empty when there are none, and rdo_Click replaces
        /// it with a radio button's Tag.
        /// </summary>
        string m_appraisalResult = "x";

         
        #endregion

        #region Constructors
        /// <summary>
        /// Wires the tree, load and unload, list selection and the two full-screen events after
        /// InitializeComponent, because the named elements exist only from then on; the learn-case
        /// check runs asynchronously alongside.
        /// </summary>
        public WPF_SearchControl()
        {
            InitializeComponent();

            try
            {
                // The Begin call is made inside the scope so that what
                // AddInUtility.AddMessageHeader puts on the current operation context goes out
                // with that call.
                using (OperationContextScope scope = new OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                {
                    AddInUtility.AddMessageHeader();
                    ThisGlobal.WcfClient.BeginGetMyLearnCaseCourses(ThisGlobal.UserProFile.UserId,
                        (ar) =>
                        {
                            try
                            {
                                // Runs on a WCF worker thread; any failure here is swallowed,
                                // leaving the radio row and filter at their initial values.
                                ServiceReferenceMv.View_Course[] _coures = ThisGlobal.WcfClient.EndGetMyLearnCaseCourses(ar);
                                // Row heights and fields read by UI code are changed on the UI
                                // thread.
                                Dispatcher.BeginInvoke(new Action(() =>
                                {

                                    // Any course at all shows the 20-pixel radio row and sets the
                                    // filter to "x"; an empty array hides the row and clears the
                                    // filter. m_IsLearnCase is read later by RadioShow.
                                    if (_coures.Length > 0)
                                    {
                                        m_IsLearnCase = true;
                                        RowRadio.Height = new GridLength(20);
                                        m_appraisalResult = "x";
                                    }
                                    else
                                    {
                                        m_IsLearnCase = false;
                                        RowRadio.Height = new GridLength(0);
                                        m_appraisalResult = "";
                                    }

                                }));
                            }
                            catch
                            {
                            }
                        }
                     , null);
                }
            }
            catch (Exception)
            {
            }

            // The tree is filled synchronously here, before the handlers are attached, so this
            // assignment does not raise TocTree_SelectedItemChanged through the handler.
            TocTree.ItemsSource = CourseTocTreeItemModel.Create();
            TocTree.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(TocTree_SelectedItemChanged);
            this.Loaded += new RoutedEventHandler(WPF_SearchControl_Loaded);
            this.Unloaded += new RoutedEventHandler(WPF_SearchControl_Unloaded);
            this.ResourcesListBox.SelectionChanged += new SelectionChangedEventHandler(ResourcesListBox_SelectionChanged);
            this.MPlay.FullScreen += new EventHandler<EventArgs>(MPlay_FullScreenEvent);
            this.OtherWebBrowser.FullScreen += new EventHandler<EventArgs>(OtherWebBrowser_FullScreenEvent);

        }




        #endregion

        #region mPlay_FullScreen Method

        /// <summary>
        /// Which full-screen mode is on; each toggle reads its own flag to pick between entering
        /// and leaving.
        /// </summary>
        bool isMPlayFullScreen = false;
        bool isWebBrowserFullScreen = false;
        /// <summary>
        /// Saved column widths, written on entering either full-screen mode and read back on
        /// leaving; both toggles use these same fields.
        /// </summary>
        GridLength oldMainCol1Width;
        GridLength oldMainCol2Width;
        GridLength oldMainCol3Width;

        /// <summary>
        /// Saved heights of the search, button and radio rows, shared by both toggles like the
        /// widths above.
        /// </summary>
        GridLength RowSearchHeight = new GridLength(0);
        GridLength RowButtonHeight = new GridLength(0);
        GridLength RowRadioHeight = new GridLength(0);

        /// <summary>
        /// Height saved on entering full screen and written back on leaving.
        /// </summary>
        double oldMPlayHeight;
        /// <summary>
        /// 全屏和非全屏切换
        /// </summary>
        private void MPlay_FullScreen()
        {
            // Entering saves the current layout and then hides the side columns and top rows;
            // leaving restores exactly what was saved. The flag must therefore track the real
            // state, or the restore would write back stale values.
            if (!isMPlayFullScreen)
            {

                isMPlayFullScreen = true;

                oldMainCol1Width = this.MainCol1.Width;
                oldMainCol2Width = this.MainCol2.Width;
                oldMainCol3Width = this.MainCol3.Width;


                // With both other columns at zero, the 1* column takes the whole width.
                this.MainCol1.Width = new GridLength(0);
                this.MainCol2.Width = new GridLength(0);
                this.MainCol3.Width = new GridLength(1, GridUnitType.Star);

                RowSearchHeight = this.RowSearch.Height;
                RowButtonHeight = this.RowButton.Height;
                RowRadioHeight = this.RowRadio.Height;
                this.RowSearch.Height = new GridLength(0);
                this.RowButton.Height = new GridLength(0);
                this.RowRadio.Height = new GridLength(0);


                // The player is given the grid's current ActualHeight as a fixed pixel value, so
                // it does not follow later changes to the grid's size.
                this.oldMPlayHeight = this.MPlay.Height;
                this.MPlay.Height = MainGrid.ActualHeight;

                this.StackPanelDetail.Visibility = Visibility.Collapsed;

                // The parent form is set to SetSizable(false) while in full screen and back to
                // true on leaving.
                this.ParentForm.SetSizable(false);


            }
            else
            {
                isMPlayFullScreen = false;


                this.MainCol1.Width = oldMainCol1Width;
                this.MainCol2.Width = oldMainCol2Width;
                this.MainCol3.Width = oldMainCol3Width;

                this.RowSearch.Height = RowSearchHeight;
                this.RowButton.Height = RowButtonHeight;
                this.RowRadio.Height = RowRadioHeight;


                this.MPlay.Height = oldMPlayHeight;
                this.StackPanelDetail.Visibility = Visibility.Visible;

                this.ParentForm.SetSizable(true);
            }

        }
        /// <summary>
        /// 全屏和非全屏切换
        /// </summary>
        private void OtherWebBrowser_FullScreen()
        {
            // Mirrors MPlay_FullScreen for the browser. Because it writes the same saved fields,
            // entering one mode while the other is on replaces the layout that the first mode
            // would restore.
            if (!isWebBrowserFullScreen)
            {

                isWebBrowserFullScreen = true;

                oldMainCol1Width = this.MainCol1.Width;
                oldMainCol2Width = this.MainCol2.Width;
                oldMainCol3Width = this.MainCol3.Width;


                this.MainCol1.Width = new GridLength(0);
                this.MainCol2.Width = new GridLength(0);
                this.MainCol3.Width = new GridLength(1, GridUnitType.Star);

                RowSearchHeight = this.RowSearch.Height;
                RowButtonHeight = this.RowButton.Height;
                RowRadioHeight = this.RowRadio.Height;
                this.RowSearch.Height = new GridLength(0);
                this.RowButton.Height = new GridLength(0);
                this.RowRadio.Height = new GridLength(0);

                this.oldMPlayHeight = this.MPlay.Height;
                // The browser, not the player, is stretched to the grid's current height.
                this.OtherWebBrowser.Height = MainGrid.ActualHeight;

                this.StackPanelDetail.Visibility = Visibility.Collapsed;

                this.ParentForm.SetSizable(false);


            }
            else
            {
                isWebBrowserFullScreen = false;

                this.MainCol1.Width = oldMainCol1Width;
                this.MainCol2.Width = oldMainCol2Width;
                this.MainCol3.Width = oldMainCol3Width;

                this.RowSearch.Height = RowSearchHeight;
                this.RowButton.Height = RowButtonHeight;
                this.RowRadio.Height = RowRadioHeight;


                this.OtherWebBrowser.Height = oldMPlayHeight;
                this.StackPanelDetail.Visibility = Visibility.Visible;

                this.ParentForm.SetSizable(true);
            }

        }


        /// <summary>
        /// 在外部处理确定及取消
        /// </summary>
        public void MPlay_Reset(bool isFullScreen)
        {
            // Playback stops before any layout change, even when the early return below is taken.
            this.MPlay.Stop();

            // An unassigned GridLength compares equal to GridLength.Auto, so this returns early
            // when no full-screen entry has stored real widths, and also when the saved widths
            // really were all Auto.
            if (oldMainCol1Width == GridLength.Auto && oldMainCol2Width == GridLength.Auto && oldMainCol3Width == GridLength.Auto)
            {
                return;
            }

            #region 无法退出全屏模式            
            // Forcing the flag picks the branch the toggle takes. For example, MPlay_Reset(true)
            // sets the flag to true, so MPlay_FullScreen runs its restore branch; false makes it
            // enter full screen.
            this.isMPlayFullScreen = isFullScreen;
            this.MPlay_FullScreen();
            #endregion

        }
        #endregion

        #region GlobalHotKey Exit
        /// <summary>
        /// Created on every Loaded and unregistered on Unloaded, so Escape is only handled while
        /// the control is loaded.
        /// </summary>
        GlobalHotKey.HotKeyProvider m_HotKeyProvider;

        void WPF_SearchControl_Loaded(object sender, RoutedEventArgs e)
        {
            m_HotKeyProvider = new GlobalHotKey.HotKeyProvider();
            // Registers Escape with no modifiers through GlobalHotKey, so the key is handled by
            // m_HotKeyProvider_HotKeyPressed rather than only by the focused element.
            m_HotKeyProvider.Register(ModifierKeys.None, Key.Escape);
            m_HotKeyProvider.HotKeyPressed += new EventHandler<GlobalHotKey.HotKeyPressedEventArgs>(m_HotKeyProvider_HotKeyPressed);
            try
            {
                this.PageTextBlock.Inlines.Clear();
                // Selecting the first root item raises SelectedItemChanged, which loads that
                // item's resources. If no container has been generated yet, treeItem is null and
                // the resulting exception is swallowed by the empty catch.
                if (this.TocTree.SelectedItem == null && this.TocTree.Items.Count > 0)
                {
                    TreeViewItem treeItem = (TreeViewItem)this.TocTree.ItemContainerGenerator.ContainerFromItem(this.TocTree.Items[0]);
                    treeItem.IsSelected = true;
                    treeItem.Focus();
                }
            }
            catch
            {
            }
        }
        void WPF_SearchControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (m_HotKeyProvider != null)
            {
                // Unregisters the same key and modifier pair registered in Loaded.
                m_HotKeyProvider.Unregister(ModifierKeys.None, Key.Escape);
            }
        }



        void m_HotKeyProvider_HotKeyPressed(object sender, GlobalHotKey.HotKeyPressedEventArgs e)
        {
            // The key is checked again because the provider raises this one event for every
            // registered hotkey.
            if ((ModifierKeys)e.HotKey.ModifierKeys == ModifierKeys.None && e.HotKey.Key == Key.Escape)
            {
                // The two flags are checked separately, so whichever modes are on are all left on
                // a single press.
                if (isMPlayFullScreen)
                {
                    this.MPlay_FullScreen();
                }
                if (isWebBrowserFullScreen)
                {
                    this.OtherWebBrowser_FullScreen();
                }
            }
        }
        #endregion

        #region MPlay_FullScreenEvent
        /// <summary>
        /// Raised by the player's own full-screen control; each raise flips the mode.
        /// </summary>
        void MPlay_FullScreenEvent(object sender, EventArgs e)
        {
            this.MPlay_FullScreen();

        }
        /// <summary>
        /// Same toggle for the browser's own full-screen control.
        /// </summary>
        void OtherWebBrowser_FullScreenEvent(object sender, EventArgs e)
        {
            this.OtherWebBrowser_FullScreen();
        }
        #endregion

        #region ResourcesListBox_SelectionChanged
        void ResourcesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The browser is blanked before anything else, so it is cleared even when the
            // selection was removed rather than changed.
            this.OtherWebBrowser.OpenUrl("about:blank");
            try
            {
                if (e.AddedItems.Count <= 0)
                {
                    return;
                }

                // The field is set before the null check; an item that is not a View_Resource
                // therefore clears m_CurrentResource, which the insert handlers then treat as no
                // selection.
                this.m_CurrentResource = e.AddedItems[0] as View_Resource;
                // Local snapshot used in the reply to tell whether the selection has moved on.
                View_Resource selected = this.m_CurrentResource;

                if (this.m_CurrentResource == null)
                {
                    return;
                }
                // ResLb 0 and 1 are played in MPlay from a URL the service returns; any other
                // value shows a server page in the browser.
                if (this.ResLb == 0 || this.ResLb == 1)
                {
                    this.MPlay.Visibility = System.Windows.Visibility.Visible;
                    this.OtherWebBrowser.Visibility = System.Windows.Visibility.Hidden;

                    using (OperationContextScope scope = new OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                    {
                        AddInUtility.AddMessageHeader();
                        ThisGlobal.WcfClient.BeginGetResourceMediaUrl(this.m_CurrentResource.ResourceId,
                               (ar) =>
                               {
                                   try
                                   {
                                       // Fetched on a worker thread; a failed call is swallowed
                                       // and the player is left as it was.
                                       string _mediaUrl = ThisGlobal.WcfClient.EndGetResourceMediaUrl(ar);
                                       Dispatcher.BeginInvoke(new Action(() =>
                                       {
                                            // Opened on the UI thread, only if no other item has
                                            // been picked before this reply arrived.
                                            if (selected == this.m_CurrentResource)
                                            {
                                                this.MPlay.Open(_mediaUrl);
                                            }
                                       }));

                                   }
                                   catch
                                   {
                                   }
                               }
                            , null);
                    }
                }
                else
                {
                    //其它
                    string serverdomain = ConfigurationManager.AppSettings["LearnDomain"];
                    // Only a configured domain is passed through GetShortDomain; the fallback is
                    // used exactly as it is.
                    if (string.IsNullOrEmpty(serverdomain))
                    {
                        serverdomain = defaultDomain;
                    }
                    else
                    {
                        serverdomain = AddInUtility.GetShortDomain(serverdomain);
                    }
                    // The resource id becomes the last path segment, followed by the h=false
                    // query; the insert handlers build the same path without that query.
                    string url = string.Format("http://{0}/Home/Twk_AddIn_ShowOther/{1}?h=false", serverdomain, this.m_CurrentResource.ResourceId);


                    this.MPlay.Visibility = System.Windows.Visibility.Hidden;
                    this.OtherWebBrowser.Visibility = System.Windows.Visibility.Visible;
                    this.OtherWebBrowser.OpenUrl(url);



                }
            }
            catch
            {
            }
        }
        #endregion

        #region TocTree_SelectedItemChanged
        /// <summary>
        /// Collection from the newest query. Each reply compares its own collection with this field
        /// and binds only when they are the same object, so an older reply that arrives late is
        /// dropped.
        /// </summary>
        private View_ResourceCollection m_View_Resources;
        /// <summary>
        /// Positive for a table-of-contents node and the negated CourseId for a course node, so
        /// course 7 is stored as -7. Zero means nothing has been picked yet, and no query runs.
        /// </summary>
        int m_CurrentTocId;
        /// <summary>
        /// Resource last picked in the list; read by the preview, the insert handlers and
        /// TocHyperLink_Click.
        /// </summary>
        View_Resource m_CurrentResource;

        void TocTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // A node whose Current is neither a course nor a TOC entry, or a NewValue that is
                // not a tree model, leaves the previous id in place; the query below then runs
                // again for that id.
                CourseTocTreeItemModel v = e.NewValue as CourseTocTreeItemModel;
                if (v != null)
                {

                    //课程
                    ServiceReferenceMv.View_Course cou = v.Current as ServiceReferenceMv.View_Course;
                    if (cou != null)
                    {
                        m_CurrentTocId = -1 * cou.CourseId;

                    }
                    else
                    {
                        ServiceReferenceMv.Course_Toc t = v.Current as ServiceReferenceMv.Course_Toc;
                        if (t != null)
                        {
                            m_CurrentTocId = t.TocId;
                        }
                    }




                }
                // A new node always starts an unfiltered search, so the text box is cleared to
                // match.
                this.txtSearch.Text = "";
                if (m_CurrentTocId != 0)
                {
                    if (this.ResLb == 0 || this.ResLb == 1)
                    {
                        GetResources(m_CurrentTocId, "", m_appraisalResult, 30, 1);
                    }
                    else
                    {
                        // Calls with an explicit userId of 0; the other callers rely on the same
                        // default.
                        GetResourceOthers(m_CurrentTocId, "", 30, 1, 0);
                    }

                }
            }
            catch (Exception)
            {
            }

        }
        #endregion

        #region PageHyperlink_Click
        /// <summary>
        /// Tag holds the page number written by BindData. A missing or unparsable tag leaves page
        /// at 0.
        /// </summary>
        private void PageHyperlink_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink h = sender as Hyperlink;
            if (h != null)
            {
                int page = 0;
                if (h.Tag != null)
                {
                    Int32.TryParse(h.Tag.ToString(), out page);
                }
                if (this.ResLb == 0 || this.ResLb == 1)
                {
                    // Keeps the current search text and filter, so paging stays within the last
                    // search.
                    GetResources(this.m_CurrentTocId, this.txtSearch.Text, m_appraisalResult, 30, page);
                }
                else
                {
                    GetResourceOthers(this.m_CurrentTocId, this.txtSearch.Text, 30, page);
                }
            }
        }

        #endregion

        #region ResLb,RadioShow

        //0：基础示范课 1：基础入学课 2：其它资源
        int resLb = 0;
        /// <summary>
        /// Values 0, 1 and 2 as in the comment above. Every set notifies
        /// ParentForm.SetToolButtonState, even when the value does not change.
        /// </summary>
        public int ResLb
        {
            get { return resLb; }
            set
            {
                resLb = value;
                ParentForm.SetToolButtonState(this.resLb);
            }
        }


        /// <summary>
        /// 基础示范课时，显示按钮
        /// </summary>
        private void RadioShow()
        {
            // The radio row is shown only for ResLb 0 when learn-case courses exist; every other
            // case collapses it.
            if (this.ResLb == 0)
            {
                if (m_IsLearnCase)
                {
                    RowRadio.Height = new GridLength(20);
                }
                else
                {
                    RowRadio.Height = new GridLength(0);
                }
            }
            else
            {
                RowRadio.Height = new GridLength(0);
            }

            // Any full-screen mode is left before the list changes, so the saved layout is
            // restored first.
            if (isMPlayFullScreen)
            {
                MPlay_FullScreen();
            }

            if (isWebBrowserFullScreen)
            {
                OtherWebBrowser_FullScreen();
            }
            // Clears both previews, because the item they showed may not be in the new list.
            this.MPlay.Open("");
            this.OtherWebBrowser.OpenUrl("about:blank");
        }

        #endregion

        /// <summary>
        /// Set only by the constructor's service reply; false until that reply arrives.
        /// </summary>
        bool m_IsLearnCase = false;

        #region 查询资源
        /// <summary>
        /// Re-runs the query for the current node with empty search text, on page 1, choosing the
        /// search by the current ResLb.
        /// </summary>
        public void GetResources()
        {
            RadioShow();
            if (m_CurrentTocId != 0)
            {
                if (this.ResLb == 0 || this.ResLb == 1)
                {
                    GetResources(m_CurrentTocId, "", m_appraisalResult, 30, 1);
                }
                else
                {
                    GetResourceOthers(m_CurrentTocId, "", 30, 1);
                }
            }

        }
        #endregion

        #region GetResources

        /// <summary>
        /// Paging state for BindData: the server's total row count, the page requested and the page
        /// size.
        /// </summary>
        long recordCount;
        int currentPage;
        int pageSize;

        /// <summary>
        /// A userId of 0 or more searches the node through GetResource_SearchABCD and sets ResLb to
        /// 0. A negative userId lists that user's resources through GetResourceForUser with the
        /// sign removed, so -5 asks for user 5, and sets ResLb to 1.
        /// </summary>
        public void GetResources(int id, string searchText, string appraisalResult, int pageSize, int page, int userId = 0)
        {
            // RadioShow runs before ResLb is set below, so it still sees the previous value.
            RadioShow();
            try
            {
                // Turned off in BindData. When a call fails, the reply's empty catch skips
                // BindData, so the indicator stays on until busyr_Cancel clears it.
                busyr.IsBusy = true;
                this.currentPage = page;
                this.pageSize = pageSize;

                this.MPlay.Open("");


                // A fresh collection is made for every query and filled on the worker thread. It is
                // bound only if no later query has replaced it by then.
                View_ResourceCollection resources = m_View_Resources = new View_ResourceCollection();

                if (userId >= 0)
                {
                    //自己或是其它人
                    this.ResLb = 0;

                    using (OperationContextScope scope = new OperationContextScope(
                       ThisGlobal.WcfClient.InnerChannel))
                    {
                        AddInUtility.AddMessageHeader();
                        ThisGlobal.WcfClient.BeginGetResource_SearchABCD(id, userId, searchText, appraisalResult, pageSize, page,
                            (ar) =>
                            {
                                try
                                {
                                    ServiceReferenceMv.View_Resource[] reslabs = ThisGlobal.WcfClient.EndGetResource_SearchABCD(ar);
                                    // No rows give no total.
                                    long count = 0;


                                    // Each row carries the total count; the value kept is the last
                                    // row's.
                                    foreach (ServiceReferenceMv.View_Resource v in reslabs)
                                    {
                                        count = v.ReCount;
                                        View_Resource resLab = new View_Resource()
                                        {
                                            CourseId = v.CourseId,
                                            CourseName = v.CourseName,
                                            CreateDateString = v.CreateDate.ToLongDateString(),
                                            Description = v.Description,
                                            HeadTitle = v.HeadTitle,
                                            IsAudit = v.IsAudit,
                                            KeyWord = v.KeyWord,
                                            MediaFile = v.MediaFile,
                                            Name = v.Name,
                                            QuestionCount = v.QuestionCount,
                                            Rating = v.Rating,
                                            ReCount = v.ReCount,
                                            ResourceId = v.ResourceId,
                                            SchoolParagraphId = v.SchoolParagraphId,
                                            SchoolParagraphName = v.SchoolParagraphName,
                                            TocId = v.TocId,
                                            TocPath = v.TocPath,
                                            TocTitle = v.TocTitle,
                                            UserId = v.UserId,
                                            VisitCount = v.VisitCount,
                                            AudiResultString = "通过",
                                            AppraisalResult = v.AppraisalResult
                                        };

                                        // Filled on the worker thread, before the collection is
                                        // bound; it is handed to the UI only after the loop ends.
                                        resources.Add(resLab);

                                    }

                                    Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        // Only the newest query is shown, with its own total.
                                        if (resources == m_View_Resources)
                                        {
                                            // The total is stored only for the newest query, so a
                                            // stale reply cannot change the pager.
                                            recordCount = count;
                                            BindData();
                                        }
                                    }));

                                }
                                catch
                                {
                                }
                            }
                            , null);
                    }
                }
                else
                {
                    //他的基础学案
                    this.ResLb = 1;
                    using (OperationContextScope scope = new OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                    {
                        AddInUtility.AddMessageHeader();

                        // The sign is flipped back, so the service gets a positive user id.
                        ThisGlobal.WcfClient.BeginGetResourceForUser(-1 * userId,
                            (ar) =>
                            {
                                try
                                {
                                    ServiceReferenceMv.View_Course_Resource[] reslabs = ThisGlobal.WcfClient.EndGetResourceForUser(ar);
                                    // This reply has no total, so count stays 0 and BindData draws
                                    // no pager.
                                    long count = 0;

                                    foreach (ServiceReferenceMv.View_Course_Resource v in reslabs)
                                    {
                                        // ReCount is fixed at 0 here. AudiResultString gets the
                                        // passing label only when AudiResult is true, and the
                                        // other label otherwise.
                                        View_Resource resLab = new View_Resource()
                                        {
                                            CourseId = v.CourseId,
                                            CourseName = v.CourseName,
                                            CreateDateString = v.CreateDate.ToLongDateString(),
                                            Description = v.Description,
                                            HeadTitle = v.HeadTitle,
                                            IsAudit = v.IsAudit,
                                            KeyWord = v.KeyWord,
                                            MediaFile = v.MediaFile,
                                            Name = v.Name,
                                            QuestionCount = v.QuestionCount,
                                            Rating = v.Rating,
                                            ReCount = 0,
                                            ResourceId = v.ResourceId,
                                            SchoolParagraphId = v.SchoolParagraphId,
                                            SchoolParagraphName = v.SchoolParagraphName,
                                            TocId = v.TocId,
                                            TocPath = v.TocPath,
                                            TocTitle = v.TocTitle,
                                            UserId = v.UserId,
                                            VisitCount = v.VisitCount,
                                            AppraisalResult = v.AppraisalResult,
                                            AudiResultString = v.AudiResult == true ? "通过" : "不通过"
                                        };

                                        resources.Add(resLab);

                                    }

                                    Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        // Only the newest query is shown, with its own total.
                                        if (resources == m_View_Resources)
                                        {
                                            recordCount = count;
                                            BindData();
                                        }
                                    }));
                                }
                                catch (Exception)
                                {
                                }
                            }
                            , null);
                    }
                }





            }
            catch
            {
            }

        }
        /// <summary>
        /// 查询其它资源
        /// </summary>
        /// <param name="id"></param>
        /// <param name="searchText"></param>
        /// <param name="pageSize"></param>
        /// <param name="page"></param>
        /// <param name="userId"></param>
        public void GetResourceOthers(int id, string searchText, int pageSize, int page, int userId = 0)
        {
            // Always sets ResLb to 2 and passes userId to the service unchanged.
            RadioShow();
            try
            {
                busyr.IsBusy = true;
                this.currentPage = page;
                this.pageSize = pageSize;

                this.MPlay.Open("");


                View_ResourceCollection resources = m_View_Resources = new View_ResourceCollection();
                this.ResLb = 2;

                using (OperationContextScope scope = new OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                {
                    AddInUtility.AddMessageHeader();
                    ThisGlobal.WcfClient.BeginGetResourceOther_Search(id, userId, searchText, pageSize, page,
                    (ar) =>
                    {

                        try
                        {
                            ServiceReferenceMv.View_ResourceOther[] reslabs = ThisGlobal.WcfClient.EndGetResourceOther_Search(ar);
                            long count = 0;



                            foreach (ServiceReferenceMv.View_ResourceOther v in reslabs)
                            {
                                // As with the basic search, the total kept is the last row's
                                // ReCount.
                                count = v.ReCount;

                                // These rows have no audit or question data of their own, so
                                // IsAudit is fixed at true, QuestionCount at 0 and AppraisalResult
                                // at empty. ResourceId comes from ResourceOtherId, so later URLs
                                // use that id.
                                View_Resource resLab = new View_Resource()
                                {
                                    CourseId = v.CourseId,
                                    CourseName = v.CourseName,
                                    CreateDateString = v.CreateDate.ToLongDateString(),
                                    Description = v.Description,
                                    HeadTitle = v.HeadTitle,
                                    IsAudit = true,
                                    KeyWord = v.KeyWord,
                                    MediaFile = v.MediaFile,
                                    Name = v.Name,
                                    QuestionCount = 0,
                                    Rating = v.Rating,
                                    ReCount = v.ReCount,
                                    ResourceId = v.ResourceOtherId,
                                    SchoolParagraphId = v.SchoolParagraphId,
                                    SchoolParagraphName = v.SchoolParagraphName,
                                    TocId = v.TocId,
                                    TocPath = v.TocPath,
                                    TocTitle = v.TocTitle,
                                    UserId = v.UserId,
                                    VisitCount = v.VisitCount,
                                    AudiResultString = "通过",
                                    AppraisalResult = ""
                                };

                                resources.Add(resLab);

                            }

                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                // Same newest-query check as in GetResources.
                                if (resources == m_View_Resources)
                                {
                                    recordCount = count;
                                    BindData();
                                }
                            }));
                        }
                        catch
                        {
                        }
                    }
                    , null);
                }


            }
            catch
            {
            }

        }

        /// <summary>
        /// Runs on the UI thread, called from the reply callbacks only for the newest query.
        /// </summary>
        private void BindData()
        {

            // The indicator is turned off before anything that could throw, so it is hidden even
            // if the pager build fails.
            busyr.IsBusy = false;

            try
            {
                //绑定数据
                this.DataContext = m_View_Resources;
                //Page信息
                this.PageTextBlock.Inlines.Clear();
                // With no total, the list is still bound but the pager stays empty.
                if (recordCount <= 0)
                {
                    return;
                }

                // Rounds up. For example, 61 rows at 30 per page gives 2, and since 2 × 30 is not
                // 61 the page count becomes 3. A pageSize of 0 would throw here, and the catch
                // would leave the pager empty.
                int pageCount = (int)(recordCount / pageSize);
                if (pageCount * pageSize != recordCount)
                {
                    pageCount = pageCount + 1;
                }

                // Shows a window of up to five pages that starts two before the current one. With
                // page 5 of 6 the window is 3 to 7, clamped to 3 to 6; with page 1 it is 1 to 5.
                int firstPage = currentPage - 2;
                if (firstPage < 1)
                {
                    firstPage = 1;
                }

                int lastPage = firstPage + 4;
                if (lastPage > pageCount)
                {
                    lastPage = pageCount;

                }

                // A "<" link appears only after the first page. Its Tag is the previous page
                // number, which PageHyperlink_Click parses.
                if (currentPage > 1)
                {
                    Hyperlink lb = new Hyperlink(new Run("<"));
                    lb.Tag = currentPage - 1;
                    lb.FontSize = 15;
                    lb.Click += new RoutedEventHandler(PageHyperlink_Click);


                    Label hyper = new Label();
                    hyper.Content = lb;

                    // Uses the LinkLabel style from this control's resources; if there is no such
                    // key, the cast gives null.
                    hyper.Style = this.Resources["LinkLabel"] as Style;
                    this.PageTextBlock.Inlines.Add(hyper);
                }
                // The current page is plain text; every other page is a link whose Tag is its
                // number.
                for (int i = firstPage; i <= lastPage; i++)
                {
                    if (i == currentPage)
                    {
                        Label lb = new Label();
                        lb.Content = i.ToString();
                        lb.FontSize = 15;
                        this.PageTextBlock.Inlines.Add(lb);
                    }
                    else
                    {
                        Hyperlink lb = new Hyperlink(new Run(i.ToString()));
                        lb.Tag = i;
                        lb.FontSize = 15;
                        lb.Click += new RoutedEventHandler(PageHyperlink_Click);

                        Label hyper = new Label();
                        hyper.Content = lb;


                        hyper.Style = this.Resources["LinkLabel"] as Style;
                        this.PageTextBlock.Inlines.Add(hyper);
                    }


                }
                // A ">" link appears only before the last page.
                if (currentPage < pageCount)
                {
                    Hyperlink lb = new Hyperlink(new Run(">"));

                    lb.Tag = currentPage + 1;
                    lb.FontSize = 15;
                    lb.Click += new RoutedEventHandler(PageHyperlink_Click);

                    Label hyper = new Label();
                    hyper.Content = lb;

                    hyper.Style = this.Resources["LinkLabel"] as Style;
                    this.PageTextBlock.Inlines.Add(hyper);


                }


            }
            catch (Exception)
            {
            }



        }
        #endregion

        #region TocHyperLink_Click,TeacherHyperLink_Click
        private void TocHyperLink_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink h = sender as Hyperlink;
            if (h != null)
            {
                if (h.Tag != null)
                {
                    // Parses the link's Tag into m_CurrentTocId; an unparsable tag sets it to 0.
                    Int32.TryParse(h.Tag.ToString(), out m_CurrentTocId);
                }
                if (m_CurrentResource != null)
                {
                    // Moves the tree to the course and TOC path of the selected resource, which
                    // can select a node and so start a new query.
                    GotoTreeItem(m_CurrentResource.CourseId, m_CurrentResource.TocPath);

                }

            }
        }
        private void TeacherHyperLink_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink h = sender as Hyperlink;
            if (h != null)
            {
                int teacher = 0;
                if (h.Tag != null)
                {
                    Int32.TryParse(h.Tag.ToString(), out teacher);
                }
                this.txtSearch.Text = "";
                // Clears the search text and filter and passes the Tag as userId; a negative tag
                // takes the per-user branch of GetResources.
                GetResources(m_CurrentTocId, "", "", 30, 1, teacher);
            }
        }

        /// <summary>
        ///  查找课程对应的树节点
        /// </summary>
        /// <param name="courseId"></param>
        /// <returns></returns>
        private CourseTocTreeItemModel GetTreeCourseItem(int courseId)
        {
            // Searches only the root items for a course with a matching CourseId, and returns null
            // when none matches.
            foreach (CourseTocTreeItemModel item in TocTree.Items)
            {
                ServiceReferenceMv.View_Course cou = item.Current as ServiceReferenceMv.View_Course;
                if (cou != null)
                {
                    if (courseId == cou.CourseId)
                    {
                        return item;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 设置当前选择
        /// </summary>
        /// <param name="courseId"></param>
        /// <param name="tocPath"></param>
        private void GotoTreeItem(int courseId, string tocPath)
        {
            // Walks a comma-separated list of TocIds down from the course node. For "3,8" it
            // expands the course, moves to its child with TocId 3, then expands that and moves to
            // its child 8. An id with no matching child leaves the walk at the current node for
            // the next id.
            CourseTocTreeItemModel courseItem = this.GetTreeCourseItem(courseId);
            if (courseItem == null)
            {
                return;
            }
            string[] vals = tocPath.Split(',');
            foreach (string val in vals)
            {
                int tocId = 0;
                // A segment that does not parse becomes 0, which is searched for like any other
                // id.
                Int32.TryParse(val, out tocId);

                courseItem.IsExpanded = true;
                foreach (CourseTocTreeItemModel item in courseItem.Children)
                {
                    ServiceReferenceMv.Course_Toc toc = item.Current as ServiceReferenceMv.Course_Toc;
                    if (toc != null)
                    {
                        if (toc.TocId == tocId)
                        {
                            courseItem = item;
                            break;
                        }
                    }
                }
            }


            // Forces a layout pass so that item containers exist for the nodes just expanded
            // before the lookup runs; a container is selected and focused only if one is found.
            TocTree.UpdateLayout();
            TreeViewItem tvi = TocTree.ContainerFromItem(courseItem);
            if (tvi != null)
            {
                tvi.IsSelected = true;
                tvi.Focus();

            }

        }

        #endregion

        #region ImageSearch_MouseLeftButtonUp,txtSearch_KeyUp
        private void ImageSearch_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Searches the current node from page 1 with the typed text and the current filter.
            GetResources(m_CurrentTocId, txtSearch.Text, m_appraisalResult, 30, 1, 0);
        }

        private void txtSearch_KeyUp(object sender, KeyEventArgs e)
        {
            // Only the Return key starts a search; other keys do nothing here.
            if (e.Key == Key.Return)
            {
                GetResources(m_CurrentTocId, txtSearch.Text, m_appraisalResult, 30, 1, 0);
            }
        }
        #endregion

        #region InsertTwoCode InsertHyperLink
        private void btnInsertTwoCode_Click(object sender, RoutedEventArgs e)
        {
            if (m_CurrentResource == null)
            {
                return;
            }

            //生成连接地址
            string serverdomain = ConfigurationManager.AppSettings["LearnDomain"];
            // Same domain fallback as the preview path.
            if (string.IsNullOrEmpty(serverdomain))
            {
                serverdomain = defaultDomain;
            }
            else
            {
                serverdomain = AddInUtility.GetShortDomain(serverdomain);
            }

            string url = "";
            // ResLb 0 and 1 link to the play page; any other value links to the show-other page
            // without the h=false query used for preview.
            if (this.ResLb == 0 || this.ResLb == 1)
            {

                //基础资源
                url = string.Format("http://{0}/Home/Twk_AddIn_Play/{1}", serverdomain, m_CurrentResource.ResourceId);
            }
            else
            {
                //其它资源
                url = string.Format("http://{0}/Home/Twk_AddIn_ShowOther/{1}", serverdomain, m_CurrentResource.ResourceId);

            }

            // The parent form receives the built URL and the resource's HeadTitle.
            this.ParentForm.InsertTwoCode(url, m_CurrentResource.HeadTitle);
        }

        /// <summary>
        /// Builds the same URL as btnInsertTwoCode_Click but passes it to InsertHyperLink.
        /// </summary>
        private void btnInsertHyperLink_Click(object sender, RoutedEventArgs e)
        {
            if (m_CurrentResource == null)
            {
                return;
            }

            //生成连接地址
            string serverdomain = ConfigurationManager.AppSettings["LearnDomain"];
            if (string.IsNullOrEmpty(serverdomain))
            {
                serverdomain = defaultDomain;
            }
            else
            {
                serverdomain = AddInUtility.GetShortDomain(serverdomain);
            }

            string url = "";
            if (this.ResLb == 0 || this.ResLb == 1)
            {

                //基础资源
                url = string.Format("http://{0}/Home/Twk_AddIn_Play/{1}", serverdomain, m_CurrentResource.ResourceId);
            }
            else
            {
                //其它资源
                url = string.Format("http://{0}/Home/Twk_AddIn_ShowOther/{1}", serverdomain, m_CurrentResource.ResourceId);

            }

            //hyperlink
            this.ParentForm.InsertHyperLink(url, m_CurrentResource.HeadTitle);
        }
        #endregion

        private void busyr_Cancel(object sender, EventArgs e)
        {
            // Only hides the indicator; the pending call goes on, and its reply still binds if it
            // belongs to the newest query.
            this.busyr.IsBusy = false;
        }

        private void rdo_Click(object sender, RoutedEventArgs e)
        {
            // e.Source is used so the handler works for each radio button routed to it.
            RadioButton rdo = e.Source as RadioButton;

            if (rdo != null)
            {
                // The chosen button's Tag becomes the appraisal filter; a button without a Tag
                // would throw here, since ToString is called on it.
                this.m_appraisalResult = rdo.Tag.ToString();
            }
            // Runs even when the source was not a radio button, in which case it re-searches page
            // 1 with the filter unchanged.
            GetResources(m_CurrentTocId, txtSearch.Text, m_appraisalResult, 30, 1, 0);
        }
    }
}
