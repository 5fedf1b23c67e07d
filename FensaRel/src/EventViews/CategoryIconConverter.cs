/*
 * Maps a category string to a file Uri for an image of that name in one fixed directory. It tries
 * a .png first, then a .jpg, and yields null when neither exists.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Globalization;
using System.Windows;
using System.IO;

//The converter class
namespace FensaRel.EventViews
{
    [ValueConversion(typeof(String), typeof(Uri))]
    public class CategoryIconConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string category = (string)value;

            string dir = @"c:\Projects\Images\";

            // The .png wins over the .jpg: if both Fire.png and Fire.jpg exist, the Uri for
            // Fire.png is returned.
            if (File.Exists(dir + category + ".png"))
            {
                return new Uri(dir + category + ".png", UriKind.RelativeOrAbsolute);
            }
            if (File.Exists(dir + category + ".jpg"))
            {
                return new Uri(dir + category + ".jpg", UriKind.RelativeOrAbsolute);
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility temp = (Visibility)value;
            return (temp == Visibility.Visible);
        }

        #endregion
    }
    
}
