/*
 * Holds the files shown for encoding and runs a queue over them, with at most MaxEncoder files
 * encoding at once. Each added file's PropertyChanged is watched: a deleted file is removed, and a
 * selection change raises FileIsSelected. A State of Finished, Error or Canceled frees a slot,
 * unselects the file, counts it in TotalEncoderFiles and starts the next Pending file through
 * EncoderFiles. The shared slot counter _currentEncoder is raised only in EncoderFiles and lowered
 * only by state changes or Clear. AllFilesFinished fires once no file is selected.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MicroVideo.EncoderControl
{
    public class FileCollection : ObservableCollection<UserFile>
    {
        private int _totalEncoderFiles = 0;       
        /// <summary>
        /// Number of encoder slots in use. It is compared against MaxEncoder before another file
        /// starts, and it is never lowered below zero.
        /// </summary>
        private int _currentEncoder = 0;
        /// <summary>
        /// Size label copied to each file as it starts, so a change here only affects files started
        /// afterwards.
        /// </summary>
        private string encoderMediaSize;

        public event EventHandler AllFilesFinished;
        public event EventHandler FileIsSelected;
        public event EventHandler<EncoderErrorOccurredEventArgs> ErrorOccurred;

        /// <summary>
        /// Slot limit for concurrent encodes. The constructor sets it to 1, so files encode one
        /// after another unless it is raised.
        /// </summary>
        public int MaxEncoder
        {
            get;
            set;
        }

        /// <summary>
        /// Counted fresh on each read by scanning every item. Files leave this count when they
        /// reach Finished, Error or Canceled, because the handler clears their IsSelect.
        /// </summary>
        public int TotalFilesSelected
        {
            get
            {
                int totalSelected = 0;
                foreach (var item in Items)
                {
                    if (item.IsSelect)
                    {
                        totalSelected++;
                    }
                }
                return totalSelected;
            }
        }

        /// <summary>
        /// Count of files that ended finished, failed or canceled since the last Clear. The setter
        /// raises PropertyChanged so bindings update.
        /// </summary>
        public int TotalEncoderFiles
        {
            get
            {
                return _totalEncoderFiles;
            }
            set
            {
                _totalEncoderFiles = value;
                OnPropertyChanged(new PropertyChangedEventArgs("TotalEncoderFiles"));
            }
        }

        public string EncoderMediaSize
        {
            get { return encoderMediaSize; }
            set { encoderMediaSize = value; }
        }

        /// <summary>
        /// Hides the base Add rather than overriding it, so only calls through a FileCollection
        /// reference subscribe the handler; an Add through a Collection or IList reference skips
        /// the subscription.
        /// </summary>
        public new void Add(UserFile item)
        {            
            item.PropertyChanged += item_PropertyChanged;
            base.Add(item);
            OnFileIsSelected();
        }

        public new void Insert(int index, UserFile item)
        {
            item.PropertyChanged += item_PropertyChanged;
            base.Insert(index, item);
            OnFileIsSelected();
        }

        protected override void RemoveItem(int index)
        {
            // Unsubscribes first so that a removed file's later state changes no longer drive the
            // queue.
            PrepareItemForRemoval(base[index]);
            base.RemoveItem(index);
            OnFileIsSelected();
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
            {
                PrepareItemForRemoval(item);
            }            
            // Clearing is the only place the finished counter goes back to zero. The cleared files
            // no longer report their end, so their encoder slots are freed here too.
            TotalEncoderFiles = 0;
            _currentEncoder = 0;
            base.ClearItems();
        }

        private void PrepareItemForRemoval(UserFile file)
        {
            file.PropertyChanged -= item_PropertyChanged;            
        }

        private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsDeleted")
            { 
                // Removing from inside the item's own event is what lets setting
                // UserFile.IsDeleted alone take a file out of the list.
                UserFile file = (UserFile)sender;
                if (file.IsDeleted)
                {
                    this.Remove(file);
                }
            }
            else if (e.PropertyName == "IsSelect")
            {
                OnFileIsSelected();
            }
            else if (e.PropertyName == "State")
            {
                UserFile file = (UserFile)sender; 
                
                if (file.State == MicroVideo.Utility.FileStates.Finished)
                {
                    // Each ending state frees one encoder slot; the guard keeps the counter at
                    // zero if a file ends without having been counted.
                    if (_currentEncoder > 0) _currentEncoder--;
                    
                    // Unselecting before EncoderFiles and AreAllFilesFinished lets the last file's
                    // end bring TotalFilesSelected to zero and raise AllFilesFinished.
                    file.IsSelect = false;
                    TotalEncoderFiles++;                    
                    EncoderFiles();
                    AreAllFilesFinished();
                }
                else if (file.State == MicroVideo.Utility.FileStates.Processing)
                {
                    // Processing also frees a slot but starts nothing, so the next Pending file
                    // waits until another state change calls EncoderFiles.
                    if (_currentEncoder > 0) _currentEncoder--;
                    
                }
                else if (file.State == Utility.FileStates.Error)
                {
                    if (_currentEncoder > 0) _currentEncoder--;
                    file.IsSelect = false;
                    EncoderFiles();
                    OnErrorOccurred(new EncoderErrorOccurredEventArgs(file.ErrorMessage));
                    TotalEncoderFiles++;
                    AreAllFilesFinished();
                }
                else if (file.State == Utility.FileStates.Canceled)
                {
                    if (_currentEncoder > 0) _currentEncoder--;
                    file.IsSelect = false;
                    EncoderFiles();
                    TotalEncoderFiles++;
                    AreAllFilesFinished();
                }

                
            }
        }

        public FileCollection()
        {
            this.MaxEncoder = 1;
            this.CollectionChanged += new NotifyCollectionChangedEventHandler(FileCollection_CollectionChanged);            
        }

        void FileCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            
        }
        
        
        /// <summary>
        /// Starts Pending, undeleted files in list order until the slots run out. Example: with
        /// MaxEncoder 1 and three Pending files, only the first starts; when it finishes its slot
        /// is freed and this call starts the second. With nothing selected it raises
        /// AllFilesFinished and starts nothing.
        /// </summary>
        public void EncoderFiles()
        {
            if (TotalFilesSelected == 0)
            {
                OnAllFilesFinished();
                return;
            }
                
            foreach (var item in this)
            {
                 
                if (!item.IsDeleted && item.State == Utility.FileStates.Pending && _currentEncoder < this.MaxEncoder)
                {
                    _currentEncoder++;                    
                    // The size is handed over just before starting, so the file encodes with the
                    // collection's current size.
                    item.EncoderMediaSize = this.encoderMediaSize;
                    item.Encoder();
                }
            }
              
        }

        private void AreAllFilesFinished()
        {
            if (TotalFilesSelected == 0)
            {
                OnAllFilesFinished();
            }
        }

        private void OnAllFilesFinished()
        {
            if (AllFilesFinished != null) AllFilesFinished(this, null);
        }
    
        private void OnFileIsSelected()
        {
            if (FileIsSelected != null) FileIsSelected(this, null);
        }

        private void OnErrorOccurred(EncoderErrorOccurredEventArgs e)
        {
            if (ErrorOccurred != null) ErrorOccurred(this, e);
        }

               
    }
}
