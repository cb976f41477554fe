/*
 * Holds the state of one file on disk (short name, full path, size in bytes, and whether it has
 * been deleted) and raises PropertyChanged whenever a property is set, so views bound to it
 * refresh. Each setter stores the value and then calls NotifyPropertyChanged with the property's
 * name.
 */
using System;
using System.ComponentModel;

namespace MicroVideo.EncoderControl
{
    public class MediaFile : INotifyPropertyChanged
    {
        private string _fileName;
        private string _fullFileName;
        private Int64 _fileSize;
        private bool _isDeleted;

        public string FullFileName
        {
            get
            {
                return _fullFileName;
            }
            set
            {
                // Strings compare by value here, so setting the same path again raises no event.
                if (_fullFileName != value)
                {
                    _fullFileName = value;

                    this.NotifyPropertyChanged("FullFileName");
                }
            }

        }


        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                if (_fileName != value)
                {
                    _fileName = value;

                    this.NotifyPropertyChanged("FileName");
                }
            }
        }

        public Int64 FileSize
        {
            get
            {
                return _fileSize;
            }
            set
            {
                // Unlike the other setters, there is no equality check, so every assignment raises
                // FileSize, even when the size is unchanged.
                _fileSize = value;

                this.NotifyPropertyChanged("FileSize");
            }
            
        }

        public bool IsDeleted
        {
            get
            {
                return _isDeleted;
            }
            set
            {
                // Only a real change from false to true, or true to false, notifies listeners.
                if (_isDeleted != value)
                {
                    _isDeleted = value;

                    this.NotifyPropertyChanged("IsDeleted");
                }
            }
        }

        private void NotifyPropertyChanged(String prop)
        {

            // Copying the event to a local means a subscriber removed after the null check cannot
            // cause a call on null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(prop));
            }

        }
        public event PropertyChangedEventHandler PropertyChanged;
        
    }
}
