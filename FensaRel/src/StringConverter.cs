using System;
using System.Globalization;
using System.Windows.Data;

namespace FensaRel {
    public class StringConverter : IValueConverter {
        /// <summary>
        /// Converts the source value to one of the declared strings (separated by comma),
        /// based on the index of the value.
        /// Ei: value = 0, parameter = "false,true" --> returns "false"
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Both comma and semicolon separate the choices. A missing or non-string parameter
            // throws here, because the split runs on null.
            string[] param = (parameter as string).Split(new char[] { ',', ';' });
            if (param.Length == 0) {
                return null;
            }

            int index = 0;
            // true maps to the first entry and false to the second. For example, a parameter of
            // "On,Off" gives "On" for true.
            if (value is bool) {
                if ((bool)value) {
                    index = 0;
                }
                else {
                    index = 1;
                }
            }
            else if (value is uint) {
                index = (int)(uint)value;
            }
            else if (value is int) {
                index = (int)value;
            }

            // The index is clamped into range. For example, an int of 7 with three entries gives
            // the third entry, and -2 gives the first. Other value types use entry 0.
            if (index >= param.Length) {
                index = param.Length - 1;
            }
            if (index < 0) {
                index = 0;
            }

            return param[index];
        }

        /// <summary>
        /// Unsupported
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
