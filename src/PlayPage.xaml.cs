/*
 * A phone page that plays one stored voice note, chosen by the VoiceId value in the navigation
 * query string. OnNavigatedTo finds the note in App.VM.ItemsVoice. Tapping the play image starts a
 * DynamicSoundEffectInstance, and each BufferNeeded event feeds it the next raw audio chunk read
 * from isolated storage by FillBuffer. The page fields playback, allsize, IsEnd and tsPlay are
 * shared by the tap handler, the buffer handler and the delete item; a null playback means nothing
 * has started. Menu items pin a start tile, open the details page, or delete the note with its
 * files and tile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using VoiceNotes;
using VoiceNotes.Model;
using System.IO.IsolatedStorage;
using System.IO;
using System.Windows.Threading;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Phone.Shell;

namespace VoiceNotes
{
    public partial class PlayPage : PhoneApplicationPage
    {
        /// <summary>
        /// Byte offset in the audio file where the next chunk starts; it is reset to 0 on each
        /// fresh start.
        /// </summary>
        long allsize;
        /// <summary>
        /// FillBuffer sets this after submitting the last chunk; the next BufferNeeded event then
        /// ends playback.
        /// </summary>
        bool IsEnd;

        /// <summary>
        /// Multiplier for the progress width; it stays 1 in this page.
        /// </summary>
        double offset = 1;
        /// <summary>
        /// Elapsed time shown during playback, advanced one second per buffer request and reset
        /// only when playback ends.
        /// </summary>
        TimeSpan tsPlay = new TimeSpan(0, 0, 0);
        Voice mv;
        DynamicSoundEffectInstance playback;
        IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
        public PlayPage()
        {
            InitializeComponent();

            // 应用程序栏
            this.ApplicationBar = new ApplicationBar();
            this.ApplicationBar.Opacity = 0.99;
            this.ApplicationBar.Mode = ApplicationBarMode.Default;
            ApplicationBarMenuItem pin = new ApplicationBarMenuItem();
            pin.Text = "固定到主屏幕";
            pin.Click += (sender, e) =>
            {
                // Tiles are matched by the VoiceId at the end of their URI, so VoiceId=1 does not
                // match a tile for VoiceId=12.
                ShellTile tile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().EndsWith("VoiceId=" + mv.VoiceId));
                // A tile is created only when none matches, so pinning a second time does nothing.
                if (tile == null)
                {
                    StandardTileData newTileData = new StandardTileData();
                    if (mv.LinkPic == null)
                    {
                        newTileData.BackgroundImage = new Uri("/Images/default_note_" + App.Theme + ".png", UriKind.Relative);
                    }
                    else
                    {
                        // Tile backgrounds from isolated storage must be read from
                        // Shared/ShellContent through an isostore: URI.
                        newTileData.BackgroundImage = new Uri("isostore:/Shared/ShellContent/" + mv.LinkPic);
                    }
                    newTileData.Title = mv.Title;
                    newTileData.Count = 0;
                    newTileData.BackTitle = mv.Title;
                    // The back of the tile shows the remarks, or the modify time when there are
                    // none.
                    newTileData.BackContent = mv.Remarks == null ? mv.ModifyTime.ToString() : mv.Remarks;
                    //素材要添加到IsolatedStorage 
                    ShellTile.Create(new Uri("/PlayPage.xaml" + "?VoiceId=" + mv.VoiceId, UriKind.Relative), newTileData);
                }
            };
            this.ApplicationBar.MenuItems.Add(pin);
            ApplicationBarMenuItem EditInfo = new ApplicationBarMenuItem();
            EditInfo.Text = "编辑详细信息";
            EditInfo.Click += (sender, e) =>
            {
                this.NavigationService.Navigate(new Uri("/Details.xaml" + "?VoiceId=" + mv.VoiceId, UriKind.Relative));
            };
            this.ApplicationBar.MenuItems.Add(EditInfo);
            ApplicationBarMenuItem del = new ApplicationBarMenuItem();
            del.Text = "删除";
            del.Click += (sender, e) =>
            {
                // MessageBox.Show blocks until the user picks a button.
                MessageBoxResult result = MessageBox.Show("你确定要删除这个记事吗?", "删除", MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.OK)
                {
                    ShellTile tile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().EndsWith("VoiceId=" + mv.VoiceId));
                    if (tile != null)
                    {
                        tile.Delete();
                    }
                    // Playback is stopped first, so no later buffer request reads the deleted file.
                    if (playback != null)
                    {
                        playback.Stop();
                        playback.BufferNeeded -= new EventHandler<EventArgs>(OnPlaybackBufferNeeded);
                        playback = null;
                    }
                    // The audio file is deleted first, then the picture; each is checked for
                    // existence so a missing file is skipped.
                    using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (userStore.FileExists(mv.SavePath))
                        {
                            userStore.DeleteFile(mv.SavePath);
                        }
                        // The picture lives in Shared/ShellContent, where the thumbnail converter
                        // reads it.
                        if (mv.LinkPic != null)
                            if (userStore.FileExists("Shared\\ShellContent\\" + mv.LinkPic))
                            {
                                userStore.DeleteFile("Shared\\ShellContent\\" + mv.LinkPic);
                            }
                    }

                    // The note is removed from the view model and then the change is saved.
                    App.VM.Del(mv);
                    App.VM.SaveChangesToDB();
                    // A page opened from a tile may have no back stack; it then hides the play
                    // button and menu so nothing acts on the deleted note.
                    if (NavigationService.CanGoBack)
                    {
                        NavigationService.GoBack();
                    }
                    else
                    {
                        imgPlay.Visibility = Visibility.Collapsed;
                        this.ApplicationBar.IsVisible = false;
                    }
                }
            };
            this.ApplicationBar.MenuItems.Add(del);
        }
        // 当导航到此页面时执行
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            if (NavigationContext.QueryString.ContainsKey("VoiceId"))
            {
                // int.Parse throws on a non-numeric VoiceId; the lookup searches the in-memory
                // list, not the database.
                mv = App.VM.ItemsVoice.Where(x => x.VoiceId == int.Parse(NavigationContext.QueryString["VoiceId"])).FirstOrDefault();
                if (mv != null)
                {
                    FormatData fmat = new FormatData();
                    // For example, a PlayLength of 125 shows as 00:02:05.
                    tbEnd.Text = fmat.FTime(new TimeSpan(0, 0, mv.PlayLength));
                    tbTitle.Text = mv.Title;
                    tbRemarks.Text = mv.Remarks;
                }
                else
                {
                    // Without a note, the play image ignores taps, so the tap handler never runs
                    // with a null note.
                    this.imgPlay.IsHitTestVisible = false;
                }
            }
            else
            {
                this.imgPlay.IsHitTestVisible = false;
            }

            base.OnNavigatedTo(e);
        }

        private void imgPlay_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (playback == null)
            {
                allsize = 0;
                IsEnd = false;

                // The file's raw bytes are played as 16-bit mono PCM at the default microphone's
                // sample rate.
                playback = new DynamicSoundEffectInstance(Microphone.Default.SampleRate, AudioChannels.Mono);
                playback.BufferNeeded += new EventHandler<EventArgs>(OnPlaybackBufferNeeded);
                if (settings.Contains("AutoVoice") && (bool)settings["AutoVoice"])
                {
                    playback.Volume = 1f;
                }
                else
                {
                    playback.Volume = 0.85f;
                }
                // Playing with no queued buffers raises BufferNeeded, which starts the chain of
                // FillBuffer reads.
                playback.Play();


                tbTip.Text = "点击暂停";
                this.imgPlay.Source = new BitmapImage { UriSource = new Uri("/Images/playback_pause.png", UriKind.Relative) };
                // Moving the note to index 0 with a new ModifyTime puts the most recently played
                // note first, and the save persists the new time.
                App.VM.ItemsVoice.Remove(mv);
                mv.ModifyTime = DateTime.Now;
                App.VM.ItemsVoice.Insert(0, mv);
                App.VM.SaveChangesToDB();
            }
            else if (playback.State == Microsoft.Xna.Framework.Audio.SoundState.Playing)
            {
                playback.Pause();
                tbTip.Text = "点击播放";
                this.imgPlay.Source = new BitmapImage { UriSource = new Uri("/Images/playback_play.png", UriKind.Relative) };
            }
            else if (playback.State == Microsoft.Xna.Framework.Audio.SoundState.Paused)
            {
                playback.Resume();
                tbTip.Text = "点击暂停";
                this.imgPlay.Source = new BitmapImage { UriSource = new Uri("/Images/playback_pause.png", UriKind.Relative) };
            }
        }
        private void OnPlaybackBufferNeeded(object sender, EventArgs args)
        {
            // One event counts as one second, which matches a 32000-byte chunk when the rate is
            // 16000 two-byte samples per second.
            tsPlay += new TimeSpan(0, 0, 1);
            tbStart.Text = new FormatData().FTime(tsPlay);
            // For example, 30 of 120 seconds gives 30 / 120 * 300 = 75 units of width.
            rlPlayLen.Width = tsPlay.TotalSeconds * offset / mv.PlayLength * 300d;
            // The end is handled one event after the final chunk was queued: unhooking and nulling
            // playback makes the next tap start again from offset 0.
            if (this.IsEnd)
            {
                playback.Stop();
                playback.BufferNeeded -= new EventHandler<EventArgs>(OnPlaybackBufferNeeded);
                playback = null;
                rlPlayLen.Width = 0f;
                tbStart.Text = "00:00:00";
                tbTip.Text = "点击播放";
                tsPlay = new TimeSpan(0, 0, 0);
                this.imgPlay.Source = new BitmapImage { UriSource = new Uri("/Images/playback_play.png", UriKind.Relative) };
            }
            else
            {
                FillBuffer();
            }
        }
        private void FillBuffer()
        {
            using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // The file is reopened on every request and positioned at the saved offset.
                using (IsolatedStorageFileStream isoFileStream = userStore.OpenFile(mv.SavePath, FileMode.Open, FileAccess.Read))
                {
                    isoFileStream.Position = allsize;
                    // A full chunk is read only when more than 32000 bytes remain. For a
                    // 70000-byte file, the reads cover 0 to 32000 and 32000 to 64000, and the last
                    // 6000 bytes go through the final-chunk branch.
                    if (isoFileStream.Length > isoFileStream.Position + 32000)
                    {
                        BinaryReader binReader = new BinaryReader(isoFileStream);
                        byte[] buffer = binReader.ReadBytes(32000);
                        playback.SubmitBuffer(buffer);
                        allsize += 32000;

                    }
                    else
                    {
                        // Exactly 32000 remaining bytes also land here as the final chunk; an
                        // empty file goes to the last branch and ends without submitting audio.
                        if (isoFileStream.Length > 0 && isoFileStream.Length <= isoFileStream.Position + 32000)
                        {
                            BinaryReader binReader = new BinaryReader(isoFileStream);
                            byte[] buffer = new byte[isoFileStream.Length - isoFileStream.Position];
                            buffer = binReader.ReadBytes(buffer.Length);
                            playback.SubmitBuffer(buffer);
                            allsize += isoFileStream.Length - isoFileStream.Position;
                            IsEnd = true;
                            isoFileStream.Dispose();
                            userStore.Dispose();
                        }
                        else
                        {
                            IsEnd = true;
                            isoFileStream.Dispose();
                            userStore.Dispose();
                        }
                    }
                }
            }
        }


    }
}
