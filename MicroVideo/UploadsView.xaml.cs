/*
 * Shows the signed-in user's uploads in three tabs of mainTab: resources at index 0, synchronized
 * learning cases at 1 and other resources at 2. One set of toolbar buttons (add, edit, delete,
 * preview, refresh) acts on whichever tab is selected, and each handler branches on
 * mainTab.SelectedIndex. Data comes from the service client through Begin/End asynchronous calls.
 * LoadResource stores each result in the matching array field and binds it to its list through the
 * Dispatcher, because the callback may run off the UI thread. Every call on the service client
 * here is made inside an OperationContextScope, and AddInUtility.AddMessageHeader runs first so
 * the header goes with that call. The shared _TocView instance is handed to the add and edit
 * dialogs and is replaced whenever the tab changes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using SimpleMvvmToolkit;
using System.ServiceModel;
using LanvorioHelperLibrary;
using System.Data;
using System.Diagnostics;
using ZalneNix.ServiceReferenceMv;

using ZalneNix;

namespace MicroVideo
{
    /// <summary>
    /// UploadsView.xaml 的互动逻辑
    /// </summary>
    public partial class UploadsView : Window
    {
        /// <summary>
        /// Handed to every add and edit dialog through its TocView property. Add and Edit create it
        /// only if it is still null: mode 1 for the learning-case tab and mode 0 for the other two.
        /// mainTab_SelectionChanged replaces it on each tab switch, so a dialog gets the instance
        /// made for the tab that was current.
        /// </summary>
        CourseTocView _TocView;
        /// <summary>
        /// Copied from ThisGlobal.WcfClient in the constructor. Some methods use this field and
        /// others read ThisGlobal.WcfClient directly; both refer to the client ThisGlobal held at
        /// construction.
        /// </summary>
        MyWcfClient myWcfClient ;
        UserProfile myUserProFile ;
   
        /// <summary>
        /// Last array loaded for the resources tab. It stays null until the first load of that tab
        /// completes. btnPlay_Click scans it by ResourceId to find the position of a clicked row.
        /// </summary>
        View_Course_Resource[] dataSource;    
        /// <summary>
        /// Last array loaded for the learning-case tab, scanned by ResLearnId in
        /// btnLearnView_Click. It is null until that tab has loaded once.
        /// </summary>
        View_Course_ResourceLearn[] dataSourceLearn;
        /// <summary>
        /// Last array loaded for the other-resources tab, scanned by ResourceOtherId in
        /// btnResourceOtherView_Click. It is null until that tab has loaded once.
        /// </summary>
        View_Course_ResourceOther[] dataSourceOther;

        public UploadsView()
        {
            InitializeComponent();
     
            // Both globals are read once here. Later handlers use these copies for deletes,
            // playback and the user's id and name.
            myWcfClient = ThisGlobal.WcfClient;
            myUserProFile = ThisGlobal.UserProFile;
          
        }

        /// <summary>
        /// Brings the application's main window back into view once this window has closed.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
             
             Application.Current.MainWindow.Show();
        }



        private void Login_Click(object sender, RoutedEventArgs e)
        {

        }

        //添加
        private void Add_Click(object sender, RoutedEventArgs e)
        {
          
            // The tab index picks the dialog: 0 opens AddResourceView, 1 opens AddLearnCaseView
            // and 2 opens AddResourceOtherView. Any other index matches no case, so nothing
            // happens.
            int mainTabSelectedIndex = mainTab.SelectedIndex;

            try
            {
                switch (mainTabSelectedIndex)
                {
                    case 0:///0为添加资源
                        {


                            // Normally already set by mainTab_SelectionChanged. This creates one
                            // in resource mode (0) only if no tab switch has happened yet.
                            if (_TocView == null)
                            {
                                _TocView = new CourseTocView(0);
                            }

                            var addResourceView = new AddResourceView();
                            addResourceView.TocView = this._TocView;
                            addResourceView.Owner = this;
                            // ShowDialog returns a nullable bool. Only true leads to a reload;
                            // false or null (the dialog was closed without success) leaves the
                            // list as it is.
                            var isShowDialog = addResourceView.ShowDialog();
                            if (isShowDialog == true)
                            {
                                // The list is emptied first, so until the asynchronous reload
                                // binds the new array it shows nothing rather than stale rows.
                                MyListView.ItemsSource = null;
                                // LoadResource reads mainTab.SelectedIndex again, which is still
                                // this tab, so only this list is fetched.
                                LoadResource();
                            }
                        }
                        break;
                    case 1: //1为添加同步学案
                        {
                            if (_TocView == null)
                            {
                                // Learning cases use mode 1, matching what
                                // mainTab_SelectionChanged creates for tab 1.
                                _TocView = new CourseTocView(1);
                            }


                            var addLearnCaseView = new AddLearnCaseView();
                            addLearnCaseView.TocView = this._TocView;
                            addLearnCaseView.Owner = this;
                            addLearnCaseView.Title = "添加资源 - [同步学案]";
                            // The title is set before ShowDialog so the dialog opens already
                            // labelled for learning cases.
                            var isShowDialog = addLearnCaseView.ShowDialog();
                            if (isShowDialog == true)
                            {
                                MyListLearnView.ItemsSource = null;
                                LoadResource();
                            }
                        }
                        break;
                    case 2: //为其他资源
                        {
                            if (_TocView == null)
                            {
                                _TocView = new CourseTocView(0);
                            }


                            // Other resources reuse mode 0, the same mode as tab 0.
                            var addResourceOtherView = new AddResourceOtherView();
                            addResourceOtherView.TocView = this._TocView;
                            addResourceOtherView.Owner = this;
                            addResourceOtherView.Title = "添加资源 - [其它资源]";
                            var isShowDialog = addResourceOtherView.ShowDialog();
                            if (isShowDialog == true)
                            {
                                MyListResourceOtherView.ItemsSource = null;
                                LoadResource();
                            }
                        }
                        break;
                }
            }
            catch
            {
            }
        }



        //修改
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
           


            // Same dispatch as Add_Click, except each branch needs a selected row of that tab's
            // item type. If nothing is selected, or the selection is not that type, the handler
            // returns without opening a dialog.
            int mainTabSelectedIndex = mainTab.SelectedIndex;
            try
            {
                switch (mainTabSelectedIndex)
                {
                    case 0://修改资源
                        {
                            if (_TocView == null)
                            {
                                _TocView = new CourseTocView(0);
                            }

                           
                            // The "as" cast yields null both when there is no selection and when
                            // the item is of another type; the check below covers both cases.
                            View_Course_Resource currentItem = MyListView.SelectedItem as View_Course_Resource;
                            if (currentItem == null)
                            {
                                return;
                            }

                            // The selected item goes into View_Course_Resource_Current before the
                            // dialog is shown, so the dialog opens with that record to edit.
                            var addResourceView = new AddResourceView()
                            {
                                TocView = this._TocView,
                                View_Course_Resource_Current = currentItem,
                                Owner = this,
                                Title = "修改资源"
                            };

                            // As in Add_Click, only a true result reloads the list.
                            var isShowDialog = addResourceView.ShowDialog();
                            if (isShowDialog == true)
                            {
                                MyListView.ItemsSource = null;
                                LoadResource();
                            }
                        }
                        break;
                    case 1://修改同步学案
                        {
                            if (_TocView == null)
                            {
                                _TocView = new CourseTocView(1);
                            }

                            // For learning cases the selection comes from MyListLearnView and is
                            // passed as View_Course_ResourceLearn_Current.
                            View_Course_ResourceLearn currentItem = MyListLearnView.SelectedItem as View_Course_ResourceLearn;
                            if (currentItem == null)
                            {
                                return;
                            }

                            var addResourceView = new AddLearnCaseView()
                            {
                                TocView = this._TocView,
                                View_Course_ResourceLearn_Current = currentItem,
                                Owner = this,
                                Title = "修改资源 - [同步学案]"
                            };

                            var isShowDialog = addResourceView.ShowDialog();
                            if (isShowDialog == true)
                            {
                                MyListLearnView.ItemsSource = null;
                                LoadResource();
                            }
                        }
                        break;
                    case 2://修改其它资源
                        {
                            if (_TocView == null)
                            {
                                _TocView = new CourseTocView(0);
                            }

                            // For other resources the selection comes from MyListResourceOtherView
                            // and is passed as View_Course_ResourceOther_Current.
                            View_Course_ResourceOther currentItem = MyListResourceOtherView.SelectedItem as View_Course_ResourceOther;
                            if (currentItem == null)
                            {
                                return;
                            }

                            var addResourceOtherView = new AddResourceOtherView()
                            {
                                TocView = this._TocView,
                                View_Course_ResourceOther_Current = currentItem,
                                Owner = this,
                                Title = "修改资源 - [其它资源]"
                            };

                            var isShowDialog = addResourceOtherView.ShowDialog();
                            if (isShowDialog == true)
                            {
                                MyListResourceOtherView.ItemsSource = null;
                                LoadResource();
                            }
                        }
                        break;
                }
            }
            catch
            {
            }
        }

        //删除
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // Resources and other resources are checked against their learning-case link table
            // before the user is asked to confirm. Learning cases go straight to the confirmation
            // prompt.
            int mainTabSelectedIndex = mainTab.SelectedIndex;

            try
            {
                switch (mainTabSelectedIndex)
                {
                    case 0://删除资源
                        {
                           
                            // With no selected resource, the handler returns before any query or
                            // prompt.
                            View_Course_Resource currentItem = MyListView.SelectedItem as View_Course_Resource;
                            if (currentItem == null)
                            {
                                return;
                            }


                            ///检查资源是否被同步学案所引用

                            
                            try ///判断是否使用
                            {
                                // The query below looks in Course_ResourceLearn_Res for links to
                                // this resource. Its text is passed through des.EncryptString and
                                // sent to GetDataSet; the id is written straight into the text, so
                                // ResourceId 42 gives "WHERE (ResourceId = 42)".
                                LanvorioHelperLibrary.DESEncrypt des = new LanvorioHelperLibrary.DESEncrypt();
                                string errorString;
                                string selectString = string.Format(@"
SELECT      ResLearnId, ResourceId
FROM         Course_ResourceLearn_Res
WHERE      (ResourceId = {0})", currentItem.ResourceId);
                                // Inside this scope, the header added by AddMessageHeader goes
                                // with the GetDataSet call that follows.
                                using (new OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                                {
                                    ZalneNix.AddInUtility.AddMessageHeader();

                                    DataSet dataSet = ThisGlobal.WcfClient.GetDataSet(out errorString, des.EncryptString(selectString));
                                    // Without an answer to the check, nothing is deleted.
                                    if (!string.IsNullOrEmpty(errorString))
                                    {
                                        MessageBox.Show(errorString, "错误", MessageBoxButton.OK, MessageBoxImage.Warning);
                                        return;
                                    }
                                    // Only the first table is looked at. A null DataSet, or one
                                    // with no tables, counts as "not referenced", and deletion
                                    // moves on to the prompt.
                                    if (dataSet != null && dataSet.Tables.Count > 0)
                                    {
                                        // Any row at all means a learning case uses this resource,
                                        // so deletion stops with an information message.
                                        if (dataSet.Tables[0].Rows.Count > 0)
                                        {
                                            MessageBox.Show("该资源已经被同步学案引用，不允许删除！", "错误", MessageBoxButton.OK, MessageBoxImage.Information);
                                            return;
                                        }
                                        
                                    }
                                }
                                



                            }
                            catch (Exception ex)
                            {
                                // Any exception during the check also cancels the delete after its
                                // message is shown, so a failed check never reaches the prompt.
                                MessageBox.Show(ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Warning);
                                return;
                            }



                            // Deletion happens only when the user answers Yes; No just closes the
                            // prompt.
                            if (MessageBox.Show("删除后将不可恢复，你真的想删除当前记录吗？", "问题", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            {
                                try
                                {
                                    using (new OperationContextScope(myWcfClient.InnerChannel))
                                    {
                                        AddInUtility.AddMessageHeader();
                                        string errorString;
                                        // DeleteResource returns true on success and then the list
                                        // reloads. On false its errorString is shown and the list
                                        // stays as it was.
                                        if (myWcfClient.DeleteResource(out errorString, currentItem.ResourceId)) 
                                        {
                                            MyListView.ItemsSource = null;
                                            LoadResource();
                                        }
                                        else
                                        {
                                            MessageBox.Show(errorString, "错误", MessageBoxButton.OK, MessageBoxImage.Warning);
                                        }
                                    }
                                    
                                }
                                catch
                                {
                                }
                            }
                        }
                        break;
                    case 1://删除同步学案
                        {
                            // Learning cases get no reference check; a selected row goes directly
                            // to the confirmation prompt.
                            View_Course_ResourceLearn currentItem = MyListLearnView.SelectedItem as View_Course_ResourceLearn;
                            if (currentItem == null)
                            {
                                return;
                            }
                            if (MessageBox.Show("删除后将不可恢复，你真的想删除当前记录吗？", "问题", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            {
                                try
                                {
                                    using (new OperationContextScope(myWcfClient.InnerChannel))
                                    {
                                        AddInUtility.AddMessageHeader();
                                        string errorString;
                                        // Deletion goes by ResLearnId. Success reloads the
                                        // learning-case list; failure shows the service's error
                                        // text.
                                        if (myWcfClient.DeleteResourceLearn(out errorString, currentItem.ResLearnId) == true)
                                        {
                                            MyListLearnView.ItemsSource = null;
                                            LoadResource();
                                        }
                                        else
                                        {
                                            MessageBox.Show(errorString, "错误", MessageBoxButton.OK, MessageBoxImage.Warning);
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                        break;
                    case 2://删除其他资源
                        {
                            // Other resources follow the same check-then-confirm sequence as tab
                            // 0, but use their own id and link table.
                            View_Course_ResourceOther currentItem = MyListResourceOtherView.SelectedItem as View_Course_ResourceOther;
                            if (currentItem == null)
                            {
                                return;
                            }

                            ///检查其他资源是否被同步学案所引用

                            try ///判断是否使用
                            {
                                // Course_ResourceLearn_OtherRes is searched by ResourceOtherId.
                                // Any row found blocks the delete, just as for tab 0.
                                LanvorioHelperLibrary.DESEncrypt des = new LanvorioHelperLibrary.DESEncrypt();
                                string errorString;
                                string selectString = string.Format(@"
SELECT      ResLearnId, ResourceOtherId
FROM         Course_ResourceLearn_OtherRes
WHERE      (ResourceOtherId = {0})", currentItem.ResourceOtherId);
                                using (new OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                                {
                                    ZalneNix.AddInUtility.AddMessageHeader();

                                    DataSet dataSet = ThisGlobal.WcfClient.GetDataSet(out errorString, des.EncryptString(selectString));
                                    // Without an answer to the check, nothing is deleted.
                                    if (!string.IsNullOrEmpty(errorString))
                                    {
                                        MessageBox.Show(errorString, "错误", MessageBoxButton.OK, MessageBoxImage.Warning);
                                        return;
                                    }
                                    // As in tab 0, a null result or a result with no tables lets
                                    // the delete move on to the prompt.
                                    if (dataSet != null && dataSet.Tables.Count > 0)
                                    {
                                        if (dataSet.Tables[0].Rows.Count > 0)
                                        {
                                            MessageBox.Show("该资源已经被同步学案引用，不允许删除！", "错误", MessageBoxButton.OK, MessageBoxImage.Information);
                                            return;
                                        }

                                    }
                                }




                            }
                            catch (Exception ex)
                            {
                                // A failure while checking cancels the delete after its message is
                                // shown.
                                MessageBox.Show(ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Warning);
                                return;
                            }

                            if (MessageBox.Show("删除后将不可恢复，你真的想删除当前记录吗？", "问题", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            {
                                try
                                {
                                    using (new OperationContextScope(myWcfClient.InnerChannel))
                                    {
                                        AddInUtility.AddMessageHeader();
                                        string errorString;
                                        // DeleteResourceOther removes the item by ResourceOtherId.
                                        // The list reloads only when it returns true.
                                        if (myWcfClient.DeleteResourceOther(out errorString, currentItem.ResourceOtherId) == true)
                                        {
                                            MyListResourceOtherView.ItemsSource = null;
                                            LoadResource();
                                        }
                                        else
                                        {
                                            MessageBox.Show(errorString, "错误", MessageBoxButton.OK, MessageBoxImage.Warning);
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                        break;
                }
            }
            catch
            {
            }
 
        }

        //预览
        private void ToolPlay_Click(object sender, RoutedEventArgs e)
        {
            // Preview depends on the tab: resources are played as media by id, learning cases open
            // LearnShowView and other resources open OtherShowView. All need a selected row of the
            // right type.
            int mainTabSelectedIndex = mainTab.SelectedIndex;

            switch (mainTabSelectedIndex)
            {
                case 0://资源
                    {
                        View_Course_Resource currentItem = MyListView.SelectedItem as View_Course_Resource;
                        if (currentItem == null)
                        {
                            return;
                        }

                        // Only the id is passed on; PlayMedia asks the service for the file path
                        // itself.
                        long resourceId = currentItem.ResourceId;
                        PlayMedia(resourceId);
                    }
                    break;
                case 1://同步学案
                    {
                        View_Course_ResourceLearn currentItem = MyListLearnView.SelectedItem as View_Course_ResourceLearn;
                        if (currentItem == null)
                        {
                            return;
                        }

                        LearnShow(currentItem);

                    }
                    break;
                case 2://其他资源
                    {
                        View_Course_ResourceOther currentItem = MyListResourceOtherView.SelectedItem as View_Course_ResourceOther;
                        if (currentItem == null)
                        {
                            return;
                        }

                        ResourceOtherShow(currentItem);

                    }
                    break;
            }
        }

        //刷新
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {

            // Each branch empties the current tab's list and then reloads it; the other tabs'
            // lists are left as they are.
            int mainTabSelectedIndex = mainTab.SelectedIndex;

            switch (mainTabSelectedIndex)
            {
                case 0://资源
                    {
                        MyListView.ItemsSource = null;
                        LoadResource();
                    }
                    break;
                case 1://同步学案
                    {
                        MyListLearnView.ItemsSource = null;
                        LoadResource();
                    }
                    break;
                case 2://其他资源
                    {
                        MyListResourceOtherView.ItemsSource = null;
                        LoadResource();
                    }
                    break;
            }

            

        }

        /// <summary>
        /// Handles a play button inside a resource row. It walks up the visual tree from the
        /// clicked element to the enclosing ListViewItem and selects that row, so the selection
        /// matches the row that was clicked. The media id itself comes from the button's Tag.
        /// </summary>
        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int seriesIndex = -1;
                DependencyObject parObj = e.OriginalSource as DependencyObject;
                if (parObj == null)
                {
                    return;
                }
                // Each pass moves one parent up. The loop ends at the first ListViewItem or when
                // GetParent returns null at the root.
                while (true)
                {
                    parObj = VisualTreeHelper.GetParent(parObj);
                    if (parObj == null)
                    {
                        break;
                    }
                    // GetType() must equal ListViewItem exactly, so a subclass of ListViewItem
                    // would not stop the walk.
                    if (parObj.GetType() == typeof(ListViewItem))
                    {
                        View_Course_Resource data = (parObj as ListViewItem).DataContext as View_Course_Resource;
                        // The row's item is found by ResourceId in dataSource. For example, if the
                        // clicked item's ResourceId matches dataSource[3], then seriesIndex
                        // becomes 3.
                        for (int i = 0; i < this.dataSource.Length; i++)
                        {
                            if (data.ResourceId == this.dataSource[i].ResourceId)
                            {
                                seriesIndex = i;
                                break;
                            }
                        }
                        break;
                    }
                }
                // If no matching row was found, seriesIndex stays -1 and the selection is left
                // alone, but playback still goes ahead.
                if (seriesIndex > -1)
                {
                    MyListView.SelectedIndex = seriesIndex;
                }
                long _resourceId = 0;
                // If the Tag does not parse as a long, TryParse leaves _resourceId at 0 and that
                // value is passed to PlayMedia.
                long.TryParse((sender as Button).Tag.ToString(), out _resourceId);

                PlayMedia(_resourceId);
            }
            catch (Exception ex)
            {
                // Any exception from the walk, the lookup or the Tag read is shown in a message
                // box, and nothing is played.
                MessageBox.Show(ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

        }

        /// <summary>
        /// Opens the learning-case viewer modally for the given item. Control returns here only
        /// after the viewer closes.
        /// </summary>
        private void LearnShow(View_Course_ResourceLearn item)
        {
            LearnShowView learnShowView = new LearnShowView();
            learnShowView.CurrentItem = item;
            learnShowView.ShowDialog();
        }

        /// <summary>
        /// Opens the other-resource viewer modally for the given item, in the same way as
        /// LearnShow.
        /// </summary>
        private void ResourceOtherShow(View_Course_ResourceOther item)
        {
            OtherShowView otherShowView = new OtherShowView();
            otherShowView.CurrentItem = item;
            otherShowView.ShowDialog();
        }
 

        //播放媒体 ;

        private void PlayMedia(long resourceId)
        {
            // The host defaults to the application settings' Domain. A non-empty Domain saved in
            // the login settings replaces it.
            var settings = new AppSettings();
            string _domain = settings.Domain;

            ZalneNix.LoginInfoSettings loginSettings = new ZalneNix.LoginInfoSettings();
            loginSettings.Read();
            if (!string.IsNullOrEmpty(loginSettings.Domain))
            {
                _domain = loginSettings.Domain;
            }

            // The scope is left as soon as BeginGetResourceMediaFile returns. The header only has
            // to be in place when the request is started, not when the callback runs.
            using (new OperationContextScope(myWcfClient.InnerChannel))
            {
                AddInUtility.AddMessageHeader();
                // The result arrives in this callback, which may run off the UI thread. That is
                // why the player window is created through the Dispatcher below.
                myWcfClient.BeginGetResourceMediaFile(resourceId, (asyncResult) =>
                {
                    try
                    {
                        string _mediaFile = myWcfClient.EndGetResourceMediaFile(asyncResult);

                        // Checked before the domain is put in front, or it is never empty.
                        if (!string.IsNullOrEmpty(_mediaFile))
                        {
                            _mediaFile = string.Format("http://{0}{1}", _domain, _mediaFile);
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                // The player is given the full URL first and is then shown modally
                                // on the UI thread.
                                VlcPlayView playerView = new VlcPlayView();
                                playerView.Play(_mediaFile);
                                playerView.ShowDialog();
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors from EndGetResourceMediaFile or from building the URL are
                        // reported here; no player opens.
                        MessageBox.Show(ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }, null);
            }
        }

        /// <summary>
        /// Opens the user's web account in the default browser. The URL carries a login token from
        /// UpdaterUtility.GetLoginToken to the LoginForToken address on the chosen host.
        /// </summary>
        private void MyResource_Click(object sender, RoutedEventArgs e)
        {
            
            var settings = new AppSettings();
            string _domain = settings.Domain;

            ZalneNix.LoginInfoSettings loginSettings = new ZalneNix.LoginInfoSettings();
            loginSettings.Read();
            // The domain is chosen the same way as in PlayMedia: a saved login domain overrides
            // the application setting.
            if (!string.IsNullOrEmpty(loginSettings.Domain))
            {
                _domain = loginSettings.Domain;
            }
            string _token = UpdaterUtility.GetLoginToken();
            string url = string.Format("http://{0}/account/LoginForToken?token={1}", _domain, _token);
            // Process.Start is given a URL, so the system's default handler for that address opens
            // it.
            Process.Start(url);

        }

        /// <summary>
        /// The edit, delete and preview buttons are shared by all three tabs, and each list's
        /// SelectionChanged handler sets them. They are enabled only while this list has a selected
        /// item.
        /// </summary>
        private void MyListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (MyListView.SelectedItem != null)
            {
                btnEdit.IsEnabled = true;
                btnDelete.IsEnabled = true;
                btnToolPlay.IsEnabled = true;
            }
            else
            {
                btnEdit.IsEnabled = false;
                btnDelete.IsEnabled = false;
                btnToolPlay.IsEnabled = false;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            // Shows the current user's name. LoadResource replaces this text with a loading
            // message and puts the name back after a successful load.
            this.StatusBarItem1.Content = string.Format("当前用户: {0}", myUserProFile.Name);

            try
            {
                using (new OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                {
                    ZalneNix.AddInUtility.AddMessageHeader();
                    // Asks the service for the user's learning-case courses. If there are none,
                    // the learning-case and other-resource tabs are removed; otherwise they are
                    // enabled.
                    ThisGlobal.WcfClient.BeginGetMyLearnCaseCourses(myUserProFile.UserId, (asyncResult) =>
                    {
                        try
                        {
                            // EndGetMyLearnCaseCourses runs on the callback thread, but the tab
                            // changes are sent to the UI thread.
                            View_Course[] _coures = ThisGlobal.WcfClient.EndGetMyLearnCaseCourses(asyncResult);

                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                if (_coures.Length == 0)
                                {
                                    // The loop runs backwards from the last tab down to index 1,
                                    // so removing a tab never shifts a tab not yet visited, and
                                    // tab 0 is never touched. With three tabs, i=2 and then i=1
                                    // are removed, leaving only the resources tab.
                                    for (int i = mainTab.Items.Count - 1; i > 0; i--)
                                    {
                                        TabItem item = mainTab.Items[i] as TabItem;
                                        if (item != null)
                                        {
                                            mainTab.Items.Remove(item);
                                        }
                                    }
                                }
                                else
                                {
                                    // With at least one course, the same backward walk enables
                                    // every tab after the first instead of removing it.
                                    for (int i = mainTab.Items.Count - 1; i > 0; i--)
                                    {
                                        TabItem item = mainTab.Items[i] as TabItem;
                                        if (item != null)
                                        {
                                            item.IsEnabled = true;
                                        }
                                    }
                                }

                            }));
                        }
                        catch
                        {

                        }
                    }, null);
                }
            }
            catch
            {
            }

            // The list loads right away, without waiting for the course check above. It uses the
            // tab selected at this moment.
            LoadResource();
        }

        private void LoadResource()
        {
            // The tab index is read here, on the calling thread, before any asynchronous work.
            // Only that tab's list is fetched, and only its array field is replaced.
            int mainTabSelectedIndex = mainTab.SelectedIndex;
  
            // The loading text is queued to the UI thread rather than set directly, so this method
            // can be called from any thread.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.StatusBarItem1.Content = string.Format("正在加载数据...");
            }));

            try
            {
                using (new OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                {
                    ZalneNix.AddInUtility.AddMessageHeader();

                    switch (mainTabSelectedIndex)
                    {
                        case 0://资源
                            {
                                // Fetches the resources for the user's id. The array is stored in
                                // dataSource in the callback, and then bound and reported on the
                                // UI thread.
                                ThisGlobal.WcfClient.BeginGetResourceForUser(myUserProFile.UserId, (asyncResult) =>
                                {
                                    try
                                    {
                                        dataSource = ThisGlobal.WcfClient.EndGetResourceForUser(asyncResult);
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            // Binding the new array resets the selection, so the
                                            // shared buttons are turned off below to match.
                                            MyListView.ItemsSource = dataSource;
                                            this.StatusBarItem1.Content = string.Format("当前用户: {0}", myUserProFile.Name);
                                            btnEdit.IsEnabled = false;
                                            btnDelete.IsEnabled = false;
                                            btnToolPlay.IsEnabled = false;
                                        }));
                                    }
                                    catch
                                    {
                                        // If EndGetResourceForUser throws, the status bar shows a
                                        // failure message. The list stays as it was, which is
                                        // empty if it had just been cleared.
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            this.StatusBarItem1.Content = string.Format("加载数据失败！");
                                        }));
                                    }
                                }, null);
                            }
                            break;
                        case 1://同步学案
                            {

                                // Same sequence for learning cases: the result goes into
                                // dataSourceLearn and is bound to MyListLearnView.
                                ThisGlobal.WcfClient.BeginGetResourceLearnForUser(myUserProFile.UserId, (asyncResult) =>
                                {
                                    try
                                    {
                                        dataSourceLearn = ThisGlobal.WcfClient.EndGetResourceLearnForUser(asyncResult);
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            MyListLearnView.ItemsSource = dataSourceLearn;
                                            this.StatusBarItem1.Content = string.Format("当前用户: {0}", myUserProFile.Name);
                                            btnEdit.IsEnabled = false;
                                            btnDelete.IsEnabled = false;
                                            btnToolPlay.IsEnabled = false;
                                        }));
                                    }
                                    catch
                                    {
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            this.StatusBarItem1.Content = string.Format("加载数据失败！");
                                        }));
                                    }
                                }, null);

                            }
                            break;
                        case 2://其他资源
                            {

                                // Same sequence for other resources: the result goes into
                                // dataSourceOther and is bound to MyListResourceOtherView.
                                ThisGlobal.WcfClient.BeginGetResourceOtherForUser(myUserProFile.UserId, (asyncResult) =>
                                {
                                    try
                                    {
                                        dataSourceOther = ThisGlobal.WcfClient.EndGetResourceOtherForUser(asyncResult);
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            MyListResourceOtherView.ItemsSource = dataSourceOther;
                                            this.StatusBarItem1.Content = string.Format("当前用户: {0}", myUserProFile.Name);
                                            btnEdit.IsEnabled = false;
                                            btnDelete.IsEnabled = false;
                                            btnToolPlay.IsEnabled = false;
                                        }));
                                    }
                                    catch
                                    {
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            this.StatusBarItem1.Content = string.Format("加载数据失败！");
                                        }));
                                    }
                                }, null);

                            }
                            break;

                    }
                }
               
            }
            catch 
            {

                // Exceptions thrown while starting a call, rather than in its callback, also end
                // up as the failure message in the status bar.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.StatusBarItem1.Content = string.Format("加载数据失败！");
                }));

            }

         


        }
   

        /// <summary>
        /// Opens the report window modally, owned by this window.
        /// </summary>
        private void Report_Click(object sender, RoutedEventArgs e)
        {
            var reportView = new ReportView();
            
            reportView.Owner = this;
            reportView.ShowDialog();
        }


        /// <summary>
        /// SelectionChanged is a bubbling routed event, so selection changes from nested selectors
        /// such as lists would also arrive here. The Source test keeps only those raised by a
        /// TabControl.
        /// </summary>
        private void mainTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.Source is TabControl)
            {
                // Only the learning cases (tab 1) choose their chapter in learning-case mode.
                if (mainTab.SelectedIndex != 1)
                {
                    // A new instance is made on every tab switch, replacing the one the dialogs
                    // used before.
                    _TocView = new CourseTocView(0);
                }
                else
                {
                    _TocView = new CourseTocView(1);
                }
                // SelectedIndex already holds the new tab when this event fires, so LoadResource
                // fetches that tab's list.
                LoadResource();
            }
        }



        /// <summary>
        /// Sets the same shared buttons as MyListView_SelectionChanged, driven by the learning-case
        /// list's selection.
        /// </summary>
        private void MyListLearnView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (MyListLearnView.SelectedItem != null)
            {
                btnEdit.IsEnabled = true;
                btnDelete.IsEnabled = true;
                btnToolPlay.IsEnabled = true;
            }
            else
            {
                btnEdit.IsEnabled = false;
                btnDelete.IsEnabled = false;
                btnToolPlay.IsEnabled = false;
            }
        }



        /// <summary>
        /// Handles a view button inside a learning-case row. It finds the enclosing ListViewItem in
        /// the visual tree, selects that row by matching ResLearnId in dataSourceLearn and then
        /// opens the viewer for the current selection.
        /// </summary>
        private void btnLearnView_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int seriesIndex = -1;
                DependencyObject parObj = e.OriginalSource as DependencyObject;
                if (parObj == null)
                {
                    return;
                }
                while (true)
                {
                    parObj = VisualTreeHelper.GetParent(parObj);
                    if (parObj == null)
                    {
                        break;
                    }
                    if (parObj.GetType() == typeof(ListViewItem))
                    {
                        View_Course_ResourceLearn data = (parObj as ListViewItem).DataContext as View_Course_ResourceLearn;
                        // The match is by ResLearnId. For example, if the clicked item's
                        // ResLearnId equals dataSourceLearn[1].ResLearnId, then row 1 is selected.
                        for (int i = 0; i < this.dataSourceLearn.Length; i++)
                        {
                            if (data.ResLearnId == this.dataSourceLearn[i].ResLearnId)
                            {
                                seriesIndex = i;
                                break;
                            }
                        }
                        break;
                    }
                }
                if (seriesIndex > -1)
                {
                    MyListLearnView.SelectedIndex = seriesIndex;
                }

                // The viewer gets whatever is selected after the step above. If no row was matched
                // and nothing was selected, null is passed to LearnShow.
                View_Course_ResourceLearn currentItem = MyListLearnView.SelectedItem as View_Course_ResourceLearn;
                LearnShow(currentItem);
     
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

        }


        /// <summary>
        /// Sets the shared buttons from the other-resources list's selection, in the same way as
        /// the other two list handlers.
        /// </summary>
        private void MyListResourceOtherView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (MyListResourceOtherView.SelectedItem != null)
            {
                btnEdit.IsEnabled = true;
                btnDelete.IsEnabled = true;
                btnToolPlay.IsEnabled = true;
            }
            else
            {
                btnEdit.IsEnabled = false;
                btnDelete.IsEnabled = false;
                btnToolPlay.IsEnabled = false;
            }
        }



        /// <summary>
        /// Handles a view button inside an other-resource row. It works the same way as
        /// btnLearnView_Click, but matches ResourceOtherId in dataSourceOther and opens
        /// OtherShowView.
        /// </summary>
        private void btnResourceOtherView_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int seriesIndex = -1;
                DependencyObject parObj = e.OriginalSource as DependencyObject;
                if (parObj == null)
                {
                    return;
                }
                while (true)
                {
                    parObj = VisualTreeHelper.GetParent(parObj);
                    if (parObj == null)
                    {
                        break;
                    }
                    if (parObj.GetType() == typeof(ListViewItem))
                    {
                        View_Course_ResourceOther data = (parObj as ListViewItem).DataContext as View_Course_ResourceOther;
                        for (int i = 0; i < this.dataSourceOther.Length; i++)
                        {
                            if (data.ResourceOtherId == this.dataSourceOther[i].ResourceOtherId)
                            {
                                seriesIndex = i;
                                break;
                            }
                        }
                        break;
                    }
                }
                if (seriesIndex > -1)
                {
                    MyListResourceOtherView.SelectedIndex = seriesIndex;
                }

                // Shows the selection made above, or the earlier one if no row was matched.
                View_Course_ResourceOther currentItem = MyListResourceOtherView.SelectedItem as View_Course_ResourceOther;
                ResourceOtherShow(currentItem);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// The hyperlink's Tag holds a learning-case id. The browser is sent through token login
        /// with a returnUrl that points at that case's preview page.
        /// </summary>
        private void LearnRes_Click(object sender, RoutedEventArgs e)
        {
            long resLearnId = 0;
            // If the Tag does not parse, resLearnId stays 0 and the preview path is built for id
            // 0.
            long.TryParse((sender as Hyperlink).Tag.ToString(), out resLearnId);

            var settings = new AppSettings();
            string _domain = settings.Domain;
            ZalneNix.LoginInfoSettings loginSettings = new ZalneNix.LoginInfoSettings();
            loginSettings.Read();
            if (!string.IsNullOrEmpty(loginSettings.Domain))
            {
                _domain = loginSettings.Domain;
            }
            string _token = UpdaterUtility.GetLoginToken();

            // For id 15 this gives "/learn/preview/15". It goes into the query string exactly as
            // built here.
            string returnUrl = string.Format("/learn/preview/{0}", resLearnId);
            string url = string.Format("http://{0}/account/LoginForToken?token={1}&returnUrl={2}", _domain, _token,returnUrl);
            Process.Start(url);
        }

        /// <summary>
        /// Opens an other-resource page in the default browser. Unlike LearnRes_Click, it goes
        /// straight to the page with no login token.
        /// </summary>
        private void OtherRes_Click(object sender, RoutedEventArgs e)
        {
            long resourceOtherId = 0;
            long.TryParse((sender as Hyperlink).Tag.ToString(), out resourceOtherId);

            var settings = new AppSettings();
            string _domain = settings.Domain;

            ZalneNix.LoginInfoSettings loginSettings = new ZalneNix.LoginInfoSettings();
            loginSettings.Read();
            if (!string.IsNullOrEmpty(loginSettings.Domain))
            {
                _domain = loginSettings.Domain;
            }

            // The id from the hyperlink's Tag is added at the end of the ResourceOtherView path on
            // the chosen host; an unparsable Tag leaves it at 0.
            string url = string.Format("http://{0}/learn/ResourceOtherView/{1}", _domain, resourceOtherId);
            Process.Start(url);
        }
        

    }
}
