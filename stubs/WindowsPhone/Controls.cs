// Stand-in for the phone platform: the Silverlight controls, shapes, brushes and bitmaps the app's
// views and pages use (System.Windows.Controls, .Primitives, .Shapes, .Media, .Media.Imaging).
// JPEG decode, resize and encode hand on to SkiaSharp.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SkiaSharp;

namespace System.Windows.Controls {
    public class Control : FrameworkElement {
    }

    public class ContentControl : Control {
        private object content;

        public object Content {
            get { return content; }
            set {
                if (content is UIElement old) old.Parent = null;
                content = value;
                if (content is UIElement now) now.Parent = this;
            }
        }

        internal override IEnumerable<UIElement> LogicalChildren {
            get { return base.LogicalChildren.Concat(Content is UIElement e ? new[] { e } : Enumerable.Empty<UIElement>()); }
        }

        internal override string Describe() {
            return Content as string;
        }
    }

    public class UserControl : ContentControl {
    }

    public class ScrollViewer : ContentControl {
    }

    public class Button : ButtonBase {
    }

    public class HyperlinkButton : ButtonBase {
        public Uri NavigateUri { get; set; }
        public Brush Background { get; set; }

        internal override void RaiseClick() {
            base.RaiseClick();
            if (NavigateUri != null) {
                UIElement page = this;
                while (!(page is Microsoft.Phone.Controls.PhoneApplicationPage)) page = page.Parent;
                ((Microsoft.Phone.Controls.PhoneApplicationPage)page).NavigationService.Navigate(NavigateUri);
            }
        }

        internal override string Describe() {
            string picture = (Background as ImageBrush)?.ImageSource?.ToString();
            return picture == null ? base.Describe() : string.Join(" | ", new[] { base.Describe(), "image " + picture }.Where(s => s != null));
        }
    }

    public class CheckBox : ButtonBase {
        public bool? IsChecked { get; set; } = false;

        internal override void RaiseClick() {
            IsChecked = IsChecked != true;
            base.RaiseClick();
        }

        internal override string Describe() {
            return (IsChecked == true ? "[x] " : "[ ] ") + base.Describe();
        }
    }

    public class TextBlock : FrameworkElement {
        /// <summary>
        /// Text starts as null in this stub, while Silverlight's TextBlock starts with an empty
        /// string.
        /// </summary>
        public string Text { get; set; }

        internal override string Describe() {
            return string.IsNullOrEmpty(Text) ? null : Text;
        }
    }

    public class TextBox : Control {
        public string Text { get; set; } = "";

        internal override string Describe() {
            return "[" + Text + "]";
        }
    }

    public class Image : FrameworkElement {
        public ImageSource Source { get; set; }

        internal override string Describe() {
            return Source == null ? null : "image " + Source;
        }
    }

    /// Sets the parent of each element added, so DataContext and FindName reach up the tree.
    public class UIElementCollection : Collection<UIElement> {
        private readonly UIElement owner;

        internal UIElementCollection(UIElement owner) {
            this.owner = owner;
        }

        protected override void InsertItem(int index, UIElement item) {
            item.Parent = owner;
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index) {
            this[index].Parent = null;
            base.RemoveItem(index);
        }
    }

    public class Panel : FrameworkElement {
        public Panel() {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }

        internal override IEnumerable<UIElement> LogicalChildren {
            get { return base.LogicalChildren.Concat(Children); }
        }
    }

    public class Grid : Panel {
    }

    public class StackPanel : Panel {
    }

    /// Builds one element per item (ItemTemplate with the item as DataContext) and rebuilds them
    /// when the items change.
    public class ItemsControl : Control {
        private IEnumerable itemsSource;
        private DataTemplate itemTemplate;
        internal List<UIElement> Containers = new List<UIElement>();

        public ItemsControl() {
            Items.CollectionChanged += (s, e) => Regenerate();
        }

        public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();

        public IEnumerable ItemsSource {
            get { return itemsSource; }
            set {
                if (itemsSource is INotifyCollectionChanged old) old.CollectionChanged -= OnSourceChanged;
                itemsSource = value;
                if (itemsSource is INotifyCollectionChanged now) now.CollectionChanged += OnSourceChanged;
                Regenerate();
            }
        }

        public DataTemplate ItemTemplate {
            get { return itemTemplate; }
            set {
                itemTemplate = value;
                Regenerate();
            }
        }

