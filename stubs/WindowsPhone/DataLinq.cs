// Stand-in for the phone platform: LINQ to SQL on the phone's local database (System.Data.Linq,
// System.Data.Linq.Mapping), kept as one plain XML file in isolated storage.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace System.Data.Linq.Mapping {
    public enum AutoSync { Default, Always, Never, OnInsert, OnUpdate }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TableAttribute : Attribute {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ColumnAttribute : Attribute {
        public bool IsPrimaryKey { get; set; }
        public bool IsDbGenerated { get; set; }
        /// <summary>
        /// DbType, CanBeNull and AutoSync are kept but never read in this stub, while LINQ to SQL
        /// uses them to build the schema and to refresh values after a write.
        /// </summary>
        public string DbType { get; set; }
        public bool CanBeNull { get; set; } = true;
        public AutoSync AutoSync { get; set; }
        public bool IsVersion { get; set; }
    }
}

namespace System.Data.Linq {
    /// The type of the row version columns, which the stand-in does not store.
    public sealed class Binary {
    }

    /// The context's Table<T> fields are filled at construction with the stored rows, one object
    /// a row; SubmitChanges writes every row of every table as it now stands.
    public class DataContext : IDisposable {
        private readonly string file;
        private readonly List<ITable> tables = new List<ITable>();

        public DataContext(string connectionString) {
            file = connectionString.Substring(connectionString.IndexOf("isostore:/") + 10);
            XElement db = null;
            if (DatabaseExists()) {
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                using (var stream = store.OpenFile(file, FileMode.Open, FileAccess.Read)) {
                    db = XElement.Load(stream, LoadOptions.PreserveWhitespace);
                }
            }
            foreach (var field in GetType().GetFields().Where(f => typeof(ITable).IsAssignableFrom(f.FieldType))) {
                var table = (ITable)Activator.CreateInstance(field.FieldType, true);
                field.SetValue(this, table);
                tables.Add(table);
                table.Load(db?.Elements("Table").FirstOrDefault(e => (string)e.Attribute("Name") == table.Name));
            }
        }

        public bool DatabaseExists() {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication()) {
                return store.FileExists(file);
            }
        }

        public void CreateDatabase() {
            if (DatabaseExists()) throw new InvalidOperationException("The database exists already: " + file);
            Write();
        }

        public void SubmitChanges() {
            foreach (var table in tables) table.Submit();
            Write();
        }

        /// <summary>
        /// Does nothing in this stub, while LINQ to SQL's DataContext releases its connection here.
        /// </summary>
        public void Dispose() {
        }

        private void Write() {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = store.OpenFile(file, FileMode.Create, FileAccess.Write)) {
                new XElement("Database", tables.Select(t => t.Save())).Save(stream);
            }
        }
    }

    internal interface ITable {
        string Name { get; }
        void Load(XElement table);
        void Submit();
        XElement Save();
    }

    /// <summary>
    /// This stub is only IEnumerable&lt;T&gt;, so queries over it run in memory through LINQ to
    /// Objects, while LINQ to SQL's Table&lt;T&gt; is an IQueryable&lt;T&gt; that turns queries
    /// into SQL.
    /// </summary>
    public sealed class Table<T> : IEnumerable<T>, ITable where T : class {
        // The [Column] members of T but the version columns; the IsDbGenerated one is the identity.
        private static readonly MemberInfo[] Columns = typeof(T).GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .Where(m => m.GetCustomAttribute<Mapping.ColumnAttribute>() is Mapping.ColumnAttribute c && !c.IsVersion).ToArray();
        private static readonly PropertyInfo Identity = Columns.OfType<PropertyInfo>().FirstOrDefault(p => p.GetCustomAttribute<Mapping.ColumnAttribute>().IsDbGenerated);
        private readonly List<T> rows = new List<T>();
        private readonly List<T> inserts = new List<T>();
        private readonly List<T> deletes = new List<T>();
        private int nextId = 1;

        internal Table() {
        }

        public string Name {
            get { return typeof(T).Name; }
        }

        public void InsertOnSubmit(T entity) {
            inserts.Add(entity);
        }

        public void DeleteOnSubmit(T entity) {
            deletes.Add(entity);
        }

        public void DeleteAllOnSubmit<TSubEntity>(IEnumerable<TSubEntity> entities) where TSubEntity : T {
            deletes.AddRange(entities.Cast<T>().ToList());
        }

        public IEnumerator<T> GetEnumerator() {
            return rows.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        void ITable.Load(XElement table) {
            if (table == null) return;
            nextId = (int)table.Attribute("NextId");
            foreach (var row in table.Elements("Row")) {
                var entity = (T)Activator.CreateInstance(typeof(T));
                foreach (var column in Columns) {
                    var value = row.Element(column.Name);
                    if (value != null) Set(column, entity, Parse(value.Value, TypeOf(column)));
                }
                rows.Add(entity);
            }
        }

        /// Pending inserts get the next identity, never reused; pending deletes go.
        void ITable.Submit() {
            foreach (var entity in inserts.Except(deletes)) {
                if (Identity != null) Identity.SetValue(entity, nextId++);
                rows.Add(entity);
            }
            rows.RemoveAll(deletes.Contains);
            inserts.Clear();
            deletes.Clear();
        }

        XElement ITable.Save() {
            return new XElement("Table", new XAttribute("Name", Name), new XAttribute("NextId", nextId),
                rows.Select(row => new XElement("Row", Columns.Select(c => Get(c, row)).Zip(Columns, (value, c) =>
                    value == null ? null : new XElement(c.Name, value is DateTime d ? d.ToString("o") : Convert.ToString(value, CultureInfo.InvariantCulture))))));
        }

        private static Type TypeOf(MemberInfo column) {
            return column is PropertyInfo p ? p.PropertyType : ((FieldInfo)column).FieldType;
        }

        private static object Get(MemberInfo column, T entity) {
            return column is PropertyInfo p ? p.GetValue(entity) : ((FieldInfo)column).GetValue(entity);
        }

        private static void Set(MemberInfo column, T entity, object value) {
            if (column is PropertyInfo p) p.SetValue(entity, value);
            else ((FieldInfo)column).SetValue(entity, value);
        }

        private static object Parse(string text, Type type) {
            return type == typeof(DateTime) ? DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
                : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
