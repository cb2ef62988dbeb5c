// Stand-in for the phone itself (the host, a device): starts the app as the phone does, keeps the
// phone's clock, microphone input, speaker, Start tiles and isolated storage, and lets a person
// tap, type and press back by typed commands, showing the screen as text.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.Audio;

namespace PhoneHost {
    public class Phone {
        private readonly Assembly app;

        /// The phone the app runs on: a new one is the current phone.
        public Phone(Assembly app, TextReader input, TextWriter output) {
            this.app = app;
            Input = input;
            Output = output;
            Current = this;
        }

        public static Phone Current { get; private set; }
        /// Where the phone reads the answers to its questions (message boxes, the photo chooser).
        public TextReader Input { get; set; }
        public TextWriter Output { get; set; }
        /// What the microphone hears (raw 16 kHz 16-bit mono PCM), and where the speaker plays.
        public Stream MicInput { get; set; }
        public Stream Speaker { get; set; }
        public TimeSpan Now { get; private set; }
        public bool Closed { get; private set; } = true;
        internal List<DispatcherTimer> Timers = new List<DispatcherTimer>();
        internal List<ShellTile> Tiles = new List<ShellTile>();
        internal PhoneApplicationFrame Frame;

        public PhoneApplicationPage Page {
            get { return (PhoneApplicationPage)Frame.Content; }
        }

        /// A newly installed app: empty isolated storage.
        public static void Fresh() {
            IsolatedStorageFile.GetUserStoreForApplication().Remove();
        }

        /// Starts the app at the page of its manifest, or at the page a tile opens.
        public void Start(Uri page = null) {
            Current = this;
            Timers.Clear();
            IsolatedStorageSettings.Reset();
            Microphone.Reset();
            DynamicSoundEffectInstance.Instances.Clear();
            PhoneApplicationService.Current = null;
            Closed = false;
            Activator.CreateInstance(app.GetTypes().Single(t => t.IsSubclassOf(typeof(Application))));
            PhoneApplicationService.Current?.RaiseLaunching();
            if (page == null) {
                using (var manifest = app.GetManifestResourceStream("WMAppManifest.xml")) {
                    var task = XDocument.Load(manifest).Descendants().First(e => e.Name.LocalName == "DefaultTask");
                    page = new Uri("/" + (string)task.Attribute("NavigationPage"), UriKind.Relative);
                }
            }
            Frame.Service.Navigate(page);
        }

        /// The app closes: Closing is raised and the settings are saved.
        public void Close() {
            if (Closed) return;
            PhoneApplicationService.Current?.RaiseClosing();
            IsolatedStorageSettings.ApplicationSettings.Save();
            Timers.Clear();
            Closed = true;
        }

        public string Ask(string question) {
            Output.WriteLine("? " + question);
            return Input.ReadLine()?.Trim();
        }

        /// Runs one command line and returns the screen after it.
        public string Run(string line) {
            string[] words = line.Trim().Split(' ');
            string rest = words.Length > 1 ? line.Trim().Substring(words[0].Length + 1) : "";
            try {
                switch (words[0]) {
                    case "tap": Tap(words[1], words.Length > 2 ? int.Parse(words[2]) : (int?)null); break;
                    case "hold": Hold(words[1], int.Parse(words[2]), string.Join(" ", words.Skip(3))); break;
                    case "type": Type(words[1], rest.Substring(words[1].Length).TrimStart()); break;
                    case "appbar": AppBar(rest); break;
                    case "back": Back(); break;
                    case "wait": Wait(double.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture)); break;
                    case "tiles": return TilesText();
                    case "tile": OpenTile(int.Parse(words[1])); break;
                    case "show": break;
                    default: throw new ArgumentException("Unknown command: " + words[0]);
                }
            } catch (Exception ex) when (!(ex is ArgumentException) && !Closed && Application.Current.RaiseUnhandledException()) {
            }
            return Show();
        }

        private UIElement Find(string name) {
            var element = Page.FindName(name) as UIElement ?? throw new ArgumentException("No element " + name);
            for (var e = element; e != null; e = e.Parent) {
                if (e.Visibility != Visibility.Visible || e.Parent is Popup popup && !popup.IsOpen) throw new ArgumentException(name + " is not on the screen");
            }
            return element;
        }

