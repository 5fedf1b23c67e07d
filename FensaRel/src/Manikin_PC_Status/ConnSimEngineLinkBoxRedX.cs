/*
 * Gives the Visibility of one status marker, named by the converter parameter, from four bound
 * values: a wanted flag, a flag that hides the marker when true, the current status and the
 * expected status.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace FensaRel.Manikin_PC_Status
{
    public class ConnSimEngineLinkBoxRedX : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool isWanted = (bool)values[0];
            bool linkBoxManikinNeeded = (bool)values[1];
            string currentStatus = values[2].ToString();
            string shouldBeStatus = values[3].ToString();

            // A null parameter returns UnsetValue, so WPF uses the binding's FallbackValue if one
            // is set and otherwise the property's default.
            if (parameter == null)
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }

            // Example: wanted is true, needed is false, current is "Ok" and expected is "Broken",
            // so the parameter "Broken" gives Visible and the parameter "Ok" gives Hidden.
            if ((isWanted) && (!linkBoxManikinNeeded))
            {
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
                    // Any current status other than "Ok" shows only the marker whose parameter is
                    // "Unknown".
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
