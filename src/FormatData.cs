/*
 * Data-binding converters that turn stored note values into display values; both are one-way, and
 * ConvertBack throws. FormatSecobds reads a whole number of seconds and renders it as hh:mm:ss
 * through FormatData.FTime. FormatListIco reads a picture file name and loads that picture from
 * isolated storage as a bitmap, or gives a default image path built from App.Theme when there is
 * no name.
 */
using System;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.IO.IsolatedStorage;

namespace VoiceNotes
{
    public class FormatSecobds : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || value.ToString() == string.Empty)
            {
                return "00:00:00";
            }
            else
            {
                // The value must be a boxed int, or the cast throws; for example, 3725 becomes 1
                // hour, 2 minutes, 5 seconds and shows as 01:02:05.
                TimeSpan ts = new TimeSpan(0, 0, (int)value);
                FormatData fmat = new FormatData();
                return fmat.FTime(ts);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class FormatData
    {
        public string FTime(TimeSpan ts)
        {
            // Only the Hours, Minutes and Seconds parts are printed, so whole days are left out:
            // 90000 seconds, which is one day and one hour, shows as 01:00:00.
            return string.Format("{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);
        }
    }
    public class FormatListIco : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || value.ToString() == string.Empty)
            {
                // The current theme name is part of the file name, so each theme needs its own
                // default picture.
                return "/Images/default_note_" + App.Theme + ".png";
            }
            else
            {
                using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // A name whose file is missing gives null, so the binding shows no image.
                    if (userStore.FileExists("Shared\\ShellContent\\" + value.ToString()))
                    {
                        using (IsolatedStorageFileStream isoFileStream = userStore.OpenFile("Shared\\ShellContent\\" + value.ToString(), FileMode.Open, FileAccess.Read))
                        {
                            BitmapImage b = new BitmapImage();
                            // SetSource reads from the stream here, which is why the stream can be
                            // closed before the bitmap is returned.
                            b.SetSource(isoFileStream);
                            isoFileStream.Close();
                            return b;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

}
