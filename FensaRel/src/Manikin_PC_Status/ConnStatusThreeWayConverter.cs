/*
 * Decides the visibility of one marker per converter parameter value. Markers bound with different
 * parameters are therefore shown at most one at a time: when the link is "Ok" only the one
 * matching the expected status shows, and otherwise only "Unknown" shows. Values needs a bool at 0
 * and non-null entries at 1 and 2.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace FensaRel.Manikin_PC_Status
{
    public class ConnStatusThreeWayConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool isWanted = (bool)values[0];
            string currentStatus = values[1].ToString();
            string shouldBeStatus = values[2].ToString();

            // Returning UnsetValue lets the binding fall back to its FallbackValue or the
            // property's default.
            if (parameter == null)
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }

            if (isWanted)
            {
                // Example: current is "Ok" and expected is "Ok", so the parameter "Ok" is Visible,
                // while "Broken" and "Unknown" are Hidden.
                if (currentStatus == "Ok")
                {
                    if (shouldBeStatus == parameter.ToString())
                    {
                        return Visibility.Visible;
                    }
                    else
                    {
                        return Visibility.Hidden;
                    }
                }
                else
                {
                    if (parameter.ToString() == "Unknown")
                    {
                        return Visibility.Visible;
                    }
                    else
                    {
                        return Visibility.Hidden;
                    }
                }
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
