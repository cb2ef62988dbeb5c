/*
 * Lists the voice notes of one tag and offers actions on each note. OnNavigatedTo reads TagId from
 * the query string, sets the heading, and refills the page's items collection from
 * App.VM.ItemsVoice. Tapping a note opens PlayPage, and the context menu's Tag value selects pin
 * to Start, open details, or delete. A delete removes the tile, the note's files, the list entry
 * and the view-model record, then saves. The items collection, bound once as the list's source, is
 * the only state the page keeps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Collections.ObjectModel;
using VoiceNotes.Model;

namespace VoiceNotes
{
    public partial class PivotMemos : PhoneApplicationPage
    {
        /// <summary>
        /// Bound once in the constructor; Clear, Add and Remove then update the list without
        /// resetting ItemsSource.
        /// </summary>
        ObservableCollection<Voice> items = new ObservableCollection<Voice>();
        public PivotMemos()
        {
            InitializeComponent();
            lstVoice.ItemsSource = items;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            IDictionary<string, string> query = NavigationContext.QueryString;
            // With no TagId, the heading and list keep whatever they held before.
            if (query.ContainsKey("TagId"))
            {
                // Looks the tag up by position, so ItemsTag must be ordered by TagId starting at
                // 1: TagId=3 reads index 2. A TagId that is not a number makes int.Parse throw.
                tbTagName.Text = App.VM.ItemsTag[int.Parse(query["TagId"]) - 1].TagName;
                // Cleared first so that coming back to the page does not add the notes twice.
                items.Clear();
                foreach (var voice in App.VM.ItemsVoice.Where(x => x.TagId == int.Parse(query["TagId"])))
                    items.Add(voice);
                
            }
            base.OnNavigatedTo(e);
        }

        private void lstVoice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Voice vo = lstVoice.SelectedItem as Voice;
            if (vo != null)
            {
                NavigationService.Navigate(new Uri("/PlayPage.xaml?VoiceId=" + vo.VoiceId, UriKind.Relative));
                // Clearing the selection lets the same note be tapped again; it raises this event
                // once more with a null item, which the check above ignores.
                lstVoice.SelectedIndex = -1;
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            var mi = sender as MenuItem;
            // CommandParameter must hold a boxed int VoiceId; if no note matches, mv is null and
            // the branches below dereference it.
            var mv = App.VM.ItemsVoice.Where(x => x.VoiceId == (int)mi.CommandParameter).FirstOrDefault();
            // Tag "1" pins, "2" opens details, "3" deletes; any other value does nothing.
            if (mi.Tag.ToString() == "1")
            {
                // The "=" in the suffix keeps ids apart: a tile for VoiceId=12 does not end with
                // "VoiceId=2".
                ShellTile tile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().EndsWith("VoiceId=" + mv.VoiceId));
                // An existing pin is left untouched, so pinning twice creates no second tile.
                if (tile == null)
                {
                    StandardTileData tileData = new StandardTileData();

                    // Tiles take local images from Shared/ShellContent in isolated storage, which
                    // is where the note's picture is expected to be.
                    if (mv.LinkPic == null)
                        tileData.BackgroundImage = new Uri("/Images/default_note_" + App.Theme + ".png", UriKind.Relative);
                    else
                        tileData.BackgroundImage = new Uri("isostore:/Shared/ShellContent/" + mv.LinkPic);

                    tileData.Title = mv.Title;
                    tileData.Count = 0;
                    tileData.BackTitle = mv.Title;
                    // Falls back to the modification time when the note has no remarks.
                    tileData.BackContent = mv.Remarks == null ? mv.ModifyTime.ToString() : mv.Remarks;

                    // Uses the same "VoiceId=" query form that the suffix lookups match against.
                    ShellTile.Create(new Uri("/PlayPage.xaml?VoiceId=" + mi.CommandParameter.ToString(), UriKind.Relative), tileData);
                }
            }
            else if (mi.Tag.ToString() == "2")
            {
                NavigationService.Navigate(new Uri("/Details.xaml?VoiceId=" + mv.VoiceId, UriKind.Relative));
            }
            else if (mi.Tag.ToString() == "3")
            {
                if (MessageBox.Show("你确定要删除这个记事吗?", "删除", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // The tile goes first so Start keeps no link to a deleted note.
                    ShellTile tile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().EndsWith("VoiceId=" + mv.VoiceId));
                    if (tile != null)
                        tile.Delete();
                    using (var isoStore = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        // Both deletes check existence first, so a file that is already gone
                        // causes no exception.
                        if (isoStore.FileExists(mv.SavePath))
                        {
                            isoStore.DeleteFile(mv.SavePath);
                        }
                        if (mv.LinkPic != null && isoStore.FileExists("Shared\\ShellContent\\" + mv.LinkPic))
                        {
                            isoStore.DeleteFile("Shared\\ShellContent\\" + mv.LinkPic);
                        }
                    }
                    // The page list, the view model and then the database are updated in that
                    // order.
                    items.Remove(mv);
                    App.VM.Del(mv);
                    App.VM.SaveChangesToDB();
                }
            }
        }
    }
}
