using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
namespace FensaRel
{
    /// <summary>
    /// Binds a value to the element's visibility and makes the other half Hidden value instead of Collapsed.
    /// Parameter can be either pos or neg meaning positive or negative.
    /// Appending 'Hidden' will make the visibility of the other half get the value 'Hidden' instead of 'Collapsed'
    /// </summary>
    public class VisibilityConverter : IValueConverter
    {

        /// <summary>
        /// The parameter is matched without regard to case: a "neg" prefix inverts the result, and
        /// a "hidden" suffix hides the element instead of collapsing it. For example, with
        /// "negHidden", true gives Hidden and false gives Visible.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool negative = false;
            bool hidden = false;
            string p = parameter as string;
            if (p != null)
            {
                if (p.ToLower().StartsWith("neg"))
                { negative = true; }
                if (p.ToLower().EndsWith("hidden"))
                { hidden = true; }
            }
            bool? visibility = null;
            if (value is bool)
            {
                visibility = (bool)value;
            }
            if (value is uint)
            {
                // A uint counts as true when it is non-zero. Any type other than bool or uint
                // returns UnsetValue, so the binding falls back to its default.
                visibility = (uint)value != 0;
            }
            if (visibility.HasValue)
            {
                return visibility == negative ? (hidden ? Visibility.Hidden : Visibility.Collapsed) : Visibility.Visible;
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
