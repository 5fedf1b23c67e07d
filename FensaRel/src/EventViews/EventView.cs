/*
 * WPF value converters and a template selector used by the event views. Three multi-value
 * converters turn event state, session translations and countdown timers into brushes, display
 * strings and visibility. Two index-to-brush converters share one lazily filled static palette and
 * a matching text-colour table kept in their common base class. A selector picks a single- or
 * multi-value template from an XML node's attribute. Every conversion runs one way only: each
 * ConvertBack returns null or throws.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows;
using System.Xml;
using Lleap.Ui.Base.Tools;

using NetRpcLib;
using NetClientLib;

using SapsCommonResources;
using System.Windows.Data;


namespace FensaRel.EventViews
{
    /// <summary>
    /// Picks a button background from three bound flags, in the order suppressed, started-here,
    /// handled.
    /// </summary>
    public class ButtonBackgroundConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The 'as bool?' casts turn a missing or non-bool value into null, which each test
            // below treats the same as false.
            bool? supressed = values[0] as bool?;
            bool? startedHere = values[1] as bool?;
            bool? handled = values[2] as bool?;

            // Started-here outranks handled, so an event that is both gets the red family;
            // suppression only chooses the stronger shade within a family.
            if (startedHere.HasValue && startedHere.Value)
            {
                if (supressed.HasValue && supressed.Value)
                    return Brushes.Red;
                else
                    return Brushes.Salmon;
            }

            if (handled.HasValue && handled.Value)
            {
                if (supressed.HasValue && supressed.Value)
                    return Brushes.Green;
                else
                    return Brushes.LightGreen;
            }

            // Neither started here nor handled, so a neutral grey is used, darker when suppressed.
            if (supressed.HasValue && supressed.Value)
                return Brushes.Silver;
            else
                return Brushes.Gainsboro;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Builds the display text of an event value from two bindings: values[0] is the session's
    /// translation source, values[1] is either an EnumValue_VM or a ValueEvent_VM.
    /// </summary>
    public class EventValueTranslation_CV : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                var sessionResources = values[0] as SessionResources;
                var enumVM = values[1] as EnumValue_VM;
                var valueVM = values[1] as ValueEvent_VM;
                string translation = "";
                // An enum entry falls back to its raw Id when there are no session resources or no
                // translation for the pair of event id and value id.
                if (enumVM != null)
                {
                    if (sessionResources == null)
                        return enumVM.Id;
                    if (sessionResources.TranslateEventValue(enumVM.EventId, enumVM.Id, out translation))
                        return translation;
                    else
                        return enumVM.Id;
                }
                if (valueVM != null)
                {
                    // An enum event value holds a comma-separated list; each item is trimmed,
                    // translated on its own and rejoined with ", ", so "A,B" becomes the
                    // translation of A, then ", ", then the translation of B.
                    if (valueVM is ValueEvent_Enum_VM)
                    {
                        string res = "";
                        foreach (string it in (valueVM as ValueEvent_Enum_VM).Value.Split(','))
                        {
                            string item = it.Trim();
                            string translatedItem = "";
                            // sessionResources is not null-checked in this branch; if it is null
                            // the call throws and the catch below returns "value missing".
                            sessionResources.TranslateEventValue(valueVM.Id, item, out translatedItem);
                            if (res != "")
                                res += ", ";
                            res += translatedItem;
                        }
                        return res;
                    }
                    // Each branch casts to one concrete type to read its typed Value; the last
                    // line falls back to the base Value.
                    if (valueVM is ValueEvent_Bool_VM)
                    {
                        return (valueVM as ValueEvent_Bool_VM).Value.ToString() ?? "";
                    }
                    if (valueVM is ValueEvent_Composite_VM)
                    {
                        return (valueVM as ValueEvent_Composite_VM).Value ?? "";
                    }
                    if (valueVM is ValueEvent_Drug_VM)
                    {
                        return (valueVM as ValueEvent_Drug_VM).Value ?? "";
                    }
                    if (valueVM is ValueEvent_Enum_VM)
                    {
                        return (valueVM as ValueEvent_Enum_VM).Value ?? "";
                    }
                    if (valueVM is ValueEvent_Numeric_VM)
                    {
                        return (valueVM as ValueEvent_Numeric_VM).Value.ToString() ?? "";
                    }
                    if (valueVM is ValueEvent_String_VM)
                    {
                        return (valueVM as ValueEvent_String_VM).Value ?? "";
                    }
                    return valueVM.Value ?? "";
                }
            }
            catch
            {
                // Any exception, such as too few bindings or a failed cast, shows "value missing"
                // rather than breaking the binding.
                return "value missing";
            }
            // Reached when values[1] is neither kind of view model, for example while the binding
            // is still unset.
            return "value missing";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Like EventValueTranslation_CV, but appends the translated unit after the value.
    /// </summary>
    public class EventValueWithUnitTranslation_CV : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                var sessionResources = values[0] as SessionResources;
                var enumVM = values[1] as EnumValue_VM;
                var valueVM = values[1] as ValueEvent_VM;
                string translation = "";
                if (enumVM != null)
                {
                    if (sessionResources == null)
                        return enumVM.Id;
                    if (sessionResources.TranslateEventValue(enumVM.EventId, enumVM.Id, out translation))
                    {
                        string unitTranslation;
                        // The unit is looked up by the value's own Id, not by its event id, and is
                        // only appended when the value itself translated.
                        if (sessionResources.TranslateEventValueUnit(enumVM.Id, out unitTranslation))
                            return translation + " " + unitTranslation;
                        else
                            return translation;
                    }
                    else
                        return enumVM.Id;
                }
                if (valueVM != null)
                {
                    // The leading space is added only when a unit is found, so a numeric value 12
                    // with unit "ml" reads "12 ml" and one with no unit reads "12".
                    string unitTranslation = "";
                    if (sessionResources.TranslateEventValueUnit(valueVM.Id, out unitTranslation))
                        unitTranslation = " " + unitTranslation;
                    if (valueVM is ValueEvent_Enum_VM)
                    {
                        string res = "";
                        foreach (string it in (valueVM as ValueEvent_Enum_VM).Value.Split(','))
                        {
                            string item = it.Trim();
                            string translatedItem = "";
                            sessionResources.TranslateEventValue(valueVM.Id, item, out translatedItem);
                            if (res != "")
                                res += ", ";
                            res += translatedItem;
                        }
                        // A translated list gets a single unit at its end, not one per item.
                        return res + unitTranslation;
                    }
                    if (valueVM is ValueEvent_Bool_VM)
                    {
                        return (valueVM as ValueEvent_Bool_VM).Value.ToString() + unitTranslation;
                    }
                    if (valueVM is ValueEvent_Composite_VM)
                    {
                        return (valueVM as ValueEvent_Composite_VM).Value + unitTranslation;
                    }
                    // Drug values show no unit suffix: the route text already carries what is
                    // shown.
                    if (valueVM is ValueEvent_Drug_VM)
                    {
                        string res = "";
                        var valDrug = (valueVM as ValueEvent_Drug_VM);
                        // The infusion route shows its translated route name, written into res by
                        // reference; any other route shows the dose and unit as registered.
                        if (valDrug.SelectedRoute.Route == "MEDICINE_INFUSION")
                            sessionResources.TranslateDrugRoute(valDrug.SelectedRoute.Route, ref res);
                        else
                            res = valDrug.SelectedRoute.DoseAndUnitAsRegistered;
                        return res;
                    }
                    if (valueVM is ValueEvent_Enum_VM)
                    {
                        return (valueVM as ValueEvent_Enum_VM).Value + unitTranslation;
                    }
                    if (valueVM is ValueEvent_Numeric_VM)
                    {
                        return (valueVM as ValueEvent_Numeric_VM).Value.ToString() + unitTranslation;
                    }
                    if (valueVM is ValueEvent_String_VM)
                    {
                        return (valueVM as ValueEvent_String_VM).Value + unitTranslation;
                    }
                    return valueVM.Value + unitTranslation;
                }
            }
            catch
            {
                // Any exception, including a null sessionResources in the value branch, is shown
                // as "value missing".
                return "value missing";
            }
            return "value missing";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Shows the time left as mm:ss: values[0] is the signal duration in seconds, either a string
    /// or a uint, and values[1] is the elapsed timer as an int.
    /// </summary>
    public class CountDownConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one of these two casts can succeed; the string form is tried first and skipped
            // when it is empty or "0".
            string signalDurationAsString = values[0] as string;
            uint? signalDuration = values[0] as uint?;
            int? actualTimer = values[1] as int?;
            if ((signalDurationAsString != null) && (actualTimer != null) && (signalDurationAsString != "") && (signalDurationAsString != "0"))
            {
                // int.Parse throws on a non-numeric duration string; nothing here catches it.
                int t = int.Parse(signalDurationAsString) - (int)actualTimer;
                // Once the timer reaches or passes the duration the text is blank.
                if (t <= 0)
                    return "";
                var myd = new DateTime();
                // The remaining seconds are added to DateTime's zero value and formatted, so 90 -
                // 15 = 75 gives "01:15"; hours are not shown, so 3700 seconds reads "01:40".
                return myd.AddSeconds((double)t).ToString("mm:ss");
            }
            // Same calculation for a numeric duration; a zero duration means no countdown and
            // yields an empty string.
            if ((signalDuration != null) && (actualTimer != null) && (signalDuration != 0))
            {
                int t = (int)signalDuration - (int)actualTimer;
                if (t <= 0)
                    return "";
                var myd = new DateTime();
                return myd.AddSeconds((double)t).ToString("mm:ss");
            }
            return ("");
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion
    }

    /// <summary>
    /// Companion to CountDownConverter with the same inputs and checks: visible exactly when that
    /// converter would produce non-empty text, collapsed otherwise.
    /// </summary>
    public class CountDownVisibilityConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string signalDurationAsString = values[0] as string;
            uint? signalDuration = values[0] as uint?;
            int? actualTimer = values[1] as int?;
            if ((signalDurationAsString != null) && (actualTimer != null) && (signalDurationAsString != "") && (signalDurationAsString != "0"))
            {
                int t = int.Parse(signalDurationAsString) - (int)actualTimer;
                if (t <= 0)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
            if ((signalDuration != null) && (actualTimer != null) && (signalDuration != 0))
            {
                int t = (int)signalDuration - (int)actualTimer;
                if (t <= 0)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
        #endregion
    }

    /// <summary>
    /// Base for the index converters: maps a colour index to a fixed palette brush and to a black
    /// or white text brush that contrasts with it.
    /// </summary>
    public class ColorIndexBaseConverter : IValueConverter
    {
        /// <summary>
        /// Static, so both derived converters and all their instances share one palette, built on
        /// first use.
        /// </summary>
        static Dictionary<int, SolidColorBrush> colors = new Dictionary<int, SolidColorBrush>();
        static Dictionary<int, SolidColorBrush> textColors = new Dictionary<int, SolidColorBrush>();

        /// <summary>
        /// Fills the twelve palette entries, keys 0 to 11, on the first call and then only reads
        /// them.
        /// </summary>
        public SolidColorBrush getBrush(int index)
        {
            if (colors.Count == 0)
            {
                colors[0] = new SolidColorBrush()
                {
                    Color = (Color)ColorConverter.ConvertFromString("#FFcd2e4c")
                };
                colors[1] = new SolidColorBrush() { Color = (Color)ColorConverter.ConvertFromString("#FF6c9839") };
                colors[2] = new SolidColorBrush() { Color = (Color)ColorConverter.ConvertFromString("#FF0e8397") };
                colors[3] = new SolidColorBrush() { Color = (Color)ColorConverter.ConvertFromString("#FFe2ae26") };
                colors[4] = new SolidColorBrush() { Color = (Color)ColorConverter.ConvertFromString("#FFc8cd1b") };
                colors[5] = new SolidColorBrush() { Color = (Color)ColorConverter.ConvertFromString("#FF33aeb3") };
                colors[6] = new SolidColorBrush() { Color = (Color)ColorConverter.ConvertFromString("#FF5361ac") };
                colors[7] = new SolidColorBrush() { Color = (Color)ColorConverter.ConvertFromString("#FF9e5eaa") };
                colors[8] = new SolidColorBrush() { Color = (Color)ColorConverter.ConvertFromString("#FF5f5560") };
                colors[9] = new SolidColorBrush() { Color = (Color)ColorConverter.ConvertFromString("#FFd3d3d3") };
                colors[10] = new SolidColorBrush() { Color = (Color)ColorConverter.ConvertFromString("#FF808080") };
                colors[11] = new SolidColorBrush() { Color = (Color)ColorConverter.ConvertFromString("#00FFFFFF") };
                // Transparent
            }

            // An index outside 0 to 11, such as a negative remainder, gets a new black brush on
            // every call rather than a cached one.
            return (colors.ContainsKey(index)) ? colors[index] : new SolidColorBrush() { Color = (Color)ColorConverter.ConvertFromString("Black") };
        }

        /// <summary>
        /// Derives a text colour for every palette entry on first use and then only reads the
        /// table.
        /// </summary>
        public SolidColorBrush getTextBrush(int index)
        {
            if (textColors.Count == 0) // Initilize
            {
                // Called only to make sure the palette is filled before it is enumerated; its
                // result is discarded.
                getBrush(index); // Access private member colors
                int i = 0;
                // The counter i, not the palette key, becomes the text-table key, so text brushes
                // are paired with palette entries by enumeration position.
                foreach (SolidColorBrush b in colors.Values)
                {
                    // Weighted brightness with the Rec. 709 luma weights; a background with
                    // R=G=B=100 scores 100, at or below 0xb3, so its text is white, and brighter
                    // backgrounds get black.
                    if ((0.2126 * b.Color.R + 0.7152 * b.Color.G + 0.0722 * b.Color.B) <= 0xb3)
                        textColors[i] = new SolidColorBrush() { Color = (Color)ColorConverter.ConvertFromString("White") };
                    else
                        textColors[i] = new SolidColorBrush() { Color = (Color)ColorConverter.ConvertFromString("Black") };
                    i++;
                }
            }
            // Magenta text marks an index that has no palette entry.
            return (textColors.ContainsKey(index)) ? textColors[index] : new SolidColorBrush() { Color = (Color)ColorConverter.ConvertFromString("Magenta") };
        }

        #region IValueConverter Members

        /// <summary>
        /// The base class is not meant to be bound directly; derived converters override Convert.
        /// </summary>
        public virtual object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    /// <summary>
    /// Converts a boxed int index to its palette brush.
    /// </summary>
    public class ColorIndexToBrushConverter : ColorIndexBaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter parameter must be a non-null string; only its second comma-separated
            // part is read, as an optional modulus such as "mod12".
            string myParam = parameter as string;
            int index, intParam;
            // The value must be a boxed int; the cast throws otherwise.
            index = (int)value;
            string[] parameters = myParam.Split(',');
            // param can be "mod12" to mod value
            if ((parameters.Length > 1) && (value is int) && parameters[1].StartsWith("mod", StringComparison.OrdinalIgnoreCase)
                && int.TryParse(parameters[1].Substring(3), out intParam))
            {
                // With "x,mod12", index 14 becomes 2, so indexes past the palette cycle through
                // it; a negative index stays negative and falls to the default brush.
                index = (int)value % intParam;
            }
            return getBrush(index);
        }

        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Same index and modulus handling as ColorIndexToBrushConverter, but returns the contrasting
    /// text brush.
    /// </summary>
    public class ColorIndexToTextBrushConverter : ColorIndexBaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string myParam = parameter as string;
            int index, intParam;
            index = (int)value;
            string[] parameters = myParam.Split(',');
            // param can be "mod12" to mod value
            if ((parameters.Length > 1) && (value is int) && parameters[1].StartsWith("mod", StringComparison.OrdinalIgnoreCase)
                && int.TryParse(parameters[1].Substring(3), out intParam))
            {
                index = (int)value % intParam;
            }
            return getTextBrush(index);
        }

        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Chooses the template for an enum event from its XML definition node.
    /// </summary>
    public class EnumEventTemplateSelector : System.Windows.Controls.DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;

            if (element != null && item != null && item is System.Xml.XmlNode)
            {
                // The attribute lookup is by exact name and the value must be exactly "true"; a
                // missing attribute or any other value gives the single-value template.
                XmlAttribute xattrAllowMultiple = (item as System.Xml.XmlNode).Attributes["AllowMultiple"];
                if (xattrAllowMultiple != null && xattrAllowMultiple.Value == "true")
                {
                    // FindResource searches the container's resource chain upward and throws if
                    // the key is not found.
                    return element.FindResource("MultiValueDataTemplate") as DataTemplate;

                }
                else
                {
                    return element.FindResource("SingleValueDataTemplate") as DataTemplate;
                }
            }
            // Returning null for anything that is not an XmlNode, or with no FrameworkElement
            // container, leaves template choice to the default lookup.
            return null;
        }
    }
}
