using System;
using System.Globalization;
using System.Windows.Data;

namespace InstructorApplication.Notes.View
{
    /// <summary>
    /// Shows a number of seconds as minutes and seconds, "m:ss"; with the parameter "doubleMinute" the minutes
    /// have two digits, "mm:ss". No value (null) shows as an empty text.
    /// </summary>
    class SecondsConverter : IValueConverter
    {
        public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
        {
            if( value == null )
                return "";
            int seconds = System.Convert.ToInt32( value, CultureInfo.InvariantCulture );
            string sign = seconds < 0 ? "-" : "";
            seconds = Math.Abs( seconds );
            string minutesFormat = "doubleMinute".Equals( parameter ) ? "00" : "0";
            return sign + ( seconds / 60 ).ToString( minutesFormat, CultureInfo.InvariantCulture ) + ":" + ( seconds % 60 ).ToString( "00", CultureInfo.InvariantCulture );
        }

        /// <summary>
        /// Reads "m:ss" (or a plain number of seconds) back into seconds; an empty text is no value.
        /// </summary>
        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
        {
            string text = ( value as string ?? "" ).Trim();
            if( text.Length == 0 )
                return null;
            bool negative = text.StartsWith( "-" );
            string[] parts = text.TrimStart( '-' ).Split( ':' );
            int seconds = parts.Length == 2
                ? int.Parse( parts[ 0 ], CultureInfo.InvariantCulture ) * 60 + int.Parse( parts[ 1 ], CultureInfo.InvariantCulture )
                : int.Parse( parts[ 0 ], CultureInfo.InvariantCulture );
            return negative ? -seconds : seconds;
        }
    }
}
