/*
 * Lists the recorded .xesc files in one folder and runs their encoding. The constructor makes this
 * window its own binding source, creates the single FileCollection, binds it to icFiles and fills
 * it from a starting folder. Choosing a folder or refreshing rebuilds the list through
 * SelectUserFiles, marking files that already have MP4 output as unselected. Start locks the
 * folder and list controls and calls EncoderFiles, and they stay locked until the collection
 * raises AllFilesFinished. Closing the window shows the application's main window again.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;

using MicroVideo;
using MicroVideo.EncoderControl;

using ZalneNix;

using Lanvorio;
using Lanvorio.Controls;
using LanvorioHelperLibrary;

namespace MicroVideo
{
    /// <summary>
    /// EncoderView.xaml 的交互逻辑
    /// </summary>
    public partial class EncoderView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Created once in the constructor and never replaced, so icFiles stays bound to this
        /// instance; SelectUserFiles clears and refills it in place, which is why Files needs no
        /// change notification.
        /// </summary>
        protected EncoderControl.FileCollection _Files;
        public EncoderControl.FileCollection Files 
        { 
            get 
            {
                return _Files;
            } 
        }

        private string _SourcePath;
        /// <summary>
        /// The setter raises PropertyChanged, so any binding to SourcePath through the DataContext
        /// picks up a new folder.
        /// </summary>
        public string SourcePath
        {
            get
            {
                return _SourcePath;
            }
            set
            {
                _SourcePath = value;
                NotifyPropertyChanged("SourcePath");
            }
        }
        public System.Text.Encoder encoder;
        public EncoderView()
        {
            // The DataContext is set before InitializeComponent, so bindings in the markup resolve
            // against this window from the start.
            this.DataContext = this;
            InitializeComponent();
            _Files = new EncoderControl.FileCollection();
            // The handler undoes the locking done in btnStart_Click; it is the only place the four
            // controls are enabled again.
            _Files.AllFilesFinished += new EventHandler(_Files_AllFilesFinished);
            this.icFiles.ItemsSource = _Files;
            SourcePath = @"D:\x\output\ScreenCap";
            // A missing folder leaves the new list empty, because SelectUserFiles returns before
            // adding anything.
            SelectUserFiles(_SourcePath);
        }

        void _Files_AllFilesFinished(object sender, EventArgs e)
        {
            btnSelectDir.IsEnabled = true;
            btnRefresh.IsEnabled = true;
            txtSelectDir.IsEnabled = true;
            btnStart.IsEnabled = true;
        }

        /// <summary>
        /// Walks the ScrollViewer template to the vertical scroll bar's thumb and cancels any drag
        /// in progress. It is called only at the end of SelectUserFiles, so any exception here is
        /// caught there and shown as an error.
        /// </summary>
        private void FixScrollView()
        {
            var hostView = System.Windows.Media.VisualTreeHelper.GetChild(this.svFiles, 0) as FrameworkElement; //并不是ScrollView的Template的直接孩子  
            if (hostView != null)
            {
                var scrollBar = hostView.FindName("VerticalScrollBar") as ScrollBar;
                if (scrollBar != null)
                {
                    var border = (FrameworkElement)System.Windows.Media.VisualTreeHelper.GetChild(scrollBar, 0);
                    var thumb = border.FindName("VerticalThumb") as Thumb;
                    thumb.CancelDrag();
                }
            }
        }

        private void btnSelectDir_Click(object sender, RoutedEventArgs e)
        {
            // The dialog opens at the folder in the text box; Cancel leaves both the folder and
            // the list unchanged.
            System.Windows.Forms.FolderBrowserDialog dir = new System.Windows.Forms.FolderBrowserDialog();
            dir.Description = "请选择所在的文件夹";
            dir.ShowNewFolderButton = true;
            dir.SelectedPath = txtSelectDir.Text;

            if (dir.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                SourcePath = dir.SelectedPath;
                SelectUserFiles(_SourcePath);
            }
        }

        /// <summary>
        /// The folder, refresh and start controls stay disabled until AllFilesFinished, so the list
        /// cannot be rebuilt while it is being encoded.
        /// </summary>
        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            btnSelectDir.IsEnabled = false;
            btnRefresh.IsEnabled = false;
            txtSelectDir.IsEnabled = false;
            btnStart.IsEnabled = false;

            if (_Files != null)
            {
                _Files.EncoderFiles();
            }
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Rereads the current folder, which replaces every entry and resets any selection
            // changes made in the list.
            SelectUserFiles(_SourcePath);
        }

        #region INotifyPropertyChanged 成员

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Rebuilds the list from the *.xesc files in dir. A missing folder returns before Clear,
        /// so the old list stays. An IO error is shown, and the list can be left only partly
        /// filled.
        /// </summary>
        private void SelectUserFiles(string dir)
        {
            try
            {
                if (!Directory.Exists(dir)) return;

                // The old entries, with their selections and states, are dropped before the folder
                // is read again.
                _Files.Clear();
                foreach (var file in Directory.GetFiles(dir, "*.xesc"))
                {
                    UserFile f = new UserFile();
                    FileInfo fi = new FileInfo(file);
                    f.FileName = fi.Name;
                    f.FileDirectory = dir;
                    f.FullFileName = fi.FullName;
                    f.FileSize = fi.Length;
                    f.IsEncoder = true;

                    // Matches the MP4 files FileEncoder makes from the recording: its base name,
                    // alone or followed by "_size". For example, "lesson1.xesc" matches both
                    // "lesson1.mp4" and "lesson1_720p.mp4", but not "lesson10.mp4".
                    var mfs = FileEncoder.GetOutFiles(dir, fi.Name.Substring(0, fi.Name.LastIndexOf('.')), "mp4");
                    // The base name passed above is the file name up to its last dot; for example,
                    // "a.b.xesc" gives "a.b". The *.xesc pattern guarantees that a dot is present.
                    foreach (var mf in mfs)
                    {
                        FileInfo finf = new FileInfo(mf);
                        f.MediaFiles.Add(new MediaFile() { FileName = finf.Name, FullFileName = finf.FullName, FileSize = finf.Length });
                    }

                    // A recording that already has output starts unselected with no state. One
                    // without output starts selected and Pending, so by default only new
                    // recordings are marked.
                    if (mfs.Length > 0)
                    {
                        f.IsSelect = false;
                        f.State = Utility.FileStates.None;
                    }
                    else
                    {
                        f.IsSelect = true;
                        f.State = Utility.FileStates.Pending;
                    }
                    f.UIDispatcher = this.Dispatcher;
                    _Files.Add(f);
                }
                FixScrollView();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Application.Current.MainWindow.Show();
        }

        /// <summary>
        /// Copies the handler to a local first, so an unsubscribe between the null check and the
        /// call cannot cause a null invocation.
        /// </summary>
        private void NotifyPropertyChanged(String prop)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(prop));
        }
    }
}
