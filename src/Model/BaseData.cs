/*
 * LINQ to SQL context for the app's database, exposing the voice and tag tables as queryable,
 * change-tracked collections.
 */
using System.Data.Linq;   //使用linq功能，必须引用system.data.linq
using System.Data.Linq.Mapping;   //必须对应使用

namespace VoiceNotes.Model
{
    public class BaseData:DataContext
    {
        public Table<Voice> tbVoice;

        public Table<Tag> tbTag;

        public BaseData(string connectionString)
            : base(connectionString)
        {
        }
    }
}
