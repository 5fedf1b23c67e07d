/*
 * Shows a single marker only when the connection is wanted and its status is not "Ok". The
 * converter parameter is never read, and values needs a bool at 0 and a non-null entry at 1.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace FensaRel.Manikin_PC_Status
{
    public class ConnStatusTwoWayConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool isWanted = (bool)values[0];
            string currentStatus = values[1].ToString();

            if (isWanted)
            {
                return currentStatus == "Ok" ? Visibility.Hidden : Visibility.Visible;
            }
            else
            {
                return Visibility.Hidden;
            }
        }

        public object[] ConvertBack(object values, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
