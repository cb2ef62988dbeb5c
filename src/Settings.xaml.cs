/*
 * Loads and saves the app's options in IsolatedStorageSettings.ApplicationSettings: a title text
 * and three checkbox flags. The constructor fills the controls from stored values and falls back
 * to a default title. A flag that is not stored yet keeps its checkbox in its markup state. Save
 * writes every value back under the same keys, persists the settings and goes back, while Cancel
 * goes back without writing anything.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.IO.IsolatedStorage;

namespace VoiceNotes
{
    public partial class Settings : PhoneApplicationPage
    {
        /// <summary>
        /// This is the application-wide settings dictionary, so other pages reading these keys see
        /// the saved values.
        /// </summary>
        IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
        public Settings()
        {
            InitializeComponent();
            //When viewing the page, add the toolbar
            this.ApplicationBar = new ApplicationBar();
            this.ApplicationBar.Opacity = 0.99;
            ApplicationBarIconButton appBarButtonSave = new ApplicationBarIconButton(new Uri("/Images/appbar.check.rest.png", UriKind.Relative));
            appBarButtonSave.Text = "保存";
            appBarButtonSave.Click += new EventHandler(shellSave_Click);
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


            if (settings.Contains("Title"))
            {
                this.TxbTitle.Text = settings["Title"].ToString();
            }
            else
            {
                this.TxbTitle.Text = "记录";
            }
            if (settings.Contains("AutoVoice"))
            {
                // IsChecked is saved as a bool?, which boxes to a plain bool when it has a value,
                // so this cast reads it back.
                this.Ckbvolueme.IsChecked = (bool)settings["AutoVoice"];
            }
            if (settings.Contains("保存编辑"))
            {
                this.Ckbedit.IsChecked = (bool)settings["保存编辑"];
            }
            if (settings.Contains("UnderVoice"))
            {
                this.Ckbscreen.IsChecked = (bool)settings["UnderVoice"];
            }
        }


        void shellSave_Click(object sender, EventArgs e)
        {
            // A blank or whitespace-only title is not written, and the previous stored title
            // stays.
            if (this.TxbTitle.Text.Trim() != string.Empty)
            {
                // Add throws for a key that already exists, so each key is updated when present
                // and added otherwise.
                if (settings.Contains("Title"))
                {
                    settings["Title"] = this.TxbTitle.Text.Trim();
                }
                else
                {
                    settings.Add("Title", this.TxbTitle.Text.Trim());
                }
            }

            if (settings.Contains("AutoVoice"))
            {
                settings["AutoVoice"] = this.Ckbvolueme.IsChecked;
            }
            else
            {
                settings.Add("AutoVoice", this.Ckbvolueme.IsChecked);
            }
            if (settings.Contains("保存编辑"))
            {
                settings["保存编辑"] = this.Ckbedit.IsChecked;
            }
            else
            {
                settings.Add("保存编辑", this.Ckbedit.IsChecked);
            }
            if (settings.Contains("UnderVoice"))
            {
                settings["UnderVoice"] = this.Ckbscreen.IsChecked;
            }
            else
            {
                settings.Add("UnderVoice", this.Ckbscreen.IsChecked);
            }
            // Save writes the dictionary to isolated storage before the page leaves.
            settings.Save();
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }

        }
    }

    
}
