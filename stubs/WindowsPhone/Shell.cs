// Stand-in for the phone platform: the application bar, Start tiles, the app's lifetime service
// (Microsoft.Phone.Shell), the launchers and choosers (Microsoft.Phone.Tasks) and PictureDecoder
// (Microsoft.Phone, decoding with SkiaSharp). The phone in PhoneHost keeps the tiles and answers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using SkiaSharp;

namespace Microsoft.Phone.Shell {
    public enum ApplicationBarMode { Default, Minimized }

    public class ApplicationBar {
        public double Opacity { get; set; } = 1;
        public ApplicationBarMode Mode { get; set; }
        public bool IsVisible { get; set; } = true;
        public List<object> Buttons { get; } = new List<object>();
        public List<object> MenuItems { get; } = new List<object>();
    }

    public class ApplicationBarMenuItem {
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;
        public event EventHandler Click;

        internal void RaiseClick() {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem {
        // The icon is presentation only; the phone's screen shows the button's text.
        public ApplicationBarIconButton(Uri iconUri) {
        }
    }

    public abstract class ShellTileData {
        public string Title { get; set; }
        public Uri BackgroundImage { get; set; }
    }

    public class StandardTileData : ShellTileData {
        public int? Count { get; set; }
        public string BackTitle { get; set; }
        public string BackContent { get; set; }
    }

    /// A tile pinned to the phone's Start screen; the phone lists and opens them.
    public sealed class ShellTile {
        private ShellTile(Uri navigationUri, ShellTileData data) {
            NavigationUri = navigationUri;
            Data = data;
        }

        internal ShellTileData Data { get; private set; }
        public Uri NavigationUri { get; private set; }

        public static IEnumerable<ShellTile> ActiveTiles {
            // Only tiles made by Create are listed; the platform's list also starts with the
            // application's own tile.
            get { return PhoneHost.Phone.Current.Tiles.ToList(); }
        }

        public static void Create(Uri navigationUri, ShellTileData initialData) {
            // A second tile with the same navigation address is simply added here, where the
            // platform throws InvalidOperationException.
            PhoneHost.Phone.Current.Tiles.Add(new ShellTile(navigationUri, initialData));
        }

        public void Delete() {
            PhoneHost.Phone.Current.Tiles.Remove(this);
        }
    }

    public enum IdleDetectionMode { Enabled, Disabled }

    public class LaunchingEventArgs : EventArgs {
    }

    public class ActivatedEventArgs : EventArgs {
    }

    public class DeactivatedEventArgs : EventArgs {
    }

    public class ClosingEventArgs : EventArgs {
    }

    public class PhoneApplicationService {
        public PhoneApplicationService() {
            Current = this;
        }

        public static PhoneApplicationService Current { get; internal set; }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public IdleDetectionMode ApplicationIdleDetectionMode { get; set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        internal void RaiseLaunching() {
            Launching?.Invoke(this, new LaunchingEventArgs());
        }

        internal void RaiseActivated() {
            Activated?.Invoke(this, new ActivatedEventArgs());
        }

        internal void RaiseDeactivated() {
            Deactivated?.Invoke(this, new DeactivatedEventArgs());
        }

        internal void RaiseClosing() {
            Closing?.Invoke(this, new ClosingEventArgs());
        }
    }
}

namespace Microsoft.Phone.Tasks {
    public enum TaskResult { None, OK, Cancel }

    public class PhotoResult : EventArgs {
        internal PhotoResult(TaskResult result, Stream photo) {
            TaskResult = result;
            ChosenPhoto = photo;
        }

        public TaskResult TaskResult { get; private set; }
        public Stream ChosenPhoto { get; private set; }
    }

    /// The phone asks for a photo's file path (or cancel) and hands the photo back; the app is
    /// deactivated while the chooser is open.
    public class PhotoChooserTask {
        public int PixelWidth { get; set; }
        public int PixelHeight { get; set; }
        public bool ShowCamera { get; set; }
        public event EventHandler<PhotoResult> Completed;

        /// <summary>
        /// Completed runs before Show returns, PixelWidth and PixelHeight do not crop the photo,
        /// and ShowCamera is ignored; on the platform, Show returns at once and the chooser reports
        /// later.
        /// </summary>
        public void Show() {
            Shell.PhoneApplicationService.Current?.RaiseDeactivated();
            string answer = PhoneHost.Phone.Current.Ask("Choose a photo: its file path (or cancel)");
            Shell.PhoneApplicationService.Current?.RaiseActivated();
            Completed?.Invoke(this, answer == "cancel" || answer == null
                ? new PhotoResult(TaskResult.Cancel, null)
                : new PhotoResult(TaskResult.OK, new MemoryStream(File.ReadAllBytes(answer))));
        }
    }

    public class EmailComposeTask {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }

        public void Show() {
            PhoneHost.Phone.Current.Output.WriteLine("[email] To: " + To + " | Subject: " + Subject + " | Body: " + Body);
        }
    }

    public class WebBrowserTask {
        public Uri Uri { get; set; }

        public void Show() {
            PhoneHost.Phone.Current.Output.WriteLine("[browser] " + Uri);
        }
    }
}

namespace Microsoft.Phone {
    public static class PictureDecoder {
        public static WriteableBitmap DecodeJpeg(Stream source) {
            return new WriteableBitmap(BitmapSource.Decode(source));
        }

        /// Decodes the picture and scales it down to fit within the given size.
        public static WriteableBitmap DecodeJpeg(Stream source, int maxPixelWidth, int maxPixelHeight) {
            using (var full = BitmapSource.Decode(source)) {
                double scale = Math.Min(1, Math.Min((double)maxPixelWidth / full.Width, (double)maxPixelHeight / full.Height));
                var size = new SKImageInfo(Math.Max(1, (int)(full.Width * scale)), Math.Max(1, (int)(full.Height * scale)));
                return new WriteableBitmap(full.Resize(size, new SKSamplingOptions(SKFilterMode.Linear)));
            }
        }
    }
}
