/*
 * Turns six bound values into a Visibility for one status marker, named by the converter
 * parameter. Some checks hide it outright. Otherwise a data connection that is not "Ok" shows only
 * the "Unknown" marker, and an "Ok" one shows only the marker that matches the expected status.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace FensaRel.Manikin_PC_Status
{
    public class ConnLinkBoxManikinRedX : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Values must arrive in this order, with booleans at 0, 1 and 3 and non-null entries
            // at 2, 4 and 5; otherwise the casts and ToString calls throw.
            bool isLinkBoxWanted = (bool)values[0];
            bool isPcSimEngineLost = (bool)values[1];
            string currentDataConnStatus = values[2].ToString();
            bool linkBoxManikinWanted = (bool)values[3];
            string currentLinkBoxStatus = values[4].ToString();
            string shouldBeStatus = values[5].ToString();

            if (parameter == null)
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }

            if ((!isLinkBoxWanted) || isPcSimEngineLost)
            {
                return Visibility.Hidden;
            }

            // A broken link box to manikin status hides every marker, the "Unknown" one included,
            // whenever that link is wanted.
            if ((linkBoxManikinWanted) && (currentLinkBoxStatus == "Broken"))
            {
                return Visibility.Hidden;
            }

            if (currentDataConnStatus != "Ok")
            {
                if (parameter.ToString() == "Unknown")
                {
                    return Visibility.Visible;
                }

                return Visibility.Hidden;
            }

            // Example: the data link is "Ok", the expected status is "Broken" and the parameter is
            // "Broken", which gives Visible; with the parameter "Ok" it gives Hidden.
            if (shouldBeStatus == parameter.ToString())
            {
                return Visibility.Visible;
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
