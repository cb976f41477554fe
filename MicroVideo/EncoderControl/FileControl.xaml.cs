/*
 * Code-behind for one file row. It reads its UserFile from DataContext and, once loaded, mirrors
 * the file's State into a visual state and its Percentage into the progress bar. The checkbox sets
 * selection and moves the file between None and Pending, which FileCollection's queue picks up;
 * Cancel, Remove and Play act on the same file. Subscription happens in Loaded, so DataContext
 * must hold a UserFile by then.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.IO;
using System.Xml.XPath;
using MicroVideo;

namespace MicroVideo.EncoderControl
{
    public partial class FileControl : UserControl
    {
        /// <summary>
        /// Cast on each access, so a DataContext that is not a UserFile throws here.
        /// </summary>
        private UserFile UserFile 
        { 
            get 
            { 
                return (UserFile)this.DataContext; 
            } 
        }

        public FileControl()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(FileControl_Loaded);
        }

        void FileControl_Loaded(object sender, RoutedEventArgs e)
        {            
            this.UserFile.PropertyChanged += UserFile_PropertyChanged;            
            // Applies the current state at once, since the file may already be past None when the
            // row appears.
            VisualStateManager.GoToState(this, this.UserFile.State.ToString(), true);
        }

        private void UserFile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "State")
            {
                // When encoding starts, scrolls the nearest ScrollViewer ancestor so that this row
                // is visible.
                if (UserFile.State == Utility.FileStates.Encoding)
                {
                    FrameworkElement parentElement = VisualTreeHelper.GetParent(this) as FrameworkElement;                    
                    // The offset and height are those of the row's container, the element directly
                    // above this control.
                    Vector vect = VisualTreeHelper.GetOffset(parentElement);
                    double offset = parentElement.ActualHeight;

                    ScrollViewer scroll = null;
                    while (parentElement != null)
                    {                        
                        if (VisualTreeHelper.GetParent(parentElement) is ScrollViewer)
                        {
                            scroll = VisualTreeHelper.GetParent(parentElement) as ScrollViewer;
                            break;
                        }
                        parentElement = VisualTreeHelper.GetParent(parentElement) as FrameworkElement;
                    }
                    
                    if (scroll != null)
                    {
                        // ExtentHeight minus ScrollableHeight is the viewport height, so this puts
                        // the container's bottom at the viewport's bottom. Example: Y 500, height
                        // 60 and viewport 300 give offset 260, which shows 260 to 560.
                        scroll.ScrollToVerticalOffset(vect.Y - (scroll.ExtentHeight - scroll.ScrollableHeight) + offset);
                    }
                }

                // Visual state names must match the FileStates names, since the enum text is used
                // directly.
                VisualStateManager.GoToState(this, this.UserFile.State.ToString(), true);
                if (this.UserFile.State == Utility.FileStates.Error)
                {
                    ToolTipService.SetToolTip(txtState, this.UserFile.ErrorMessage);
                }
                else
                {
                    ToolTipService.SetToolTip(txtState, null);
                }
            }
            else if (e.PropertyName == "Percentage")
            {
                // Percentage is set from the encoder job and ffmpeg callbacks, which can run off
                // the UI thread, so the bar is updated through the Dispatcher.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    progressPercent.Value = UserFile.Percentage;
                }));
            }

        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.UserFile.CancelEncoder();
        }

        private void chkSelect_Click(object sender, RoutedEventArgs e)
        {  
            if (chkSelect.IsChecked == true)
            {
                this.UserFile.IsSelect = true;
                // Pending is the state FileCollection.EncoderFiles looks for; unchecking sets None
                // so the file is skipped.
                this.UserFile.State = Utility.FileStates.Pending;
            }
            else
            {
                this.UserFile.IsSelect = false;
                this.UserFile.State = Utility.FileStates.None;
            }
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            
            if (MessageBox.Show(string.Format("删除该文件，其下的所有已经编码的视频文件均将被删除！\n\r\n\r你真的想删除文件“{0}”吗？", this.UserFile.FileName), 
                "请确认", MessageBoxButton.YesNo, MessageBoxImage.Question , MessageBoxResult.No ) == MessageBoxResult.Yes)
            {
                try
                {
                    // The source file is deleted first; if that throws, the outputs are kept and
                    // the file stays listed.
                    File.Delete(this.UserFile.FullFileName);
                    // Deletes the files in the source folder named as FileEncoder names its output:
                    // the source name minus its extension, alone or followed by "_size". Example:
                    // clip.avi gives clip.mp4 and clip_720p.mp4, but not clip2.avi. A name without
                    // a dot throws here, the catch swallows it, and IsDeleted stays unset.
                    string fileName = this.UserFile.FileName.Substring(0, this.UserFile.FileName.LastIndexOf('.'));
                    foreach (string file in FileEncoder.GetOutFiles(this.UserFile.FileDirectory, fileName, "*"))
                    {
                        File.Delete(file);
                    }
                    // Setting IsDeleted makes FileCollection remove this row's file from its list.
                    UserFile.IsDeleted = true;
                }
                catch
                {
                }
            }            
        }

        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            
            VlcPlayView play = new VlcPlayView();
            play.Play(this.UserFile.FullFileName);
            // ShowDialog blocks until the player window closes.
            play.ShowDialog();
        }
    }
}
