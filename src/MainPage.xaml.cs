/*
 * Records voice notes from the default microphone and shows the six most recently modified notes
 * as tiles. Starting a recording clears the buffer list and opens the popup. Each one-second
 * BufferReady event then appends a buffer and advances the shown length. Pause and resume stop and
 * restart the microphone but keep what was already collected. StopRecording writes all buffers to
 * a new Voice's file, names and saves it through App.VM, raises the SumVN counter in application
 * settings and rebuilds the tiles. Each tile carries its Voice as DataContext, with a context menu
 * to pin it to Start, edit its details, or delete the note along with its audio, picture and
 * pinned tile.
 */
using System;
using System.Windows;
using Microsoft.Phone.Controls;
using System.IO.IsolatedStorage;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Shell;
using VoiceNotes.Model;
using System.IO;
using Microsoft.Xna.Framework.Audio;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Linq;

namespace VoiceNotes {
    public partial class MainPage : PhoneApplicationPage {
        #region ivar & construct
        /// <summary>
        /// Persisted key-value store: this page reads UnderVoice and Title and owns the SumVN
        /// counter.
        /// </summary>
        private IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
        private Microphone microphone = Microphone.Default;
        /// <summary>
        /// Holds one byte array per one-second microphone buffer, in capture order; the arrays are
        /// concatenated unchanged into the saved file.
        /// </summary>
        private List<byte[]> memoBufferCollection = new List<byte[]>();
        /// <summary>
        /// Recorded length, advanced one second per buffer rather than read from a clock, so time
        /// spent paused adds nothing.
        /// </summary>
        private TimeSpan tsLen;

        /// Constructor

        public MainPage() {
            InitializeComponent();
            this.imgNotes.Source = new BitmapImage() { UriSource = new Uri("/Images/view_all_" + App.Theme + ".png", UriKind.Relative) };
            // SumVN is the number used in the next note's title. It starts at 1 the first time the
            // page is built and is kept across launches.
            if (!settings.Contains("SumVN")) {
                settings.Add("SumVN", 1);
            }
            // With one-second buffers, each BufferReady event stands for exactly one second of
            // audio, which is what OnMicrophoneBufferReady assumes when it adds a second to tsLen.
            microphone.BufferDuration = TimeSpan.FromSeconds(1);
            microphone.BufferReady += new EventHandler<EventArgs>(OnMicrophoneBufferReady);

            // Settings and About are reached from the application bar's menu.
            ApplicationBar = new ApplicationBar();
            ApplicationBar.Opacity = 0.99;
            ApplicationBar.Mode = ApplicationBarMode.Minimized;
            ApplicationBarMenuItem miSettings = new ApplicationBarMenuItem();
            miSettings.Text = "设置";
            miSettings.Click += (s, e) => {
                this.NavigationService.Navigate(new Uri("/Settings.xaml", UriKind.Relative));
            };
            ApplicationBar.MenuItems.Add(miSettings);
            ApplicationBarMenuItem miAbout = new ApplicationBarMenuItem();
            miAbout.Text = "关于";
            miAbout.Click += (s, e) => {
                this.NavigationService.Navigate(new Uri("/About.xaml", UriKind.Relative));
            };
            ApplicationBar.MenuItems.Add(miAbout);
        }
        #endregion

        #region Page Life Cycle
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e) {
            base.OnNavigatedTo(e);
            // UnderVoice decides whether recording may continue when the screen locks: when true,
            // idle detection is turned off so the app is not suspended under the lock screen; a
            // missing key counts as false.
            if (settings.Contains("UnderVoice") && (Boolean)settings["UnderVoice"]) {
                PhoneApplicationService.Current.ApplicationIdleDetectionMode = IdleDetectionMode.Disabled;
            } else {
                PhoneApplicationService.Current.ApplicationIdleDetectionMode = IdleDetectionMode.Enabled;
            }
            // Tiles are rebuilt on every arrival, so edits or deletions made on Details or
            // PlayPage show up on return.
            ShowHubTiles();
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs args) {
            // A running recording ends only on forward navigation to another page (mode New), and
            // only when UnderVoice is off; it is then saved as a note rather than discarded.
            if (args.NavigationMode == System.Windows.Navigation.NavigationMode.New && microphone != null && microphone.State == MicrophoneState.Started) {
                if (!settings.Contains("UnderVoice") || !(Boolean)settings["UnderVoice"]) {
                    StopRecording();
                }
            }
            base.OnNavigatedFrom(args);
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e) {
            // Confirming stops and saves any running recording before the back navigation goes
            // ahead; cancelling sets e.Cancel so the page stays.
            MessageBoxResult res = MessageBox.Show("Do you want to exit this app now?", "Quit", MessageBoxButton.OKCancel);

            if (res == MessageBoxResult.OK) {
                if (microphone != null && microphone.State == MicrophoneState.Started) {
                    StopRecording();
                }
            } else {
                e.Cancel = true;
            }
        }
        #endregion

