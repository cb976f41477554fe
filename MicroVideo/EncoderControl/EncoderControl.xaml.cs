/*
 * Lists recordings for encoding to mp4 and starts the encoding. Every list entry is a UserFile in
 * one FileCollection bound to icFiles, and each entry lists the mp4 files already made from it.
 * Start disables the button, passes the chosen size (null when the size box is off) to the
 * collection and calls EncoderFiles; the collection's AllFilesFinished event turns the button back
 * on, and its ErrorOccurred event shows the message. RefreshFiles rebuilds the list from the
 * output folder, and InsertFile puts one new recording at the top and can start encoding straight
 * away.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ZalneNix;

namespace MicroVideo.EncoderControl
{
    /// <summary>
    /// 编码列表：录制的文件编码为 mp4，每个文件下列出它的 mp4 文件
    /// </summary>
    public partial class EncoderControl : UserControl
    {
        private readonly FileCollection files = new FileCollection();

        public EncoderControl()
        {
            InitializeComponent();
            files.AllFilesFinished += (s, e) => btnStart.IsEnabled = true;
            files.ErrorOccurred += (s, e) => txtError.Text = e.ErrorMessage;
            icFiles.ItemsSource = files;
        }

        public FileCollection Files
        {
            get { return files; }
        }

        /// <summary>
        /// 是否可以选择编码的视频尺寸；不能选择时按录制的尺寸编码
        /// </summary>
        public bool IsEnableMediaSize
        {
            get { return cboMediaSize.IsEnabled; }
            set { cboMediaSize.IsEnabled = value; }
        }

        private string MediaSize
        {
            // Requires the combo box to hold ComboBoxItem entries with one of them selected while
            // it is enabled.
            get { return IsEnableMediaSize ? ((ComboBoxItem)cboMediaSize.SelectedItem).Content.ToString() : null; }
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            txtError.Text = "";
            // The button stays off until the collection raises AllFilesFinished.
            btnStart.IsEnabled = false;
            files.EncoderMediaSize = MediaSize;
            files.EncoderFiles();
        }

        private UserFile NewUserFile(FileInfo fi)
        {
            return new UserFile()
            {
                FileName = fi.Name,
                FileDirectory = fi.DirectoryName,
                FullFileName = fi.FullName,
                FileSize = fi.Exists ? fi.Length : 0,
                IsEncoder = true,
                UIDispatcher = this.Dispatcher
            };
        }

        /// <summary>
        /// 重新读取输出目录中的录制文件（*.xesc）和它们的 mp4 文件。
        /// 已有 mp4 的文件不选中，其它的选中等待编码。
        /// </summary>
        public void RefreshFiles()
        {
            string dir = new AppSettings().OutputPath;
            try
            {
                // This returns before Clear, so an unset or missing output folder leaves the
                // current list unchanged.
                if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir)) return;

                files.Clear();
                foreach (var file in Directory.GetFiles(dir, "*.xesc"))
                {
                    FileInfo fi = new FileInfo(file);
                    UserFile f = NewUserFile(fi);

                    // Only the names FileEncoder gives: "a.mp4" or "a_720p.mp4" for a.xesc, not "a2.mp4".
                    var mfs = FileEncoder.GetOutFiles(dir, fi.Name.Substring(0, fi.Name.LastIndexOf('.')), "mp4");
                    foreach (var mf in mfs)
                    {
                        FileInfo finf = new FileInfo(mf);
                        f.MediaFiles.Add(new MediaFile() { FileName = finf.Name, FullFileName = finf.FullName, FileSize = finf.Length });
                    }

                    // For example, a recording with one mp4 is left unselected in state None,
                    // while one with no mp4 is selected and Pending.
                    f.IsSelect = mfs.Length == 0;
                    f.State = mfs.Length > 0 ? Utility.FileStates.None : Utility.FileStates.Pending;
                    files.Add(f);
                }
            }
            catch (Exception ex)
            {
                // An exception partway through the loop leaves the list holding only the files
                // added before it.
                txtError.Text = ex.Message;
            }
        }

        /// <summary>
        /// 加入一个录制好的文件（等待编码），select 为 true 时选中并开始编码
        /// </summary>
        public void InsertFile(string fileName, bool select)
        {
            UserFile f = NewUserFile(new FileInfo(fileName));
            f.IsSelect = select;
            f.State = Utility.FileStates.Pending;
            // Index 0 puts the newest recording at the top.
            files.Insert(0, f);
            if (select)
            {
                txtError.Text = "";
                // This starts encoding at once with the current size choice, the same steps as the
                // Start button.
                files.EncoderMediaSize = MediaSize;
                files.EncoderFiles();
            }
        }
    }
}
