/*
 * Chooses a background brush for a fetal value label from a string value and a Grid_VM. It
 * compares the number against the static upper and lower red and yellow levels. The parameter
 * "True" selects the max-side rules and anything else the min-side rules. Values at the grid edge,
 * or any value when FHR is not set up, get white, and non-numeric text is coloured from the grid
 * setup.
 */
using FensaRel.Ctg;
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace FensaRel
{
    public class TextBkgConverter : IMultiValueConverter
    {
        /// <summary>
        /// Both brushes are parsed once and shared by all conversions.
        /// </summary>
        static SolidColorBrush LightRedColor = (SolidColorBrush) new BrushConverter().ConvertFrom("#FDDEE2");
        static SolidColorBrush LightYellowColor = (SolidColorBrush) new BrushConverter().ConvertFrom("#FFFAEE");

        public object Convert(object[] values, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Any other shape of input gives null rather than throwing.
            if (values.Length != 2 || (!(values[0] is string)) || (values[1] is Grid_VM == false))
                return null;

            string value = (string) values[0];
            Grid_VM gridVM = values[1] as Grid_VM;
            // A null parameter also selects the min side, because null compares unequal to "True".
            bool forMax = ((string) parameter) == "True";

            // might be N/A
            int fetalValue;
            if (int.TryParse(value, out fetalValue))
            {
                // we're at the min/max - we need more yval to continue that direction
                bool tooFar = (forMax && fetalValue >= gridVM.MaxValue) ||
                              ((!forMax) && fetalValue <= gridVM.MinValue);
                if (tooFar)
                    return Brushes.White;


                // not setup
                if (!gridVM.IsFHRSetup)
                    return Brushes.White;

                // check red levels
                int redLevel = Grid_VM.UpperRedLevel;
                // Example within the grid range, with FHR set up and with UpperRed 160,
                // UpperYellow 150, LowerYellow 110 and LowerRed 100. 170 is red, and 160 is red on
                // max but yellow on min. 155 is yellow, and 150 is yellow on max but white on min.
                // 120 is white, and 110 is white on max but yellow on min. 105 is yellow, 100 is
                // yellow on max but red on min, and 90 is red.
                if (fetalValue > redLevel)
                    return LightRedColor;
                else if (fetalValue == redLevel)
                    return forMax ? LightRedColor : (fetalValue > Grid_VM.UpperYellowLevel) ? LightYellowColor : Brushes.White;


                // check yellow levels
                if (Grid_VM.UpperYellowLevel < Grid_VM.UpperRedLevel)
                {
                    if (fetalValue > Grid_VM.UpperYellowLevel)
                        return LightYellowColor;
                    else if (fetalValue == Grid_VM.UpperYellowLevel)
                        return forMax ? LightYellowColor : Brushes.White;
                }


                int maxUY = Math.Max(Grid_VM.LowerYellowLevel, Grid_VM.LowerRedLevel);
                if (fetalValue > maxUY)
                    return Brushes.White;


                // check teh other way
                if (Grid_VM.LowerYellowLevel > Grid_VM.LowerRedLevel)
                {
                    if (fetalValue == Grid_VM.LowerYellowLevel)
                        return forMax ? Brushes.White : LightYellowColor;
                    else if (fetalValue > Grid_VM.LowerRedLevel)
                        return LightYellowColor;
                    else if (fetalValue == Grid_VM.LowerRedLevel)
                        return forMax ? LightYellowColor : LightRedColor;
                }


                return fetalValue == Grid_VM.LowerRedLevel ? forMax ? Brushes.White : LightRedColor : LightRedColor;
            }
            else
            {
                // N/A --- not setup
                if (gridVM.IsFHRSetup)
                    return forMax ? ((gridVM.Setup.YMin + gridVM.Setup.YLabelTickOffset) < Grid_VM.LowerRedLevel ? LightRedColor : LightYellowColor) : Brushes.White;
                else
                    return forMax ? Brushes.White : Brushes.White;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes,
            object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
