// Stand-in for the phone platform: Silverlight's application, element tree and resources
// (System.Windows, .Data, .Input, .Threading), run by the stand-in phone in PhoneHost.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using PhoneHost;

namespace System.Windows {
    /// <summary>
    /// Elements keep their state in plain properties. Setting a DataContext re-applies the bindings
    /// recorded on that element and on its logical children. The internal members, such as
    /// RaiseTap, Describe and LogicalChildren, are additions not found on the platform classes.
    /// </summary>
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs {
    }

    public enum Visibility { Visible, Collapsed }

    public enum MessageBoxButton { OK, OKCancel }

    public enum MessageBoxResult { None, OK, Cancel }

    public struct Thickness {
        public double Left, Top, Right, Bottom;

        public Thickness(double left, double top, double right, double bottom) {
            Left = left; Top = top; Right = right; Bottom = bottom;
        }
    }

    public static class MessageBox {
        // The phone asks the person at it; OKCancel boxes take "ok" or "cancel".
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button) {
            string answer = Phone.Current.Ask(caption + ": " + messageBoxText + (button == MessageBoxButton.OK ? " (ok)" : " (ok/cancel)"));
            return button == MessageBoxButton.OK || answer == "ok" ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs {
        public bool Handled { get; set; }
    }

    public class SilverlightHost {
        public HostSettings Settings { get; } = new HostSettings();

        public class HostSettings {
            public bool EnableFrameRateCounter { get; set; }
        }
    }

    public class Application {
        public Application() {
            Current = this;
            // The phone's theme entries: the stand-in phone runs the dark theme.
            Resources["PhoneDarkThemeVisibility"] = Visibility.Visible;
            Resources["PhoneLightThemeVisibility"] = Visibility.Collapsed;
        }

        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public List<object> ApplicationLifetimeObjects { get; } = new List<object>();
        public SilverlightHost Host { get; } = new SilverlightHost();
        public UIElement RootVisual { get; set; }
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator) {
            Xaml.Load(component, resourceLocator);
        }

        // True when the app's own handler marked the exception handled.
        internal bool RaiseUnhandledException() {
            var args = new ApplicationUnhandledExceptionEventArgs();
            UnhandledException?.Invoke(this, args);
            return args.Handled;
        }
    }

    /// Keys not found here are looked up in the application's resources.
    public class ResourceDictionary : Dictionary<object, object> {
        public new object this[object key] {
            get {
                if (TryGetValue(key, out object value)) return value;
                var app = Application.Current?.Resources;
                return app == null || app == this ? null : app[key];
            }
            set { base[key] = value; }
        }
    }

    public class UIElement {
        public Visibility Visibility { get; set; }

        public bool IsHitTestVisible { get; set; } = true;
        public event EventHandler<System.Windows.Input.GestureEventArgs> Tap;
        internal UIElement Parent;
        internal Microsoft.Phone.Controls.ContextMenu AttachedMenu;

        internal virtual IEnumerable<UIElement> LogicalChildren {
            get { return AttachedMenu == null ? Enumerable.Empty<UIElement>() : new UIElement[] { AttachedMenu }; }
        }

        /// The text the phone's screen shows for this element, or null.
        internal virtual string Describe() {
            return null;
        }

        internal void RaiseTap() {
            Tap?.Invoke(this, new System.Windows.Input.GestureEventArgs());
        }
    }

    public class FrameworkElement : UIElement {
        private object dataContext;
        private ResourceDictionary resources;
        internal List<System.Windows.Data.Binding> Bindings = new List<System.Windows.Data.Binding>();
        internal Dictionary<string, object> NameScope;

        public string Name { get; set; }
        public object Tag { get; set; }
        public double Width { get; set; } = double.NaN;
        public Thickness Margin { get; set; }

        public ResourceDictionary Resources {
            get { return resources ?? (resources = new ResourceDictionary()); }
        }

        /// Inherited from the parent unless set here; setting it updates the bindings below.
        public object DataContext {
            get { return dataContext ?? (Parent as FrameworkElement)?.DataContext; }
            set {
                dataContext = value;
                Refresh();
            }
        }

        internal void Refresh() {
            foreach (var binding in Bindings) binding.Apply();
            foreach (var child in LogicalChildren.OfType<FrameworkElement>()) child.Refresh();
        }

        public object FindName(string name) {
            for (UIElement e = this; e != null; e = e.Parent) {
                var scope = (e as FrameworkElement)?.NameScope;
                if (scope != null) return scope.TryGetValue(name, out object found) ? found : null;
            }
            return null;
        }
    }

    /// A template from the view, built anew for each item.
    public class DataTemplate {
        internal Func<UIElement> Build;

        public UIElement LoadContent() {
            return Build();
        }
    }
}

namespace System.Windows.Data {
    public interface IValueConverter {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    /// {Binding Path, Converter=...}: reads Path from the element's DataContext and follows its
    /// PropertyChanged.
    internal class Binding {
        internal FrameworkElement Target;
        internal Reflection.PropertyInfo Property;
        internal string Path;
        internal IValueConverter Converter;
        private object source;

        /// <summary>
        /// Bindings are one-way only: ConvertBack is never called, and Path is read as a single
        /// property name, whereas Silverlight can write TwoWay bindings back and follows dotted
        /// paths.
        /// </summary>
        internal void Apply() {
            object context = Target.DataContext;
            if (context != source) {
                if (source is INotifyPropertyChanged old) old.PropertyChanged -= OnSourceChanged;
                source = context;
                if (source is INotifyPropertyChanged now) now.PropertyChanged += OnSourceChanged;
            }
            object value = source == null || Path == "" ? source : source.GetType().GetProperty(Path).GetValue(source);
            if (Converter != null) value = Converter.Convert(value, Property.PropertyType, null, CultureInfo.CurrentCulture);
            Property.SetValue(Target, Xaml.ConvertTo(value, Property.PropertyType));
        }

        private void OnSourceChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == Path) Apply();
        }
    }
}

namespace System.Windows.Input {
    public class GestureEventArgs : RoutedEventArgs {
    }
}

namespace System.Windows.Threading {
    /// Ticks on the phone's clock, which the phone's `wait` advances.
    public class DispatcherTimer {
        internal TimeSpan Due;

        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;

        public void Start() {
            Due = Phone.Current.Now + Interval;
            if (!Phone.Current.Timers.Contains(this)) Phone.Current.Timers.Add(this);
        }

        internal void RaiseTick() {
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace System.Windows.Ink {
    // Placeholder: the app names this namespace in a using only.
    internal class Placeholder {
    }
}

namespace System.Windows.Media.Animation {
    // Placeholder: the app names this namespace in a using only.
    internal class Placeholder {
    }
}
