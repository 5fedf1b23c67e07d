// Stand-in for the outside library ElteNoPublic: logging and the UI base classes under ElteNoPublic's names.
// Working replacement (logic): the bases are Lleap.Ui.Base's (one implementation serves both names); Log
// writes to System.Diagnostics.Trace.
using System;
using System.Diagnostics;

namespace ElteNoPublic.Tools
{
    /// <summary>ElteNoPublic's name for Lleap.Ui.Base's property-change base.</summary>
    public class PropertyChangedBase : Lleap.Ui.Base.Bases.PropertyChangedBase
    {
    }

    public static partial class Log
    {
        public static void Info(string message, params object[] args) => Write("INFO", null, message, args);

        public static void Warning(string message, params object[] args) => Write("WARNING", null, message, args);

        public static void Error(string message, params object[] args) => Write("ERROR", null, message, args);

        public static void Error(Exception exception, string message, params object[] args) => Write("ERROR", exception, message, args);

        private static void Write(string level, Exception exception, string message, object[] args)
        {
            string text = message;
            if (args != null && args.Length > 0)
            {
                try { text = string.Format(message, args); }
                catch (FormatException) { text = message + " " + string.Join(" ", args); }
            }
            Trace.WriteLine(level + ": " + text + (exception != null ? Environment.NewLine + exception : ""));
        }
    }
}

namespace ElteNoPublic.Base
{
    /// <summary>ElteNoPublic's name for Lleap.Ui.Base's resource dictionary base.</summary>
    public partial class LleapBaseResourceDictionary : Lleap.Ui.Base.Bases.LleapBaseResourceDictionary
    {
    }
}

namespace ElteNoPublic.Base.UserControls
{
    /// <summary>ElteNoPublic's name for Lleap.Ui.Base's user control base.</summary>
    public class LleapBaseUserControl : Lleap.Ui.Base.Bases.UserControls.LleapBaseUserControl
    {
    }

    /// <summary>ElteNoPublic's name for Lleap.Ui.Base's special user control base.</summary>
    public class LleapBaseSpecialIotUserControl : Lleap.Ui.Base.Bases.UserControls.LleapBaseSpecialIotUserControl
    {
    }
}
