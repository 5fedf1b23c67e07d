/*
 * Two WPF validation rules accept input text only when it parses as a number inside the inclusive
 * range set by Min and Max, one rule for whole numbers and one for doubles. Non-string values,
 * unparsable text and out-of-range numbers all fail with an empty error message.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace FensaRel.EventViews
{
    public class IntValidation : ValidationRule
    {
        /// <summary>
        /// Min and Max both default to 0, so a rule with neither set accepts only "0".
        /// </summary>
        public int Min { get; set; }

        public int Max { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            bool valid = false;
            string validationValue = value as string;
            if (validationValue == null)
            {
                valid = false;
            }
            else
            {
                var num = 0;
                // Text beyond the Int32 range, such as "2147483648", fails to parse and so is
                // invalid.
                if (Int32.TryParse(validationValue, out num))
                {
                    // Both bounds are inclusive: with Min 1 and Max 10, "1" and "10" pass and "11"
                    // fails.
                    if (num >= Min && num <= Max)
                    {
                        valid = true;
                    }
                    else
                    {
                        valid = false;
                    }
                }
                else
                {
                    valid = false;
                }
            }
            return new ValidationResult(valid, "");
        }
    }

    public class NumberValidation : ValidationRule
    {
        public double Min { get; set; }

        public double Max { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            bool valid = false;
            string validationValue = value as string;
            if (validationValue == null)
            {
                valid = false;
            }
            else
            {
                var num = 0.0;
                // The text "NaN" parses, but NaN fails both comparisons, so it is invalid. An
                // exponent form such as "1e3" parses as 1000.
                if (Double.TryParse(validationValue, out num))
                {
                    if (num >= Min && num <= Max)
                    {
                        valid = true;
                    }
                    else
                    {
                        valid = false;
                    }
                }
                else
                {
                    valid = false;
                }
            }
            return new ValidationResult(valid, "");
        }
    }
}
