/*
 * LINQ to SQL entity for one voice note, with each mapped column backed by a private field. Each
 * setter does nothing when the value is unchanged. Otherwise it raises PropertyChanging before it
 * writes the field and PropertyChanged after, so the DataContext can track the edit and bindings
 * can refresh. VoiceId is an identity column that the database assigns. A version column lets LINQ
 * to SQL detect conflicting updates. The two timestamps and the storage path get default values
 * when the object is constructed.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace VoiceNotes.Model
{
    /// <summary>
    /// With no name given, LINQ to SQL maps the class to a table named after the class.
    /// </summary>
    [Table()]
    public class Voice : INotifyPropertyChanged, INotifyPropertyChanging
    {
        public Voice()
        {
        }

        private int _VoiceId;

        /// <summary>
        /// The database generates the key, and AutoSync.OnInsert copies it back into the object
        /// after an insert is submitted; until then a new note's VoiceId is 0.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true, DbType = "INT NOT NULL Identity",
            CanBeNull = false, AutoSync = AutoSync.OnInsert)]
        public int VoiceId
        {
            get
            {
                return _VoiceId;
            }
            set
            {
                // Skipping equal values avoids raising events and marking the entity as changed
                // when the same value is assigned again.
                if (_VoiceId != value)
                {
                    // PlayLength, Title and the other properties follow the same order: the
                    // changing notice goes out before the write, so a change tracker listening on
                    // it sees the old value.
                    NotifyPropertyChanging("VoiceId");
                    _VoiceId = value;
                    NotifyPropertyChanged("VoiceId");
                }
            }
        }
        private string _Title;

        [Column]
        public string Title
        {
            get
            {
                return _Title;
            }
            set
            {
                if (_Title != value)
                {
                    NotifyPropertyChanging("Title");
                    _Title = value;
                    NotifyPropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// Field initializers run at construction; for rows loaded from the database, the stored
        /// value replaces this default.
        /// </summary>
        private DateTime _CreateTime = DateTime.Now;

        [Column]
        public DateTime CreateTime
        {
            get
            {
                return _CreateTime;
            }
            set
            {
                if (_CreateTime != value)
                {
                    NotifyPropertyChanging("CreateTime");
                    _CreateTime = value;
                    NotifyPropertyChanged("CreateTime");
                }
            }
        }

        private DateTime _ModifyTime = DateTime.Now;

        [Column]
        public DateTime ModifyTime
        {
            get
            {
                return _ModifyTime;
            }
            set
            {
                if (_ModifyTime != value)
                {
                    NotifyPropertyChanging("ModifyTime");
                    _ModifyTime = value;
                    NotifyPropertyChanged("ModifyTime");
                }
            }
        }

        /// <summary>
        /// PlayPage reads this as a length in seconds. It formats it for display and divides by it
        /// to size the progress bar.
        /// </summary>
        private int _PlayLength;

        [Column]
        public int PlayLength
        {
            get
            {
                return _PlayLength;
            }
            set
            {
                if (_PlayLength != value)
                {
                    NotifyPropertyChanging("PlayLength");
                    _PlayLength = value;
                    NotifyPropertyChanged("PlayLength");
                }
            }
        }

        private int _VoiceByte;

        [Column]
        public int VoiceByte
        {
            get
            {
                return _VoiceByte;
            }
            set
            {
                if (_VoiceByte != value)
                {
                    NotifyPropertyChanging("VoiceByte");
                    _VoiceByte = value;
                    NotifyPropertyChanged("VoiceByte");
                }
            }
        }

        private string _Remarks;

        [Column]
        public string Remarks
        {
            get
            {
                return _Remarks;
            }
            set
            {
                if (_Remarks != value)
                {
                    NotifyPropertyChanging("Remarks");
                    _Remarks = value;
                    NotifyPropertyChanged("Remarks");
                }
            }
        }

        /// <summary>
        /// The default is a 14-digit timestamp string down to the second, so two notes built in the
        /// same second get the same default. PlayPage opens and deletes the audio file at this path
        /// in the store root.
        /// </summary>
        private string _SavePath = DateTime.Now.ToString("yyyyMMddHHmmss");

        [Column]
        public string SavePath
        {
            get
            {
                return _SavePath;
            }
            set
            {
                if (_SavePath != value)
                {
                    NotifyPropertyChanging("SavePath");
                    _SavePath = value;
                    NotifyPropertyChanged("SavePath");
                }
            }
        }

        /// <summary>
        /// This is a file name under Shared\ShellContent, and null means the note has no picture.
        /// PlayPage uses it for tile images and deletion, and FormatListIco uses it to load
        /// thumbnails.
        /// </summary>
        private string _LinkPic;

        [Column]
        public string LinkPic
        {
            get
            {
                return _LinkPic;
            }
            set
            {
                if (_LinkPic != value)
                {
                    NotifyPropertyChanging("LinkPic");
                    _LinkPic = value;
                    NotifyPropertyChanged("LinkPic");
                }
            }
        }

        private int _TagId;

        [Column]
        public int TagId
        {
            get
            {
                return _TagId;
            }
            set
            {
                if (_TagId != value)
                {
                    NotifyPropertyChanging("TagId");
                    _TagId = value;
                    NotifyPropertyChanged("TagId");
                }
            }
        }

        /// <summary>
        /// LINQ to SQL can map private fields; the database updates this version value on every
        /// write, and it is compared on update to detect concurrent changes.
        /// </summary>
        [Column(IsVersion = true)]
        private Binary _version;

        #region INotifyPropertyChanging, INotifyPropertyChanged Members

        public event PropertyChangingEventHandler PropertyChanging;
        /// <summary>
        /// With no subscribers the event is null, so the check avoids a NullReferenceException.
        /// </summary>
        private void NotifyPropertyChanging(string propertyName)
        {
            if (null != PropertyChanging)
                PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
