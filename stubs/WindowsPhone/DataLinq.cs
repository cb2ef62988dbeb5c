// Stand-in for the phone platform: LINQ to SQL on the phone's local database (System.Data.Linq,
// System.Data.Linq.Mapping), kept as one plain XML file in isolated storage.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace System.Data.Linq.Mapping
{
    public enum AutoSync { Default, Always, Never, OnInsert, OnUpdate }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TableAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ColumnAttribute : Attribute
    {
        public bool IsPrimaryKey { get; set; }
        public bool IsDbGenerated { get; set; }
        public string DbType { get; set; }
        public bool CanBeNull { get; set; } = true;
        public AutoSync AutoSync { get; set; }
        public bool IsVersion { get; set; }
    }
}

namespace System.Data.Linq
{
    using System.Data.Linq.Mapping;

    public sealed class Binary
    {
        readonly byte[] bytes;
        public Binary(byte[] value) { bytes = (byte[])value.Clone(); }
        public byte[] ToArray() => (byte[])bytes.Clone();
    }

    public class DataContext : IDisposable
    {
        readonly string file;
        readonly List<ITable> tables = new List<ITable>();

        public DataContext(string connectionString) {
            file = FileName(connectionString);
            XElement db = DatabaseExists() ? Read() : null;
            foreach (var f in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)) {
                if (!f.FieldType.IsGenericType || f.FieldType.GetGenericTypeDefinition() != typeof(Table<>)) continue;
                var t = (ITable)Activator.CreateInstance(f.FieldType, true);
                f.SetValue(this, t);
                tables.Add(t);
                t.Load(db?.Elements("Table").FirstOrDefault(e => (string)e.Attribute("Name") == t.Name));
            }
        }

        static string FileName(string cs) {
            string s = cs;
            foreach (var part in cs.Split(';')) {
                int i = part.IndexOf('=');
                if (i > 0 && part.Substring(0, i).Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase)) s = part.Substring(i + 1);
            }
            s = s.Trim();
            if (s.StartsWith("isostore:", StringComparison.OrdinalIgnoreCase)) s = s.Substring(9);
            return s.TrimStart('/');
        }

        public bool DatabaseExists() {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication()) return store.FileExists(file);
        }

        public void CreateDatabase() {
            if (DatabaseExists()) throw new InvalidOperationException("Database already exists: " + file);
            Write();
        }

        public void SubmitChanges() {
            foreach (var t in tables) t.Submit();
            Write();
        }

        public void Dispose() { }

        XElement Read() {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var f = store.OpenFile(file, FileMode.Open, FileAccess.Read))
                return XElement.Load(f, LoadOptions.PreserveWhitespace);
        }

        void Write() {
            var x = new XElement("Database", tables.Select(t => t.Save()));
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var f = store.OpenFile(file, FileMode.Create, FileAccess.Write))
            using (var w = XmlWriter.Create(f, new XmlWriterSettings { Indent = true, NewLineHandling = NewLineHandling.Entitize }))
                x.Save(w);
        }
    }

    interface ITable
    {
        string Name { get; }
        void Load(XElement x);
        void Submit();
        XElement Save();
    }

    public sealed class Table<T> : IEnumerable<T>, ITable where T : class
    {
        static readonly Column[] Cols = Column.Of(typeof(T));
        static readonly Column Id = Cols.FirstOrDefault(c => c.Generated);
        readonly List<T> rows = new List<T>(), inserts = new List<T>(), deletes = new List<T>();
        int nextId = 1;

        internal Table() { }

        public void InsertOnSubmit(T entity) {
            if (entity == null) throw new ArgumentNullException(nameof(entity));
            if (!inserts.Any(e => e == entity)) inserts.Add(entity);
        }

        public void DeleteOnSubmit(T entity) {
            if (entity == null) throw new ArgumentNullException(nameof(entity));
            if (!deletes.Any(e => e == entity)) deletes.Add(entity);
        }

        public void DeleteAllOnSubmit<TSubEntity>(IEnumerable<TSubEntity> entities) where TSubEntity : T {
            foreach (T e in entities.ToList()) DeleteOnSubmit(e);
        }

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)rows.ToArray()).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        string ITable.Name => typeof(T).Name;

        void ITable.Load(XElement x) {
            if (x == null) return;
            foreach (var r in x.Elements("Row")) {
                var o = (T)Activator.CreateInstance(typeof(T), true);
                foreach (var c in Cols) {
                    var e = r.Element(c.Name);
                    if (e != null) c.Set(o, Parse(e.Value, c.Type));
                }
                rows.Add(o);
                if (Id != null) nextId = Math.Max(nextId, Convert.ToInt32(Id.Get(o)) + 1);
            }
            nextId = Math.Max(nextId, (int?)x.Attribute("NextId") ?? 1);
        }

        void ITable.Submit() {
            foreach (var d in deletes) {
                rows.RemoveAll(e => e == d);
                inserts.RemoveAll(e => e == d);
            }
            foreach (var n in inserts) {
                if (rows.Any(e => e == n)) continue;
                if (Id != null) Id.Set(n, Convert.ChangeType(nextId++, Id.Type));
                rows.Add(n);
            }
            inserts.Clear();
            deletes.Clear();
        }

        XElement ITable.Save() =>
            new XElement("Table", new XAttribute("Name", typeof(T).Name), new XAttribute("NextId", nextId),
                rows.Select(r => new XElement("Row", Cols.Select(c => {
                    var v = c.Get(r);
                    return v == null ? null : new XElement(c.Name, Format(v));
                }))));

        static object Parse(string s, Type t) {
            t = Nullable.GetUnderlyingType(t) ?? t;
            if (t == typeof(DateTime)) return DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (t.IsEnum) return Enum.Parse(t, s);
            return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        }

        static string Format(object v) =>
            v is DateTime d ? d.ToString("o", CultureInfo.InvariantCulture) : Convert.ToString(v, CultureInfo.InvariantCulture);
    }

    sealed class Column
    {
        MemberInfo member;
        public string Name => member.Name;
        public Type Type => member is PropertyInfo p ? p.PropertyType : ((FieldInfo)member).FieldType;
        public bool Generated;

        public object Get(object o) => member is PropertyInfo p ? p.GetValue(o) : ((FieldInfo)member).GetValue(o);

        public void Set(object o, object v) {
            if (member is PropertyInfo p) p.SetValue(o, v);
            else ((FieldInfo)member).SetValue(o, v);
        }

        public static Column[] Of(Type type) {
            var list = new List<Column>();
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null; t = t.BaseType) {
                foreach (var m in t.GetMembers(all)) {
                    var a = m.GetCustomAttribute<ColumnAttribute>();
                    if (a != null && !a.IsVersion && (m is PropertyInfo || m is FieldInfo))
                        list.Add(new Column { member = m, Generated = a.IsDbGenerated });
                }
            }
            return list.ToArray();
        }
    }
}