        /// A button's Click, a hyperlink's NavigateUri, a check box's toggle, else Tap; with an
        /// index, that item of a list is selected or that child of a panel is tapped.
        public void Tap(string name, int? index = null) {
            var element = Find(name);
            if (!element.IsHitTestVisible) return;
            if (index != null && element is Selector selector) selector.SelectedIndex = index.Value;
            else if (index != null) ((Panel)element).Children[index.Value].RaiseTap();
            else if (element is ButtonBase button) button.RaiseClick();
            else element.RaiseTap();
        }

        /// The context menu item HEADER of item (or child) I.
        public void Hold(string name, int index, string header) {
            var element = Find(name);
            var target = element is ItemsControl items ? items.Containers[index] : ((Panel)element).Children[index];
            var menu = Descendants(target).Select(e => e.AttachedMenu).First(m => m != null);
            menu.Items.OfType<MenuItem>().Single(m => (string)m.Header == header).RaiseClick();
        }

        public void Type(string name, string text) {
            ((TextBox)Find(name)).Text = text;
        }

        public void AppBar(string text) {
            var bar = Page.ApplicationBar;
            var item = bar == null || !bar.IsVisible ? null : bar.Buttons.Concat(bar.MenuItems).Cast<ApplicationBarMenuItem>().FirstOrDefault(i => i.Text == text);
            if (item == null || !item.IsEnabled) throw new ArgumentException("No application bar item " + text);
            item.RaiseClick();
        }

        /// The hardware back key: the page may cancel it; on the first page the app closes.
        public void Back() {
            var args = new CancelEventArgs();
            Page.OnBackKeyPress(args);
            if (args.Cancel) return;
            if (Page.NavigationService.CanGoBack) Page.NavigationService.GoBack();
            else Close();
        }

        /// Advances the phone's clock, firing the timers' ticks that fall due, in order.
        public void Wait(double seconds) {
            TimeSpan end = Now + TimeSpan.FromSeconds(seconds);
            while (!Closed) {
                var next = Timers.OrderBy(t => t.Due).FirstOrDefault();
                if (next == null || next.Due > end) break;
                Now = next.Due;
                next.Due += next.Interval;
                next.RaiseTick();
            }
            Now = end;
        }

        public string TilesText() {
            var text = new StringBuilder();
            for (int i = 0; i < Tiles.Count; i++) {
                var data = (StandardTileData)Tiles[i].Data;
                text.AppendLine("[" + i + "] " + data.Title + " | " + data.BackContent + " | " + data.BackgroundImage + " -> " + Tiles[i].NavigationUri);
            }
            return text.ToString();
        }

        /// Opening a tile starts the app anew at its page, with no back stack.
        public void OpenTile(int index) {
            Close();
            Start(Tiles[index].NavigationUri);
        }

        private static IEnumerable<UIElement> Descendants(UIElement element) {
            return new[] { element }.Concat(element.LogicalChildren.SelectMany(Descendants));
        }

        /// The screen as text: the page's class, then each element that has a name or shows
        /// something, and the application bar.
        public string Show() {
            if (Closed) return "(the app is closed)\n";
            var screen = new StringBuilder("== " + Page.GetType().FullName + " ==\n");
            if (PhoneApplicationService.Current?.ApplicationIdleDetectionMode == IdleDetectionMode.Disabled) {
                screen.AppendLine("(idle detection off)");
            }
            Render(Page, screen, "");
            var bar = Page.ApplicationBar;
            if (bar != null && bar.IsVisible) {
                screen.AppendLine("appbar: " + string.Join(" | ", bar.Buttons.Concat(bar.MenuItems).Cast<ApplicationBarMenuItem>()
                    .Select(i => i.Text + (i.IsEnabled ? "" : " (disabled)"))));
            }
            return screen.ToString();
        }

        private static void Render(UIElement element, StringBuilder screen, string indent) {
            if (element.Visibility != Visibility.Visible || element is ContextMenu) return;
            string name = (element as FrameworkElement)?.Name;
            string text = element.Describe();
            if (name != null || text != null) {
                screen.AppendLine(indent + (name ?? element.GetType().Name) + (text == null ? "" : ": " + text));
                indent += "  ";
            }
            if (element is ItemsControl items) {
                for (int i = 0; i < items.Containers.Count; i++) {
                    bool selected = element is Selector selector && selector.SelectedIndex == i;
                    screen.AppendLine(indent + i + (selected ? "* " : ": ") + string.Join(" | ", Descendants(items.Containers[i])
                        .Where(e => !(e is ContextMenu)).Select(e => e.Describe()).Where(t => t != null)));
                }
                return;
            }
            foreach (var child in element.LogicalChildren) Render(child, screen, indent);
        }
    }
}
