/*
 * Keeps media files unique by FileName and drops any file whose IsDeleted turns true. Adding a
 * name that is already present updates the listed file's FileSize instead of inserting a second
 * entry.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

namespace MicroVideo.EncoderControl
{
    public class MediaFileCollection : ObservableCollection<MediaFile>
    {
        public new void Add(MediaFile item)
        {
            // The name match is an exact, case-sensitive string comparison. Example: adding
            // Clip.mp4 next to clip.mp4 lists both.
            bool exists = false;
            int i = 0;
            foreach (MediaFile file  in this.Items)
            {
                if (file.FileName == item.FileName)
                {
                    exists = true;
                    break;
                }
                i++;
            }

            if (!exists)
            {
                item.PropertyChanged += new PropertyChangedEventHandler(item_PropertyChanged);
                base.Add(item);
            }
            else
            {
                // Only FileSize is copied from the duplicate; the listed object itself stays the
                // same.
                this[i].FileSize = item.FileSize;
                item.PropertyChanged += new PropertyChangedEventHandler(item_PropertyChanged);
            }
        }

        protected override void RemoveItem(int index)
        {
            // Unsubscribes so that a removed file's IsDeleted no longer triggers a removal.
            PrepareItemForRemoval(base[index]);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
            {
                PrepareItemForRemoval(item);
            }
            base.ClearItems();
        }

        private void PrepareItemForRemoval(MediaFile file)
        {
            file.PropertyChanged -= item_PropertyChanged;
        }

        private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsDeleted")
            {
                MediaFile file = (MediaFile)sender;
                if (file.IsDeleted)
                {
                    this.Remove(file);
                }
            }
        }
    }
}
