/*
 * Appends "*" to the value's text to make a star grid length, so 30 becomes "30*" and null gives
 * "*". PercentToGridAntiHeightConverter produces the 100-minus-value complement.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace FensaRel.QCPR
{
    class PercentToGridHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
        	return (value != null ? value.ToString() : null) + "*";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
    	}
    }
}
