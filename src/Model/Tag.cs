/*
 * Maps one row of the tag table to an object that LINQ to SQL can track. Each property setter
 * raises a changing event before and a changed event after the value moves, and only when the new
 * value differs, so both the data context and bound UI learn of edits.
 */
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace VoiceNotes.Model
{
    [Table]
    public class Tag : INotifyPropertyChanging, INotifyPropertyChanged
    {
        // 定义主键列
        private int _TagId;
        /// <summary>
        /// The database assigns the identity, and AutoSync.OnInsert copies the new value back into
        /// TagId after SubmitChanges inserts the row.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true, DbType = "INT NOT NULL Identity", CanBeNull = false, AutoSync = AutoSync.OnInsert)]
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

        // 定义一列
        private string _TagName;
        [Column]
        public string TagName
        {
            get
            {
                return _TagName;
            }
            set
            {
                if (_TagName != value)
                {
                    NotifyPropertyChanging("TagName");
                    _TagName = value;
                    NotifyPropertyChanged("TagName");
                }
            }
        }

        #region 版本列
		/// <summary>
		/// A version column lets SubmitChanges detect that a row changed after it was read and
		/// refuse to overwrite it.
		/// </summary>
		[Column(IsVersion = true)] 
		private Binary _version;
		#endregion

		public event PropertyChangingEventHandler PropertyChanging;
		private void NotifyPropertyChanging(string propertyName)
		{
			if ((PropertyChanging != null))
			{
				PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
			}
		}
		
		public event PropertyChangedEventHandler PropertyChanged;
		private void NotifyPropertyChanged(string propertyName)
		{
			if ((PropertyChanged != null))
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
    }
}