        internal List<object> View {
            get { return (itemsSource ?? Items).Cast<object>().ToList(); }
        }

        internal override IEnumerable<UIElement> LogicalChildren {
            get { return base.LogicalChildren.Concat(Containers); }
        }

        private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e) {
            Regenerate();
        }

        private void Regenerate() {
            Containers.Clear();
            foreach (object item in View) {
                var container = item as UIElement ?? ItemTemplate?.LoadContent() ?? new TextBlock { Text = item?.ToString() };
                container.Parent = this;
                Containers.Add(container);
                if (!(item is UIElement)) ((FrameworkElement)container).DataContext = item;
            }
        }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    /// <summary>
    /// This stub carries no AddedItems or RemovedItems, unlike Silverlight's
    /// SelectionChangedEventArgs, which lists the items that were selected and unselected.
    /// </summary>
    public class SelectionChangedEventArgs : RoutedEventArgs {
    }

    public class ListBox : Selector {
    }
}

namespace System.Windows.Controls.Primitives {
    public class ButtonBase : ContentControl {
        public event RoutedEventHandler Click;

        internal virtual void RaiseClick() {
            Click?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class Selector : ItemsControl {
        private int selectedIndex = -1;

        public event SelectionChangedEventHandler SelectionChanged;

        public int SelectedIndex {
            get { return selectedIndex; }
            set {
                if (value == selectedIndex) return;
                selectedIndex = value;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
            }
        }

        public object SelectedItem {
            get {
                var view = View;
                return selectedIndex >= 0 && selectedIndex < view.Count ? view[selectedIndex] : null;
            }
        }
    }

    public class Popup : FrameworkElement {
        private UIElement child;

        public bool IsOpen { get; set; }

        public UIElement Child {
            get { return child; }
            set {
                child = value;
                child.Parent = this;
            }
        }

        internal override IEnumerable<UIElement> LogicalChildren {
            get { return IsOpen ? base.LogicalChildren.Append(child) : base.LogicalChildren; }
        }

        internal override string Describe() {
            return IsOpen ? "open" : null;
        }
    }
}

namespace System.Windows.Shapes {
    public class Rectangle : FrameworkElement {
        internal override string Describe() {
            return double.IsNaN(Width) ? null : "width " + Width;
        }
    }
}

namespace System.Windows.Media {
    public class Brush {
    }

    public class ImageBrush : Brush {
        public ImageSource ImageSource { get; set; }
    }

    public class ImageSource {
    }
}

namespace System.Windows.Media.Imaging {
    public class BitmapSource : ImageSource {
        internal SKBitmap Bitmap;

        /// Reads and decodes the picture at once, so the stream may be closed afterwards.
        public void SetSource(Stream streamSource) {
            Bitmap = Decode(streamSource);
        }

        /// Reads the stream to its end (SkiaSharp would close it) and decodes the picture.
        internal static SKBitmap Decode(Stream source) {
            var data = new MemoryStream();
            source.CopyTo(data);
            return SKBitmap.Decode(data.ToArray()) ?? throw new InvalidOperationException("Not a picture");
        }

        public override string ToString() {
            return "picture " + Bitmap.Width + "x" + Bitmap.Height;
        }
    }

    public class BitmapImage : BitmapSource {
        public BitmapImage() {
        }

        /// <summary>
        /// This stub loads nothing from the URI, so Bitmap stays null, unlike Silverlight's
        /// BitmapImage, which loads the picture the URI names.
        /// </summary>
        public BitmapImage(Uri uriSource) {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }

        public override string ToString() {
            return UriSource != null ? UriSource.OriginalString : base.ToString();
        }
    }

    public class WriteableBitmap : BitmapSource {
        /// <summary>
        /// The only constructor in this stub is internal and takes a SkiaSharp bitmap, and there is
        /// no Pixels array; Silverlight's WriteableBitmap is built from a pixel size or from
        /// another BitmapSource and exposes its pixels.
        /// </summary>
        internal WriteableBitmap(SKBitmap bitmap) {
            Bitmap = bitmap;
        }
    }

    public static class Extensions {
        /// Resizes the bitmap to the given size and writes it as a JPEG.
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality) {
            using (var resized = bitmap.Bitmap.Resize(new SKImageInfo(targetWidth, targetHeight), new SKSamplingOptions(SKFilterMode.Linear))) {
                resized.Encode(targetStream, SKEncodedImageFormat.Jpeg, quality);
            }
        }
    }
}
