/*
 * Binds an enum property to a boolean, one control per member. The converter parameter names an
 * enum member and gives true when the value equals it, and checking the control writes that member
 * back.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace FensaRel
{
    public class EnumBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            string checkValue = parameter as string;
            if (checkValue == null)
            {
                return DependencyProperty.UnsetValue;
            }

            // value must be a non-null enum instance for GetType and IsDefined to work. An
            // undefined numeric value gives UnsetValue.
            if (!Enum.IsDefined(value.GetType(), value))
            {
                return DependencyProperty.UnsetValue;
            }

            object parameterValue = null;

            try
            {
                parameterValue = Enum.Parse(value.GetType(), checkValue, ignoreCase: false);
            }
            catch (Exception)
            {
            }

            // A parameter that fails to parse leaves parameterValue null, which gives false.
            return parameterValue != null && parameterValue.Equals(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            string checkValue = parameter as string;
            // Unchecking sends false, which writes nothing back, so only the checked control sets
            // the property.
            if (checkValue == null || value.Equals(false))
            {
                return DependencyProperty.UnsetValue;
            }

            return Enum.Parse(targetType, checkValue);
        }
    }
}
