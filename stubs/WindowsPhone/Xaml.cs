// Stand-in for the phone platform: Silverlight's XAML reader behind Application.LoadComponent. It
// builds the stand-in controls from a view embedded in the app's assembly.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows {
    internal class Xaml {
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] DefaultNamespaces = { "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Shapes", "System.Windows.Media", "System.Windows.Media.Imaging" };
        // Presentation only: fonts, colours, styles, margins, alignment and layout rows.
        private static readonly HashSet<string> Skipped = new HashSet<string> {
            "FontFamily", "FontSize", "FontWeight", "Foreground", "Background", "Fill", "Style", "Margin", "Padding",
            "Height", "HorizontalAlignment", "VerticalAlignment", "Orientation", "SupportedOrientations", "TextWrapping",
            "Stretch", "Grid.Row", "Grid.RowSpan", "Grid.Column", "SystemTray.IsVisible", "RowDefinitions", "ColumnDefinitions" };
        private static readonly Regex BindingPattern = new Regex(@"^\{Binding\s*([\w.]*)\s*(?:,\s*Converter=\{StaticResource\s+(\w+)\}\s*)?\}$");

        private readonly object root;
        private readonly Dictionary<string, object> names;

        private Xaml(object root, Dictionary<string, object> names) {
            this.root = root;
            this.names = names;
        }

        internal static void Load(object component, Uri resourceLocator) {
            string path = resourceLocator.OriginalString;
            path = path.Substring(path.IndexOf(";component/") + 11);
            using (var stream = component.GetType().Assembly.GetManifestResourceStream(path)) {
                if (stream == null) throw new InvalidOperationException("No view " + path);
                var names = new Dictionary<string, object>();
                if (component is FrameworkElement element) element.NameScope = names;
                new Xaml(component, names).Fill(component, XDocument.Load(stream).Root);
            }
        }

        /// The x:Class a view names, or null when the app has no such view.
        internal static string ClassOf(Assembly app, string view) {
            using (var stream = app.GetManifestResourceStream(view)) {
                return stream == null ? null : (string)XDocument.Load(stream).Root.Attribute(X + "Class");
            }
        }

        private Type TypeOf(XNamespace ns, string name) {
            string clr = ns.NamespaceName;
            IEnumerable<string> candidates = clr.StartsWith("clr-namespace:")
                ? new[] { clr.Substring(14).Split(';')[0] } : DefaultNamespaces;
            foreach (string n in candidates) {
                var type = root.GetType().Assembly.GetType(n + "." + name) ?? typeof(Xaml).Assembly.GetType(n + "." + name);
                if (type != null) return type;
            }
            throw new InvalidOperationException("Unknown element " + name + " in " + clr);
        }

        private object Create(XElement e) {
            object obj = Activator.CreateInstance(TypeOf(e.Name.Namespace, e.Name.LocalName));
            Fill(obj, e);
            return obj;
        }

        private void Fill(object obj, XElement e) {
            if (obj is DataTemplate template) {
                // Each item gets a new tree; names inside a template stay out of the page's scope.
                var content = e.Elements().Single();
                template.Build = () => (UIElement)new Xaml(root, new Dictionary<string, object>()).Create(content);
                return;
            }
            foreach (var a in e.Attributes()) {
                if (a.IsNamespaceDeclaration || Skipped.Contains(a.Name.LocalName)) continue;
                if (a.Name.Namespace == X) {
                    if (a.Name.LocalName == "Name") {
                        names[a.Value] = obj;
                        ((FrameworkElement)obj).Name = a.Value;
                    }
                    continue;
                }
                SetMember(obj, a.Name.LocalName, a.Value);
            }
            foreach (var child in e.Elements()) {
                string name = child.Name.LocalName;
                int dot = name.IndexOf('.');
                if (dot < 0) {
                    AddContent(obj, Create(child));
                    continue;
                }
                string property = name.Substring(dot + 1);
                if (Skipped.Contains(property)) continue;
                var owner = TypeOf(child.Name.Namespace, name.Substring(0, dot));
                if (!owner.IsInstanceOfType(obj)) {
                    // An attached property: Owner.SetProperty(element, value).
                    owner.GetMethod("Set" + property).Invoke(null, new[] { obj, Create(child.Elements().Single()) });
                    continue;
                }
                var info = obj.GetType().GetProperty(property) ?? throw new InvalidOperationException(obj.GetType().Name + " has no member " + property);
                object current = info.GetValue(obj);
                foreach (var item in child.Elements()) {
                    if (current is IDictionary dictionary) dictionary[(string)item.Attribute(X + "Key")] = Create(item);
                    else if (current is IList list) list.Add(Create(item));
                    else info.SetValue(obj, Create(item));
                }
            }
        }

        private void SetMember(object obj, string name, string value) {
            var type = obj.GetType();
            var ev = type.GetEvent(name);
            if (ev != null) {
                var handler = root.GetType().GetMethod(value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?? throw new InvalidOperationException(root.GetType().Name + " has no handler " + value);
                ev.AddEventHandler(obj, Delegate.CreateDelegate(ev.EventHandlerType, root, handler));
                return;
            }
            var property = type.GetProperty(name) ?? throw new InvalidOperationException(type.Name + " has no member " + name);
            var binding = BindingPattern.Match(value);
            if (binding.Success) {
                ((FrameworkElement)obj).Bindings.Add(new Binding {
                    Target = (FrameworkElement)obj, Property = property, Path = binding.Groups[1].Value,
                    Converter = binding.Groups[2].Success ? (IValueConverter)Resource(binding.Groups[2].Value) : null });
                return;
            }
            // A static resource is looked up only in the root's dictionary and then in the
            // application's, not along the element's ancestors as in Silverlight; a missing key
            // gives null.
            object v = value.StartsWith("{StaticResource ") ? Resource(value.Substring(16).TrimEnd('}').Trim()) : value;
            property.SetValue(obj, ConvertTo(v, property.PropertyType));
        }

        private object Resource(string key) {
            return root is FrameworkElement element ? element.Resources[key] : Application.Current.Resources[key];
        }

        private static void AddContent(object obj, object child) {
            switch (obj) {
                case Panel panel: panel.Children.Add((UIElement)child); break;
                case ItemsControl items: items.Items.Add(child); break;
                case Popup popup: popup.Child = (UIElement)child; break;
                case ContentControl control: control.Content = child; break;
                default: throw new InvalidOperationException(obj.GetType().Name + " takes no content");
            }
        }

        /// Converts a XAML string or a bound value to the property's type.
        internal static object ConvertTo(object value, Type type) {
            if (value == null || type.IsInstanceOfType(value)) return value;
            string s = Convert.ToString(value, CultureInfo.InvariantCulture);
            if (type == typeof(ImageSource)) return new BitmapImage(new Uri(s, UriKind.RelativeOrAbsolute));
            if (type == typeof(Uri)) return new Uri(s, UriKind.RelativeOrAbsolute);
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsEnum ? Enum.Parse(type, s) : Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
        }
    }
}