        private void ShowHubTiles() {
            wrapPanel.Children.Clear();
            int i = 0;
            // Notes are sorted newest-modified first and the loop stops after six tiles, so with
            // ten notes only the six latest appear.
            foreach (var mv in App.VM.ItemsVoice.OrderByDescending(x => x.ModifyTime)) {
                if (i >= 6) break;
                HubTile ht = new HubTile();
                ht.Margin = new Thickness(10, 10, 10, 10);
                ht.Title = mv.Title;
                ht.Message = (mv.Remarks == null) ? mv.CreateTime.ToString() : mv.Remarks;
                if (mv.LinkPic == null) {
                    ht.Source = new BitmapImage() { UriSource = new Uri("/Images/default_note_" + App.Theme + ".png", UriKind.Relative) };
                } else {
                    using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication()) {
                        // Pictures are read from Shared\ShellContent\, the folder that the pinned
                        // tile's isostore:/Shared/ShellContent/ URI also points to, so one file
                        // serves both.
                        if (file.FileExists("Shared\\ShellContent\\" + mv.LinkPic)) {
                            using (IsolatedStorageFileStream stream = file.OpenFile("Shared\\ShellContent\\" + mv.LinkPic, FileMode.Open, FileAccess.Read)) {
                                if (stream.CanRead) {
                                    BitmapImage bitmap = new BitmapImage();
                                    bitmap.SetSource(stream);
                                    ht.Source = bitmap;
                                }
                                stream.Close();
                            }
                        }
                        file.Dispose();
                    }
                }

                // The handlers below read the note back from DataContext at the moment they run.
                ht.DataContext = mv;
                ht.Tap += (object s, System.Windows.Input.GestureEventArgs e) => {
                    this.NavigationService.Navigate(new Uri("/PlayPage.xaml?VoiceId=" + (ht.DataContext as Voice).VoiceId, UriKind.Relative));
                };

                ContextMenu cm = new ContextMenu();
                cm.IsZoomEnabled = false;

                MenuItem miTp = new MenuItem();
                miTp.Header = "固定到主屏幕";
                miTp.Click += (object s, RoutedEventArgs w) => {
                    // The lookup matches the pinned tile whose URI ends with this note's id, so a
                    // note with id 1 does not match a pinned tile for id 12.
                    var tile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().EndsWith("VoiceId=" + (ht.DataContext as Voice).VoiceId));
                    // Pinning is skipped when a tile for this note already exists, so choosing the
                    // item twice still makes only one tile.
                    if (tile == null) {
                        StandardTileData newTileData = new StandardTileData();
                        if (mv.LinkPic == null) {
                            newTileData.BackgroundImage = new Uri("/Images/default_note_" + App.Theme + ".png", UriKind.Relative);
                        } else {
                            newTileData.BackgroundImage = new Uri("isostore:/Shared/ShellContent/" + (ht.DataContext as Voice).LinkPic);
                        }
                        newTileData.Title = (ht.DataContext as Voice).Title;
                        newTileData.Count = 0;
                        newTileData.BackTitle = (ht.DataContext as Voice).Title;
                        // The back of the pinned tile shows the remarks, or the modification time
                        // when there are none.
                        newTileData.BackContent = ((ht.DataContext as Voice).Remarks == null) ? (ht.DataContext as Voice).ModifyTime.ToString() : (ht.DataContext as Voice).Remarks;

                        ShellTile.Create(new Uri("/PlayPage.xaml?VoiceId=" + (ht.DataContext as Voice).VoiceId, UriKind.Relative), newTileData);
                    }
                };

                cm.Items.Add(miTp);

                MenuItem miDet = new MenuItem();
                miDet.Header = "编辑详细信息";
                miDet.Click += (object s, RoutedEventArgs w) => {
                    this.NavigationService.Navigate(new Uri("/Details.xaml?VoiceId=" + (ht.DataContext as Voice).VoiceId, UriKind.Relative));
                };
                cm.Items.Add(miDet);

                MenuItem miDel = new MenuItem();
                miDel.Header = "删除";
                miDel.Click += (object s, RoutedEventArgs w) => {
                    // On confirmation the pinned tile, the audio file and the picture are removed,
                    // then the model entry is deleted and saved, and finally this tile leaves the
                    // panel. The panel is not refilled with a seventh note until ShowHubTiles runs
                    // again.
                    MessageBoxResult res = MessageBox.Show("你确定要删除这个录音?", "删除", MessageBoxButton.OKCancel);
                    if (res == MessageBoxResult.OK) {
                        var tile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().EndsWith("VoiceId=" + (ht.DataContext as Voice).VoiceId));
                        if (tile != null) {
                            tile.Delete();
                        }

                        using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication()) {
                            if (file.FileExists((ht.DataContext as Voice).SavePath)) {
                                file.DeleteFile((ht.DataContext as Voice).SavePath);
                            }

                            // The picture lives in the Shared\ShellContent\ folder it is loaded from.
                            if ((ht.DataContext as Voice).LinkPic != null && file.FileExists("Shared\\ShellContent\\" + (ht.DataContext as Voice).LinkPic)) {
                                file.DeleteFile("Shared\\ShellContent\\" + (ht.DataContext as Voice).LinkPic);
                            }
                        }

