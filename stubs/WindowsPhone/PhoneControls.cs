// Stand-in for the phone platform: pages, the frame and navigation (Microsoft.Phone.Controls,
// System.Windows.Navigation) and the phone toolkit's HubTile, ContextMenu, MenuItem,
// ContextMenuService, WrapPanel, ListPicker and TransitionFrame.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace System.Windows.Navigation {
    /// <summary>
    /// This stub has only New and Back, while the platform's enumeration also has Forward and
    /// Refresh.
    /// </summary>
    public enum NavigationMode { New, Back }

    /// <summary>
    /// This stub carries only the mode, while the platform's arguments also give the target Uri and
    /// the page as Content.
    /// </summary>
    public class NavigationEventArgs : EventArgs {
        internal NavigationEventArgs(NavigationMode mode) {
            NavigationMode = mode;
        }

        public NavigationMode NavigationMode { get; private set; }
    }

    public class NavigationFailedEventArgs : EventArgs {
        internal NavigationFailedEventArgs(Exception ex) {
            Exception = ex;
        }

        public Exception Exception { get; private set; }
        public bool Handled { get; set; }
    }

    public sealed class NavigationContext {
        internal NavigationContext(IDictionary<string, string> query) {
            QueryString = query;
        }

        public IDictionary<string, string> QueryString { get; private set; }
    }

    /// Goes to the page whose view the URI names, and back to the same page objects.
    public sealed class NavigationService {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;
        private readonly Stack<Microsoft.Phone.Controls.PhoneApplicationPage> backStack = new Stack<Microsoft.Phone.Controls.PhoneApplicationPage>();

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) {
            this.frame = frame;
        }

        public bool CanGoBack {
            get { return backStack.Count > 0; }
        }

        /// <summary>
        /// This stub navigates at once, before returning, while the phone's Navigate only starts
        /// the navigation and raises the page events later.
        /// </summary>
        public bool Navigate(Uri source) {
            string[] parts = source.OriginalString.Split('?');
            string type = Xaml.ClassOf(Application.Current.GetType().Assembly, parts[0].TrimStart('/'));
            if (type == null) {
                var failed = new NavigationFailedEventArgs(new InvalidOperationException("No page " + parts[0]));
                frame.RaiseNavigationFailed(failed);
                if (!failed.Handled) throw failed.Exception;
                return false;
            }
            var page = (Microsoft.Phone.Controls.PhoneApplicationPage)Activator.CreateInstance(Application.Current.GetType().Assembly.GetType(type));
            page.NavigationService = this;
            page.NavigationContext = new NavigationContext(parts.Length < 2 ? new Dictionary<string, string>()
                : parts[1].Split('&').Select(p => p.Split('=')).ToDictionary(p => Uri.UnescapeDataString(p[0]), p => Uri.UnescapeDataString(p.Length > 1 ? p[1] : "")));
            var current = frame.Content as Microsoft.Phone.Controls.PhoneApplicationPage;
            if (current != null) {
                current.OnNavigatedFrom(new NavigationEventArgs(NavigationMode.New));
                backStack.Push(current);
            }
            frame.Show(page, NavigationMode.New);
            return true;
        }

        public void GoBack() {
            var current = (Microsoft.Phone.Controls.PhoneApplicationPage)frame.Content;
            var page = backStack.Pop();
            current.OnNavigatedFrom(new NavigationEventArgs(NavigationMode.Back));
            frame.Show(page, NavigationMode.Back);
        }
    }
}

namespace Microsoft.Phone.Controls {
    public class PhoneApplicationPage : UserControl {
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }
        public ApplicationBar ApplicationBar { get; set; }

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e) {
        }

        protected internal virtual void OnNavigatedFrom(NavigationEventArgs e) {
        }

        protected internal virtual void OnBackKeyPress(CancelEventArgs e) {
        }
    }

    public class PhoneApplicationFrame : ContentControl {
        public PhoneApplicationFrame() {
            Service = new NavigationService(this);
            PhoneHost.Phone.Current.Frame = this;
        }

        internal NavigationService Service { get; private set; }
        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        internal void Show(PhoneApplicationPage page, NavigationMode mode) {
            Content = page;
            var args = new NavigationEventArgs(mode);
            Navigated?.Invoke(this, args);
            page.OnNavigatedTo(args);
        }

        internal void RaiseNavigationFailed(NavigationFailedEventArgs e) {
            NavigationFailed?.Invoke(this, e);
        }
    }

    public class TransitionFrame : PhoneApplicationFrame {
    }

    public class WrapPanel : Panel {
    }

    public class ListPicker : Selector {
    }

    public class HubTile : Control {
        public string Title { get; set; }
        public string Message { get; set; }
        public ImageSource Source { get; set; }

        internal override string Describe() {
            return "[" + ((Panel)Parent).Children.IndexOf(this) + "] " + Title + " | " + Message + (Source == null ? "" : " | image " + Source);
        }
    }

    public class ContextMenu : ItemsControl {
        public bool IsZoomEnabled { get; set; } = true;
    }

    public class MenuItem : ButtonBase {
        public object Header { get; set; }
        public object CommandParameter { get; set; }
    }

    public static class ContextMenuService {
        public static void SetContextMenu(UIElement element, ContextMenu value) {
            element.AttachedMenu = value;
            value.Parent = element;
        }
    }
}
