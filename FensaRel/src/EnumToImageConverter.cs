/*
 * Turns a bound value into a frozen WPF image by building a PNG name from the value, loading it
 * from embedded resources or from disk, and re-encoding it through System.Drawing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Data;

namespace FensaRel
{

    public class EnumToImageConverter : IValueConverter
    {
        #region methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                var resourceName = value.ToString() + ".png";
                // Enum values get their type name as a prefix, so value Off of an enum Mode looks
                // for Mode_Off.png, i.e. resource FensaRel.Resources.Mode_Off.png.
                if (value is Enum)
                    resourceName = value.GetType().Name + "_" + resourceName;

                Stream imageStream =
                    Assembly.GetExecutingAssembly()
                    .GetManifestResourceStream("FensaRel.Resources." + resourceName);

                // The disk fallback uses the same name, resolved against the current working
                // directory.
                if (imageStream == null && File.Exists(resourceName))
                    imageStream = File.OpenRead(resourceName);

                if (imageStream == null)
                {
                    return null;
                }
                else
                {
                    var bitmap = (System.Drawing.Bitmap)System.Drawing.Image.FromStream(imageStream);
                    using (var memory = new MemoryStream())
                    {
                        bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                        imageStream.Position = 0;
                        memory.Position = 0;

                        var bitmapImage = new BitmapImage();
                        bitmapImage.BeginInit();
                        // OnLoad decodes all pixels during EndInit, so the image stays valid after
                        // the using block disposes the memory stream; Freeze then makes it
                        // immutable and usable from any thread.
                        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                        bitmapImage.StreamSource = memory;
                        bitmapImage.EndInit();
                        bitmapImage.Freeze();
                        return bitmapImage;
                    }
                }
            }
            else
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }

        #endregion
    }

}
