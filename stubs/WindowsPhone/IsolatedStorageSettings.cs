// Stand-in for the phone platform: the application's settings store (System.IO.IsolatedStorage.IsolatedStorageSettings),
// kept as a plain XML file in isolated storage.
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        const string FileName = "__ApplicationSettings.xml";
        static readonly object Gate = new object();
        static IsolatedStorageSettings current;
        readonly Dictionary<string, object> items = new Dictionary<string, object>();

        IsolatedStorageSettings() { }

        public static IsolatedStorageSettings ApplicationSettings {
            get {
                lock (Gate) return current ?? (current = Load());
            }
        }

        internal static void Reset() {
            lock (Gate) current = null;
        }

        public bool Contains(string key) => items.ContainsKey(key);

        public void Add(string key, object value) => items.Add(key, value);

        public object this[string key] {
            get => items[key];
            set => items[key] = value;
        }

        static IsolatedStorageSettings Load() {
            var s = new IsolatedStorageSettings();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication()) {
                if (!store.FileExists(FileName)) return s;
                XElement x;
                using (var f = store.OpenFile(FileName, FileMode.Open, FileAccess.Read)) x = XElement.Load(f, LoadOptions.PreserveWhitespace);
                foreach (var e in x.Elements("Item")) {
                    var type = (string)e.Attribute("Type");
                    s.items[(string)e.Attribute("Key")] =
                        type == null ? null : Convert.ChangeType(e.Value, Type.GetType("System." + type, true), CultureInfo.InvariantCulture);
                }
            }
            return s;
        }

        public void Save() {
            var x = new XElement("Settings");
            foreach (var kv in items) {
                var e = new XElement("Item", new XAttribute("Key", kv.Key));
                var v = kv.Value;
                if (v != null) {
                    if (!(v.GetType().IsPrimitive || v is string || v is decimal))
                        throw new NotSupportedException("Setting type not supported: " + v.GetType());
                    e.Add(new XAttribute("Type", v.GetType().Name), Convert.ToString(v, CultureInfo.InvariantCulture));
                }
                x.Add(e);
            }
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var f = store.OpenFile(FileName, FileMode.Create, FileAccess.Write))
            using (var w = XmlWriter.Create(f, new XmlWriterSettings { Indent = true, NewLineHandling = NewLineHandling.Entitize }))
                x.Save(w);
        }
    }
}
