/*
 * Turns a percentage into the remaining share as a star grid length, so 30 becomes "70*". Parsing
 * uses the current culture, and non-numeric text throws.
 */
using System;
using System.Windows.Data;

namespace FensaRel.QCPR
{
    class PercentToGridAntiHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (100 - double.Parse(value.ToString())).ToString() + "*";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
