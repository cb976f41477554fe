/*
 * Code-behind for a view of one MediaFile taken from its DataContext. Remove asks for
 * confirmation, deletes the file on disk and sets IsDeleted. Play opens a player view on the
 * file's full path.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;

namespace MicroVideo.EncoderControl
{
    /// <summary>
    /// MediaFileControl.xaml 的交互逻辑
    /// </summary>
    public partial class MediaFileControl : UserControl
    {
        private MediaFile mediaFile
        {
            get
            {
                // A DataContext that is not a MediaFile throws InvalidCastException here.
                return (MediaFile)this.DataContext;
            }
        }
        public MediaFileControl()
        {
            InitializeComponent();
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            // The default answer is No, so pressing Enter keeps the file.
            if (MessageBox.Show(String.Format("你真的想删除文件“{0}”吗？", mediaFile.FileName), "请确认", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                try
                {
                    File.Delete(mediaFile.FullFileName);
                    // This is reached only if File.Delete returns without throwing; any error is
                    // swallowed silently and IsDeleted stays false.
                    mediaFile.IsDeleted = true;
                }
                catch
                { 
                    
                }

            }
        }

        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            VlcPlayView vlcPlayView = new VlcPlayView();
            // The path is passed to Play before ShowDialog is called.
            vlcPlayView.Play(mediaFile.FullFileName);
            vlcPlayView.ShowDialog();
        }

    }
}
