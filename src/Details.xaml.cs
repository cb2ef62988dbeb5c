/*
 * Lets the user edit one stored voice note's title, remarks, tag and cover picture. OnNavigatedTo
 * looks up the note by the VoiceId query value, keeps it in mv and fills the controls. The picture
 * comes from the Shared\ShellContent folder in isolated storage, or from a default image for the
 * current theme. Choosing a new photo writes a 173×173 JPEG and saves the note at once. The Save
 * button copies the controls back into mv and saves, while Cancel only navigates back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Microsoft.Phone;
using Microsoft.Phone.Controls;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using System.IO;
using VoiceNotes.Model;

namespace VoiceNotes
{
    public partial class Details : PhoneApplicationPage
    {
        /// <summary>
        /// The note being edited, set only in OnNavigatedTo and read by the Save handler and the
        /// photo handler.
        /// </summary>
        Voice mv;
        public Details()
        {
            InitializeComponent();
            // The picker's index positions follow ItemsTag, and the TagId mapping in OnNavigatedTo
            // and Save depends on that order.
            this.lp.ItemsSource = App.VM.ItemsTag;

            //When viewing the page, add the toolbar
            this.ApplicationBar = new ApplicationBar();
            this.ApplicationBar.Opacity = 0.99;
            ApplicationBarIconButton appBarButtonSave = new ApplicationBarIconButton(new Uri("/Images/appbar.check.rest.png", UriKind.Relative));
            appBarButtonSave.Text = "保存";
            appBarButtonSave.Click += (s, e) =>
            {
                mv.Title = this.tbTitle.Text.Trim();
                // Blank or whitespace-only remarks are stored as null, and OnNavigatedTo turns null
                // back into an empty box.
                mv.Remarks = this.tbRemarks.Text.Trim() == string.Empty ? null : this.tbRemarks.Text.Trim();
                // Index to TagId is off by one: index 2 saves TagId 3.
                mv.TagId = this.lp.SelectedIndex + 1;
                mv.ModifyTime = DateTime.Now;
                // mv is the same object held in App.VM.ItemsVoice, so this call stores the edits
                // just made to it.
                App.VM.SaveChangesToDB();
                // Going back only when there is a page to return to avoids an exception when this
                // page was opened directly.
                if (NavigationService.CanGoBack)
                {
                    NavigationService.GoBack();
                }
            };
            this.ApplicationBar.Buttons.Add(appBarButtonSave);

            ApplicationBarIconButton appBarButtonCancel = new ApplicationBarIconButton(new Uri("/Images/appbar.cancel.rest.png", UriKind.Relative));
            appBarButtonCancel.Text = "取消";
            appBarButtonCancel.Click += (s, e) =>
            {
                if (NavigationService.CanGoBack)
                {
                    NavigationService.GoBack();
                }
            };

            this.ApplicationBar.Buttons.Add(appBarButtonCancel);
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Only a New navigation reloads the controls, so returning here, for example from the
            // photo chooser, keeps unsaved edits in the boxes.
            if(e.NavigationMode==System.Windows.Navigation.NavigationMode.New)
            {
                IDictionary<string,string> query=NavigationContext.QueryString;
                if(query.ContainsKey("VoiceId"))
                {
                    // int.Parse throws if VoiceId is not numeric, and an unknown id leaves mv null
                    // and the controls unfilled.
                    mv = App.VM.ItemsVoice.Where(x => x.VoiceId == int.Parse(query["VoiceId"])).FirstOrDefault();
                    if (mv != null)
                    {
                        this.tbTitle.Text = mv.Title;
                        this.tbRemarks.Text = mv.Remarks == null ? "" : mv.Remarks;
                        // TagId 3 selects index 2, and TagId 0 falls back to index 0, which Save
                        // then stores as TagId 1.
                        this.lp.SelectedIndex = mv.TagId == 0 ? 0 : mv.TagId-1;
                        using (var mystore = IsolatedStorageFile.GetUserStoreForApplication())
                        {

                            if (mystore.FileExists("Shared\\ShellContent\\" + mv.LinkPic))
                            {
                                var stream = mystore.OpenFile("Shared\\ShellContent\\" + mv.LinkPic, FileMode.Open, FileAccess.Read);
                                BitmapImage bigBmp = new BitmapImage();
                                bigBmp.SetSource(stream);
                                // SetSource has already read the data, so the stream can be closed
                                // here.
                                stream.Close();
                                ImageBrush image = new ImageBrush();
                                image.ImageSource = bigBmp;
                                hbPlay.Background = image;
                                // Clearing the content leaves only the picture visible on the
                                // button.
                                hbPlay.Content = null;
                            }
                            else
                            {
                                // App.Theme is part of the file name, so each theme has its own
                                // default image.
                                hbPlay.Background = new ImageBrush() { ImageSource = new BitmapImage() { UriSource = new Uri("/Images/default_note_" + App.Theme + ".png", UriKind.Relative) } };
                            }
                        }
                    }
                }
            }
            base.OnNavigatedTo(e);
        }

        private void hbPlay_Click(object sender, RoutedEventArgs e)
        {
            var photoChooserTask = new PhotoChooserTask();
            // The chooser crops the photo to a 173×173 square.
            photoChooserTask.PixelWidth = 173;
            photoChooserTask.PixelHeight = 173;
            photoChooserTask.ShowCamera = true;
            photoChooserTask.Completed += new EventHandler<PhotoResult>(PhotoTask_Completed);
            photoChooserTask.Show();
        }

        void PhotoTask_Completed(object sender, PhotoResult e)
        {
            // A cancelled chooser or a missing photo leaves the note and the picture unchanged.
            if (e.TaskResult == TaskResult.OK&&e.ChosenPhoto!=null)
            {
                WriteableBitmap bitmap = PictureDecoder.DecodeJpeg(e.ChosenPhoto);
                using (var mystore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!mystore.DirectoryExists("Shared\\ShellContent"))
                    {
                        mystore.CreateDirectory("Shared\\ShellContent");
                    }
                    // The old file named by LinkPic is removed before the new file is written
                    // under SavePath plus ".jpg".
                    if (mystore.FileExists("Shared\\ShellContent\\" + mv.LinkPic))
                    {
                        mystore.DeleteFile("Shared\\ShellContent\\" + mv.LinkPic);
                    }
                    var stream = mystore.CreateFile("Shared\\ShellContent\\" + mv.SavePath + ".jpg");
                    // Writes the cropped bitmap at 173×173, with no rotation and quality 75.
                    bitmap.SaveJpeg(stream, 173, 173, 0, 75);
                    // The stream has already been read to its end by the decode above. It is
                    // rewound so the preview below can decode it again.
                    e.ChosenPhoto.Seek(0, SeekOrigin.Begin);
                    stream.Close();
                    mystore.Dispose();
                }
                mv.ModifyTime = DateTime.Now;
                // LinkPic is updated only after the file exists, so OnNavigatedTo can load it next
                // time.
                mv.LinkPic = mv.SavePath + ".jpg";
                // The preview is decoded again from the rewound stream, at most 150×150.
                this.hbPlay.Background = new ImageBrush() { ImageSource = PictureDecoder.DecodeJpeg(e.ChosenPhoto, 150, 150) };
                
                // The picture change is stored now, so pressing Cancel afterwards does not undo
                // it.
                App.VM.SaveChangesToDB();
                this.hbPlay.Content = null;
            }
        }
    }
    
}
