// Stand-in for the phone platform: the app's settings (System.IO.IsolatedStorage.IsolatedStorageSettings),
// kept as a plain XML file in isolated storage, loaded when the app starts.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace System.IO.IsolatedStorage {
    public sealed class IsolatedStorageSettings {
        private const string FileName = "__ApplicationSettings.xml";
        private static IsolatedStorageSettings current;
        private readonly Dictionary<string, object> items = new Dictionary<string, object>();

        private IsolatedStorageSettings() {
        }

        public static IsolatedStorageSettings ApplicationSettings {
            get { return current ?? (current = Load()); }
        }

        /// The phone reloads the settings when it starts the app.
        internal static void Reset() {
            current = null;
        }

        public bool Contains(string key) {
            return items.ContainsKey(key);
        }

        public void Add(string key, object value) {
            items.Add(key, value);
        }

        public object this[string key] {
            get { return items[key]; }
            set { items[key] = value; }
        }

        /// Values keep their type (Int32, Boolean, String); a null has no type.
        private static IsolatedStorageSettings Load() {
            var settings = new IsolatedStorageSettings();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication()) {
                if (!store.FileExists(FileName)) return settings;
                using (var stream = store.OpenFile(FileName, FileMode.Open, FileAccess.Read)) {
                    foreach (var item in XElement.Load(stream, LoadOptions.PreserveWhitespace).Elements("Item")) {
                        string type = (string)item.Attribute("Type");
                        settings.items[(string)item.Attribute("Key")] = type == null ? null
                            : Convert.ChangeType(item.Value, Type.GetType("System." + type), CultureInfo.InvariantCulture);
                    }
                }
            }
            return settings;
        }

        /// <summary>
        /// A value survives a reload in this stub only if its type is a System type from the core
        /// library that Convert can read back from text, while the phone's settings serialize any
        /// data contract type.
        /// </summary>
        public void Save() {
            var root = new XElement("Settings", items.Select(item => new XElement("Item", new XAttribute("Key", item.Key),
                item.Value == null ? null : new XAttribute("Type", item.Value.GetType().Name),
                Convert.ToString(item.Value, CultureInfo.InvariantCulture))));
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = store.OpenFile(FileName, FileMode.Create, FileAccess.Write)) {
                root.Save(stream);
            }
        }
    }
}
