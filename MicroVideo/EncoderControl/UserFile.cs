/*
 * Tracks one source file through an encoding run and reports its progress to WPF bindings through
 * PropertyChanged. Encoder sets the Encoding state, then builds or reuses a FileEncoder that is
 * given this object. It subscribes to that encoder's four events and starts it. Each event handler
 * posts its work to UIDispatcher, drops the encoder reference and moves State to Processing,
 * Finished, Canceled or Error; on Finished it also adds the output file to MediaFiles.
 * Cancellation goes the other way, through the flag in the shared SyncState object, and setting
 * State also recomputes StateString.
 */
#region Using
using System;
using System.Text;
using System.ComponentModel;
using Aspose.Words;
using System.IO;
using System.Windows;
using System.Windows.Threading;
#endregion

namespace MicroVideo.EncoderControl
{
    public class UserFile : INotifyPropertyChanged
    {
        #region Field
        /// <summary>
        /// Written only through the State setter, which also keeps _stateString in step with it.
        /// </summary>
        private Utility.FileStates _state;
        private string _fileName;
        private string _fullFileName;
        private string _fileDirectory;
        private long _fileSize;
        private int _percentage;
        private bool _isDeleted;
        private string _stateString;
        /// <summary>
        /// Set by Encoder and set back to null by the finish, cancel and error handlers;
        /// CancelEncoder ignores requests while it is null.
        /// </summary>
        private FileEncoder _FileEncoder;
        private MediaFileCollection _mediaFiles;
        private bool _isSelect;
        string encoderMediaSize;


        public bool IsSelect
        {
            get { return _isSelect; }
            set
            {
                _isSelect = value;
                NotifyPropertyChanged("IsSelect");
            }
        }

        /// <summary>
        /// Holds the cancel flag. CancelEncoder sets the flag under a lock on this same object, so
        /// other code that locks it sees the change as a whole.
        /// </summary>
        public UserFileSyncState SyncState = new UserFileSyncState();
        #endregion

        /// <summary>
        /// A new item starts in Processing, not None, with an empty collection of output files.
        /// </summary>
        public UserFile()
        {
            State = Utility.FileStates.Processing;
            _mediaFiles = new MediaFileCollection();
        }


        public void Encoder()
        {
            // Only the Encoding state blocks a new start; any other state, including Finished or
            // Error, begins another run.
            if (State == Utility.FileStates.Encoding)
            {
                return;
            }
            State = Utility.FileStates.Encoding;
            // A new FileEncoder is built when IsEncoder is true or none is held (a finished run
            // clears it); otherwise the one already held in _FileEncoder is started.
            if (this.IsEncoder || _FileEncoder == null)
            {
                _FileEncoder = new FileEncoder(this);
            }

            // The handlers are attached before Start so that events raised as the run begins reach
            // them; each one posts its work to UIDispatcher.
            _FileEncoder.EncoderCanceled += new System.EventHandler(_FileEncoder_EncoderCanceled);
            _FileEncoder.EncoderFinished += new System.EventHandler(_FileEncoder_EncoderFinished);
            _FileEncoder.EncoderProcessingStarted += new System.EventHandler(_FileEncoder_EncoderProcessingStarted);
            _FileEncoder.EncoderErrorOccurred += new System.EventHandler<EncoderErrorOccurredEventArgs>(_FileEncoder_EncoderErrorOccurred);
            _FileEncoder.Start();
        }

