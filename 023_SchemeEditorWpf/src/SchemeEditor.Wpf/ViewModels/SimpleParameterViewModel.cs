/*
 * Holds one editable parameter as text and checks it with a caller-supplied IsValid and
 * WhyNotValid pair. The result is exposed through INotifyDataErrorInfo as at most one message. The
 * static helpers provide ready-made predicates, localized messages and parsers for those
 * delegates. The double helpers parse with the invariant culture.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using Caliburn.Micro;
using Languages;

namespace SchemeEditor.Wpf.ViewModels
{
    public class SimpleParameterViewModel : PropertyChangedBase, INotifyDataErrorInfo
    {
        public string ParameterName { get; set; }

        private string _stringValue;
        public Predicate<string> IsValid { get; set; }
        public Func<string, string> WhyNotValid { get; set; }

        public string StringValue
        {
            get { return _stringValue; }
            set
            {
                if (_stringValue == value)
                    return;
                _stringValue = value;
                // Validation runs before StringValue's change is raised, so errors are already
                // current when a binding rereads the value.
                ValidateStringValue();
                NotifyOfPropertyChange("StringValue");
            }
        }


        public void ValidateStringValue()
        {
            // Both delegates are required; if either is missing, validation is skipped and Errors
            // keeps whatever it held before.
            if (IsValid == null || WhyNotValid == null)
                return;

            // The predicate receives the raw text, which may be null.
            if (IsValid.Invoke(_stringValue))
            {
                Errors = null;
                if (ErrorsChanged != null)
                    ErrorsChanged(this, new DataErrorsChangedEventArgs("StringValue"));

            }
            else
            {
                Errors = WhyNotValid(_stringValue);
                if (ErrorsChanged != null)
                    ErrorsChanged(this, new DataErrorsChangedEventArgs("StringValue"));

            }
        }

        private string _errors;

        /// <summary>
        /// A null or empty message means valid; HasErrors is derived from it, so its change is
        /// raised here as well.
        /// </summary>
        public string Errors
        {
            get { return _errors; }
            set
            {
                if (_errors == value)
                    return;

                _errors = value;
                NotifyOfPropertyChange(() => Errors);
                NotifyOfPropertyChange(()=> HasErrors);
            }
        }
        public bool HasErrors
        {
            get { return !string.IsNullOrEmpty(Errors); }
        }



        /// <summary>
        /// Ignores propertyName and yields the single current message, or nothing.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {

            if (!string.IsNullOrEmpty(Errors))
            {
                yield return Errors;
            }

        }



        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public static bool IsDouble(string s)
        {
            double value;
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        public static bool IsPositiveDouble(string s)
        {
            double value;

            if (!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return false;
            }
            return 0 < value;
        }

        public static bool IsPositiveInt(string s)
        {
            int value;
            // Without an explicit culture, this uses the current culture and the default integer
            // style.
            if (!int.TryParse(s, out value))
            {
                return false;
            }
            return 0 < value;
        }
        /// <summary>
        /// Uses Parse, so non-numeric text throws FormatException instead of returning false; check
        /// the format first.
        /// </summary>
        public static bool IsLesOrEqual(string s, int max)
        {
            int value = GetInt(s);
            return value <= max;
        }
        public static bool IsLesOrEqual(string s, double max)
        {
            double value = GetDouble(s);
            return value <= max;
        }


        /// <summary>
        /// Both bounds are inclusive: with [0; 10], "10" passes and "10.5" fails. NaN is tested
        /// separately because comparisons with NaN are always false.
        /// </summary>
        public static bool IsInRanges(string s, double lowRange, double upperRange)
        {
            double value = GetDouble(s);
            if (value < lowRange || value > upperRange || double.IsNaN(value))
            {
                return false;
            }
            return true;
        }

        public static String WhyNotDouble(string s)
        {
            return Strings.IDS_Invalid_Format;
        }

        public static String WhyNotPositiveInt(string s)
        {
            int value;
            if (!int.TryParse(s, out value))
            {
                return Strings.IDS_Invalid_Format;
            }

            // Reached only when parsing succeeded, so the value was zero or negative.
            return Strings.IDS_should_be_greater_than + " 0";
        }

        public static String WhyNotPositiveDouble(string s)
        {
            double value;
            if (!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return Strings.IDS_Invalid_Format;
            }

            return Strings.IDS_should_be_greater_than + " 0";
        }

        public static String WhyGreaterThen(object max )
        {
            return string.Format(Strings.IDS_Cannot_exceed, max);
        }

        public static String WhyLessThen(object min)
        {
            return Strings.IDS_cant_be_less_than + string.Format(" {0}", min);
        }

        public static String WhyNotInRanges(string s, double lowRange, double upperRange)
        {
            // With bounds 0 and 100, this gives the localized range text followed by "[0; 100]",
            // formatted with the current culture.
            return string.Format("{0} [{1}; {2}]", Strings.IDS_should_be_in_range, lowRange, upperRange);
        }

        /// <summary>
        /// Throws FormatException on malformed text and ArgumentNullException on null, unlike the
        /// TryParse checks above.
        /// </summary>
        public static double GetDouble(string s)
        {
            return double.Parse(s, CultureInfo.InvariantCulture);
        }

        public static int GetInt(string s)
        {
            return int.Parse(s, CultureInfo.InvariantCulture);
        }
    }
}
