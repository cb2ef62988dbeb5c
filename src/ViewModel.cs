/*
 * Holds one data context for the app's lifetime and mirrors the voice and tag tables in observable
 * collections that pages bind to. Add and Del change the collection at once but only stage the
 * database change. Nothing is written until SaveChangesToDB submits everything staged so far.
 */
using VoiceNotes.Model;
using System.Collections.ObjectModel;//使用集合
using System.ComponentModel;//INPC
using System.Linq;  //需要linq功能

namespace VoiceNotes
{
    public class ViewModel : INotifyPropertyChanged
    {
        //对于DataContext
        private BaseData db;
        public ViewModel(string strConnectionString)
        {
            //创建datacontext
            db = new BaseData(strConnectionString);
        }

        public void SaveChangesToDB()
        {
            db.SubmitChanges();
        }

        //对于集合属性

        private ObservableCollection<Voice> _ItemsVoice;
        public ObservableCollection<Voice> ItemsVoice
        {
            get
            {
                return _ItemsVoice;
            }
            set
            {
                _ItemsVoice = value;
                NotifyPropertyChanged("ItemsVoice");
            }
        }

        private ObservableCollection<Tag> _ItemsTag;
        public ObservableCollection<Tag> ItemsTag
        {
            get
            {
                return _ItemsTag;
            }
            set
            {
                _ItemsTag = value;
                NotifyPropertyChanged("ItemsTag");
            }
        }

        ///从DB中读取数据到集合
        public void LoadDataFromDB()
        {
            // Newest first: a voice modified later sorts above one modified earlier. Building a
            // new collection replaces the instance, so controls that captured the old instance
            // directly do not see the reload.
            var query = from tb in db.tbVoice orderby tb.ModifyTime descending select tb;
            ItemsVoice = new ObservableCollection<Voice>(query);

            var query1 = from tb in db.tbTag select tb;
            ItemsTag = new ObservableCollection<Tag>(query1);
        }

        ///增加数据到集合和datacontext
        public void Add(Voice m)
        {
            db.tbVoice.InsertOnSubmit(m);
            ItemsVoice.Add(m);
        }

        //删除数据
        public void Del(Voice m)
        {
            ItemsVoice.Remove(m);
            db.tbVoice.DeleteOnSubmit(m);
        }

        /// <summary>
        /// Only stages deletion of every voice row; ItemsVoice is left untouched, and the caller
        /// has to clear it and call SaveChangesToDB.
        /// </summary>
        public void DelAll(Voice m)
        {
            var query = from tb in db.tbVoice select tb;
            db.tbVoice.DeleteAllOnSubmit(query);
        }

        //必须，INotifyPropertyChanged要求
        public event PropertyChangedEventHandler PropertyChanged;

        //InotifyPropertyChanged要求
        private void NotifyPropertyChanged(string propertyName)
        {
            //不空就调用它的invoke方法
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

}