        /// <summary>
        /// May run on the encoder's thread, so the field and state changes are posted to
        /// UIDispatcher.
        /// </summary>
        void _FileEncoder_EncoderErrorOccurred(object sender, EncoderErrorOccurredEventArgs e)
        {
            UIDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                _FileEncoder = null;
                // ErrorMessage raises no notification of its own, so it is stored before State
                // changes; listeners reacting to State then read the new text.
                ErrorMessage = e.ErrorMessage;
                State = Utility.FileStates.Error;
            }));
        }

        /// <summary>
        /// Only raises the cancel flag. The Canceled state comes later from the EncoderCanceled
        /// handler. A call made while neither Encoding nor Processing (the encoder reported its
        /// processing start), or with no encoder held, is ignored.
        /// </summary>
        public void CancelEncoder()
        {
            UIDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                if (_FileEncoder != null)
                {
                    if (State == Utility.FileStates.Encoding || State == Utility.FileStates.Processing)
                    {
                        lock (SyncState)
                        {
                            SyncState.IsCancel = true;
                        }
                        State = Utility.FileStates.Canceling;
                    }
                }
            }));
        }

        void _FileEncoder_EncoderProcessingStarted(object sender, System.EventArgs e)
        {
            UIDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                State = Utility.FileStates.Processing;
            }));
        }

        void _FileEncoder_EncoderFinished(object sender, System.EventArgs e)
        {
            UIDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                // OutFile is read here, before the reference is cleared below; FileInfo.Length
                // throws if the output file does not exist.
                FileInfo outFile = new FileInfo(_FileEncoder.OutFile);
                MediaFiles.Add(new MediaFile() { FileName = outFile.Name, FullFileName = outFile.FullName, FileSize = outFile.Length });
                _FileEncoder = null;
                State = Utility.FileStates.Finished;
            }));
        }

        void _FileEncoder_EncoderCanceled(object sender, System.EventArgs e)
        {
            UIDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                _FileEncoder = null;
                State = Utility.FileStates.Canceled;
            }));
        }

        /// <summary>
        /// Every encoder handler and CancelEncoder post through this dispatcher, so it has to be
        /// assigned before Encoder or CancelEncoder is called.
        /// </summary>
        public System.Windows.Threading.Dispatcher UIDispatcher
        {
            get;
            set;
        }

        public string ErrorMessage
        {
            get;
            set;
        }

        /// <summary>
        /// Unlike most properties here, its setter raises no change notification, so bindings only
        /// see the value that is present when they read it.
        /// </summary>
        public long FileSize
        {
            get { return _fileSize; }
            set
            {
                _fileSize = value;
            }
        }

        /// <summary>
        /// Read by Encoder: true builds a fresh FileEncoder for the run instead of reusing the one
        /// still held.
        /// </summary>
        public Boolean IsEncoder
        {
            get;
            set;
        }

        public string FileDirectory
        {
            get { return _fileDirectory; }
            set
            {
                if (_fileDirectory != value)
                {
                    _fileDirectory = value;
                    NotifyPropertyChanged("FileDirectory");
                }
            }
        }

        public string FullFileName
        {
            get { return _fullFileName; }
            set 
            {
                // An equal value is ignored, so no notification fires and FileName and
                // FileDirectory are not recomputed.
                if (_fullFileName != value)
                {
                    _fullFileName = value;
                    NotifyPropertyChanged("FullFileName");
                    if (!string.IsNullOrEmpty(_fullFileName))
                    {
                        string dir = string.Empty;
                        string name = string.Empty;
                        // Splits at the last backslash only: C:\v\a.mp4 gives directory C:\v and
                        // name a.mp4. A path with no backslash, or with one only at index 0,
                        // leaves FileName and FileDirectory unchanged, and forward slashes are not
                        // split.
                        int index = _fullFileName.LastIndexOf("\\");
                        if (index > 0)
                        {
                            dir = _fullFileName.Substring(0, index);
                            name = _fullFileName.Substring(index + 1);
                            FileName = name;
                            this.FileDirectory = dir;
                        }
                    }
                }
            }
        }

        public string FileName
        {
            get { return _fileName; }
            set
            {
                if (_fileName != value)
                {
                    _fileName = value;
                    NotifyPropertyChanged("FileName");
                }
            }
        }
        

        public int Percentage
        {
            get { return _percentage; }
            set
            {
                if (_percentage != value)
                {
                    _percentage = value;
                    NotifyPropertyChanged("Percentage");
                }
            }
        }


        /// <summary>
        /// True for the three end states. It follows State, but no notification names this
        /// property.
        /// </summary>
        public bool IsCompleted
        {
            get
            {
                return _state == Utility.FileStates.Finished ||
                    _state == Utility.FileStates.Canceled ||
                    _state == Utility.FileStates.Error;
            }
        }


        public bool IsDeleted
        {
            get { return _isDeleted; }
            set
            {
                if (_isDeleted != value)
                {
                    _isDeleted = value;
                    NotifyPropertyChanged("IsDeleted");
                }
            }
        }

        public Utility.FileStates State
        {
            get { return _state; }
            set
            {
                // Setting the same state again raises nothing and keeps the current StateString.
                if (_state != value)
                {
                    _state = value;
                    NotifyPropertyChanged("State");
                    // Each listed state maps to a fixed display text. A value outside these cases
                    // keeps the previous text, but StateString is still announced.
                    switch (State)
                    {
                        case Utility.FileStates.None:
                            _stateString = "";
                            break;
                        case Utility.FileStates.Canceled:
                            _stateString = "已取消";
                            break;
                        case Utility.FileStates.Canceling:
                            _stateString = "取消中";
                            break;
                        case Utility.FileStates.Error:
                            _stateString = "错误";
                            break;
                        case Utility.FileStates.Finished:
                            _stateString = "完成";
                            break;
                        case Utility.FileStates.Pending:
                            _stateString = "等待";
                            break;
                        case Utility.FileStates.Processing:
                            _stateString = "队列中";
                            break;
                        case Utility.FileStates.Encoding:
                            _stateString = "编码中";
                            break;
                        default:
                            break;
                    }

                    NotifyPropertyChanged("StateString");
                }
            }
        }
        public string EncoderMediaSize
        {
            get
            {
                return encoderMediaSize;
            }
            set
            {
                encoderMediaSize = value;
                NotifyPropertyChanged("EncoderMediaSize");
            }
        }
        public string StateString
        {
            get { return _stateString; }
            // A value set here lasts only until the next State change overwrites it.
            set
            {
                _stateString = value;
                NotifyPropertyChanged("StateString");
            }
        }

        public MediaFileCollection MediaFiles
        {
            get { return _mediaFiles; }
            // Replacing the collection is announced; the finish handler adds to whichever
            // collection is current when it runs.
            set
            {
                _mediaFiles = value;
                NotifyPropertyChanged("MediaFiles");
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Fires on the calling thread. The encoder handlers post to UIDispatcher first, so their
        /// state changes reach bindings on that dispatcher's thread.
        /// </summary>
        void NotifyPropertyChanged(string prop)
        {
            if (null != PropertyChanged)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        #endregion
    }
}
