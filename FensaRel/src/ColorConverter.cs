/*
 * Maps an int to one of nine fixed brushes for WPF bindings by taking the value modulo 9, and
 * forwards string parsing to the WPF media color converter. Conversion back is one-way only.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace FensaRel
{
    public class ColorConverter : IValueConverter
    {
        /// <summary>
        /// This class hides System.Windows.Media.ColorConverter inside FensaRel, so its
        /// ConvertFromString calls are passed on to it.
        /// </summary>
        public static object ConvertFromString(string value)
        {
            return System.Windows.Media.ColorConverter.ConvertFromString(value);
        }

        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Non-int values give null. 10 % 9 is 1, giving Orange. A negative int keeps its sign
            // in C#, so -3 % 9 is -3, which falls to the default White brush.
            if (value is int)
                switch ((int) value % 9)
                {
                    case 0: return Brushes.Gray;
                    case 1: return Brushes.Orange;
                    case 2: return Brushes.Green;
                    case 3: return Brushes.Pink;
                    case 4: return Brushes.Purple;
                    case 5: return Brushes.Yellow;
                    case 6: return Brushes.Brown;
                    case 7: return Brushes.LightGray;
                    case 8: return Brushes.Beige;
                    default: return Brushes.White;
                }

            return null;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Always returns null, so two-way bindings get nothing back.
            return null;
        }
    }
}