                        var del = App.VM.ItemsVoice.Where(x => x.VoiceId == ((ht.DataContext as Voice).VoiceId)).FirstOrDefault();
                        if (del != null) App.VM.Del(del);
                        App.VM.SaveChangesToDB();
                        wrapPanel.Children.Remove(ht);
                    }
                };
                cm.Items.Add(miDel);

                ContextMenuService.SetContextMenu(ht, cm);
                wrapPanel.Children.Add(ht);

                i++;
            }
        }

        private void OnMicrophoneBufferReady(object sender, EventArgs args) {
            // Each event adds one second, matching BufferDuration; after five events tsLen is
            // 00:00:05, and the label is refreshed through FormatData.FTime.
            tsLen += new TimeSpan(0, 0, 1);
            tbTime.Text = new FormatData().FTime(tsLen);
            // Get audio data
            byte[] buffer = new byte[microphone.GetSampleSizeInBytes(microphone.BufferDuration)];
            microphone.GetData(buffer);

            // Store the audio data
            memoBufferCollection.Add(buffer);
        }

        /// <summary>
        /// Pause stops the microphone but keeps the buffers and tsLen, so resuming appends to the
        /// same recording; the button image switches between the record and pause pictures.
        /// </summary>
        private void imgPause_Tap(object sender, System.Windows.Input.GestureEventArgs e) {
            if (microphone.State == MicrophoneState.Started) {
                microphone.Stop();
                tbTips.Text = "paused";
                imgPause.Source = new BitmapImage() { UriSource = new Uri("/Images/rec.png", UriKind.Relative) };
            } else if (microphone.State == MicrophoneState.Stopped) {
                microphone.Start();
                tbTips.Text = "录音...";
                imgPause.Source = new BitmapImage() { UriSource = new Uri("/Images/pause.png", UriKind.Relative) };
            }
        }

        private void imgStop_Tap(object sender, System.Windows.Input.GestureEventArgs e) {
            StopRecording();
        }

        private void imgMicp_Tap(object sender, System.Windows.Input.GestureEventArgs e) {
            // A new recording starts only while the microphone is stopped.
            if (microphone.State == MicrophoneState.Stopped) {
                // Resetting here drops anything left over, so each note starts from an empty
                // buffer list and zero length.
                memoBufferCollection.Clear();
                tsLen = TimeSpan.Zero;
                microphone.Start();
                popup.IsOpen = true;
                tbTips.Text = "录音...";
                imgPause.Source = new BitmapImage() { UriSource = new Uri("/Images/pause.png", UriKind.Relative) };
            }
        }

        private void StopRecording() {
            microphone.Stop();
            // The collected buffers are written to the new note's SavePath in isolated storage.
            Voice mv = new Voice();
            using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication()) {
                // SavePath is used straight after construction with no assignment here. The file
                // is created and every buffer is written in order, so the stream length in bytes
                // becomes VoiceByte.
                using (IsolatedStorageFileStream stream = file.CreateFile(mv.SavePath)) {
                    foreach (byte[] buffer in memoBufferCollection) {
                        stream.Write(buffer, 0, buffer.Length);
                    }
                    mv.VoiceByte = (int)stream.Length;
                }
            }
            // The title is the settings' title, or 记录, followed by the running number SumVN.
            mv.Title = (settings.Contains("Title") ? settings["Title"].ToString() : "记录") + settings["SumVN"];
            // Whole seconds taken from the buffer count: seven buffers give 7.
            mv.PlayLength = (int)tsLen.TotalSeconds;
            App.VM.Add(mv);
            App.VM.SaveChangesToDB();
            // The counter rises only after the note is added and saved. For example, with no Title
            // setting and SumVN at 3, the note is titled 记录3 and SumVN becomes 4 for the next
            // note.
            settings["SumVN"] = (int)settings["SumVN"] + 1;

            // Clearing the state and closing the popup ready the page for the next recording;
            // ShowHubTiles then rebuilds the tiles from App.VM.
            memoBufferCollection.Clear();
            tsLen = TimeSpan.Zero;
            tbTime.Text = new FormatData().FTime(tsLen);
            tbTips.Text = "";
            popup.IsOpen = false;
            ShowHubTiles();
        }
    }
}
