/*
 * Turns the first bound value into translated text. A single value goes to the gettext translator,
 * a SessionResources second value uses its own lookup, and a string second value serves as a
 * parent key for a chain of fallback lookups.
 */
using SapsCommonResources;
using System;
using System.Windows.Data;

namespace FensaRel
{
    public class TranslationConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null || values.Length == 0)
                return null;

            // Values that are not strings are translated through their ToString text.
            string val = values[0] is string ? values[0] as string : values[0]?.ToString();

            if (val == null)
                return null;

            switch (values.Length)
            {
                case 1:
                    {
                        return Translator.gettextTranslate(val, false);
                    }
                case 2:
                    if (values[1] is SessionResources)
                    {
                        string result;
                        if ((values[1] as SessionResources).Translate(val, null, out result))
                            return result;
                        else
                            return val;
                    }
                    else if (values[1] is string)
                    {
                        string parent = values[1] as string;
                        // For parent "Resp" and value "a:b", the chain tries "Resp_a_b", then
                        // "Respa:b", then "a:b", and last the session response-value lookup; a
                        // lookup that returns its key unchanged counts as not found.
                        string test2 = parent + "_" + val.Replace(':', '_');

                        var s = Translator.gettextTranslate(test2, false);

                        if (s == test2)
                            s = Translator.gettextTranslate(parent + val, false);

                        // Each later step runs only when the previous lookup returned its own key,
                        // so an earlier success is returned as it is.
                        if (s == (parent + val))
                            s = Translator.gettextTranslate(val, false);

                        if (s == val)
                            SessionResources.Get().TranslateResponseValue(parent, val, false, ref s);

                        return s;
                    }
                    else
                        return null;

                default:
                    return null;
            }
        }


        public object[] ConvertBack(Object val, Type[] targetTypes, Object parameter, System.Globalization.CultureInfo culture)
        {
            // NOT needed here!
            return null;
        }
    }
}
