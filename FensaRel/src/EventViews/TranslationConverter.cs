using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace FensaRel.EventViews
{
    /// <summary>
    /// blank class used in this project for converting. No translation, just a template for implementing TranslationConverterDlg
    /// </summary>
    [ValueConversion(typeof(String), typeof(String))]
    public class TranslationConverter : IValueConverter
    {
              
        /// <summary>
        /// Prefixes a string with "T:", so "Pulse" shows as "T:Pulse". Null or non-string values
        /// show "value missing".
        /// </summary>
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            string convertedValue = value as string;

            if (convertedValue != null)
            {
                return "T:" + convertedValue;
            }
            return "value missing";
        }

       public object ConvertBack(object value, Type targetType,
           object parameter, CultureInfo culture)
        {
            // Only the forward direction produces text.
            return null;
        }

    }
}
