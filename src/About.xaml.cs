/*
 * Sets up the About page: it shows an image that matches the phone's light or dark theme, and each
 * button handler starts a system launcher that either opens the email composer or opens the web
 * browser at a fixed address. Every handler builds a fresh task, fills in its fields and calls
 * Show inside a try whose empty catch throws away any exception, so a launch that fails leaves the
 * page as it was. The handlers share no state; the image set in the constructor is the only thing
 * the page changes on itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using System.Windows.Media.Imaging;

namespace VoiceNotes
{
    public partial class About : PhoneApplicationPage
    {
        // Constructor
        public About()
        {
            // This must run first because it creates ImgAbout, which the next lines set.
            InitializeComponent();
            // The theme resource is cast to Visibility; only Visible counts as the light theme,
            // and any other value selects the dark image.
            if (((Visibility)Resources["PhoneLightThemeVisibility"]) != Visibility.Visible)
            {
                ImgAbout.Source = new BitmapImage(new Uri("/Images/about_dark.png",UriKind.Relative));
            }
            else
            {
                ImgAbout.Source = new BitmapImage(new Uri("/Images/about_light.png", UriKind.Relative));
            }
        }

        /// <summary>
        /// Opens the composer with a recommendation subject and body that contains a download
        /// address, and no recipient, so the user picks who receives it.
        /// </summary>
        private void ShareThis_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                EmailComposeTask emailComposeTask = new EmailComposeTask();
                emailComposeTask.Subject = "推荐：VoiceNotes";
                emailComposeTask.Body = "Hi!我正在玩一个很方便的Windows phone 7录音程序：VoiceNotes是一款通过手机设备进行录音，播放等功能的应用！下载地址——http://www.example-studio.example/";
                // Show hands off to the system composer; the page waits for nothing and gets no
                // result back.
                emailComposeTask.Show();
            }
            catch { }
        }

        private void CommentUs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WebBrowserTask webBrowserTask = new WebBrowserTask();
                // CommentUs, MoreRALTADOR and immmooo all open this same address.
                webBrowserTask.Uri = new Uri("http://www.example-studio.example");
                webBrowserTask.Show();
            }
            catch { }
        }

        /// <summary>
        /// Same behaviour as CommentUs_Click.
        /// </summary>
        private void MoreRALTADOR_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WebBrowserTask webBrowserTask = new WebBrowserTask();
                webBrowserTask.Uri = new Uri("http://www.example-studio.example");
                webBrowserTask.Show();
            }
            catch { }
        }

        /// <summary>
        /// Only the recipient is filled in, so subject and body stay empty for the user to write.
        /// </summary>
        private void csmmmooo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                EmailComposeTask emailComposeTask = new EmailComposeTask();
                emailComposeTask.To = "support@example-studio.example";
                emailComposeTask.Show();
            }
            catch { }
        }

        private void immmooo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WebBrowserTask webBrowserTask = new WebBrowserTask();
                webBrowserTask.Uri = new Uri("http://www.example-studio.example");
                webBrowserTask.Show();
            }
            catch { }
        }

        /// <summary>
        /// button1 to button5 each open one fixed profile page in the browser: Flickr, a FeedBurner
        /// feed, YouTube, Facebook and Twitter, in that order.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WebBrowserTask webBrowserTask = new WebBrowserTask();
                webBrowserTask.Uri = new Uri("http://www.flickr.com/photos/examplestudio/");
                webBrowserTask.Show();
            }
            catch { }
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WebBrowserTask webBrowserTask = new WebBrowserTask();
                webBrowserTask.Uri = new Uri("http://feeds.feedburner.com/examplestudio");
                webBrowserTask.Show();
            }
            catch { }
        }

        private void button3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WebBrowserTask webBrowserTask = new WebBrowserTask();
                webBrowserTask.Uri = new Uri("http://www.youtube.com/user/examplestudio");
                webBrowserTask.Show();
            }
            catch { }
        }

        private void button4_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WebBrowserTask webBrowserTask = new WebBrowserTask();
                webBrowserTask.Uri = new Uri("http://www.facebook.com/pages/ExampleStudio/00000000000");
                webBrowserTask.Show();
            }
            catch { }
        }

        private void button5_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WebBrowserTask webBrowserTask = new WebBrowserTask();
                webBrowserTask.Uri = new Uri("http://www.twitter.com/examplestudio");
                webBrowserTask.Show();
            }
            catch { }
        }
    }
}
