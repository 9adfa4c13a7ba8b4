/*
 * WPF value converters for bindings. Each is also a markup extension whose ProvideValue returns
 * the instance, so XAML can use it inline without declaring a resource. They map a nullable bool
 * to Visibility, validation errors to message text, and nullable integers to grouped number text,
 * with zero shown as a chosen word that reads back as zero.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace MeldaRix.Client.Windows.Umt.Ui.Converters
{
    [ValueConversion(typeof(bool?), typeof(Visibility))]
    public class BoolToVisibilityConvertor : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter names the Visibility used for false and null, for example "Hidden";
            // missing or unparseable text falls back to Collapsed.
            var onWhenFalse = Visibility.Collapsed;

            try
            {
                var vStr = parameter as string;
                if (vStr == null)
                    onWhenFalse = Visibility.Collapsed;
                else
                {
                    // TryParse is case-sensitive here and sets its out value to Visible, the
                    // enum's default, when it fails. The fallback must therefore be reassigned, or
                    // a bad parameter would leave the element shown.
                    if (!Enum.TryParse<Visibility>(vStr, out onWhenFalse))
                        onWhenFalse = Visibility.Collapsed;
                }
            }
            catch
            {
                onWhenFalse = Visibility.Collapsed;
            }

            if (value == null)
                return onWhenFalse;

            try
            {
                // True gives Visible and false gives the chosen hidden value. A value that isn't a
                // bool makes the cast throw, which also yields that hidden value.
                var b = (bool?)value;
                return b.Value ? Visibility.Visible : onWhenFalse;
            }
            catch
            {
                return onWhenFalse;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Only Visible maps back to true; Hidden, Collapsed and input that isn't a
                // Visibility all give false.
                return ((Visibility)value) == Visibility.Visible;
            }
            catch { return false; }
        }

        #endregion
    }

    [ValueConversion(typeof(System.Collections.ObjectModel.ReadOnlyCollection<ValidationError>), typeof(string))]
    public class ErrorsToMessageConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        #region IValueConverter Members

        /// <summary>
        /// Accepts one error, returning its message, or a collection, returning its messages
        /// joined one per line; empty or other input gives an empty string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var error = value as ValidationError;
            if (error != null)
                return GetErrorMessage(error);

            var errors = value as System.Collections.ObjectModel.ReadOnlyCollection<ValidationError>;
            if (errors == null || errors.Count < 1)
                return "";

            return string.Join(Environment.NewLine, errors.Select(GetErrorMessage).Where(m => (m != null)));
        }

        /// <summary>
        /// ErrorContent is preferred and returned as the object itself, which string.Join turns
        /// into text through ToString. The exception message is used only when there is no content.
        /// </summary>
        private object GetErrorMessage(ValidationError err)
        {
            if (err == null)
                return "";
            if (err.ErrorContent != null)
                return err.ErrorContent;
            if (err.Exception != null)
                return err.Exception.Message;
            return "";
        }

        public object ConvertBack(object value, Type targetType,
                        object parameter, CultureInfo culture)
        {
            // Always returns null, so nothing is converted back from the message text.
            return null;
        }

        #endregion
    }

    [ValueConversion(typeof(Int32?), typeof(string))]
    public class IntegerToTextOrDefaultConvertor : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        #region IValueConverter Members

        /// <summary>
        /// The parameter is the text shown for zero and defaults to "0". With parameter "Any", 0
        /// becomes "Any", null becomes an empty string, and 1234 becomes "1,234" under a culture
        /// that groups with commas; N0 uses the thread's current culture, not the culture argument.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var s = parameter as string;
            if (s == null)
                s = "0";

            var v = (Int32?)value;
            if (v == null)
                return string.Empty;

            if (v.Value == 0)
                return s;

            return v.Value.ToString("N0");
        }

        public object ConvertBack(object value, Type targetType,
                        object parameter, CultureInfo culture)
        {
            var s = parameter as string;
            if (s == null)
                s = "0";

            if (value == null)
                return null;

            // Input is trimmed and lower-cased before the case-insensitive match against the zero
            // text, so " ANY " reads back as 0.
            var v = ((string)value).Trim().ToLower(culture);
            if (String.Equals(v, s, StringComparison.CurrentCultureIgnoreCase))
                return 0;

            // Unparseable text becomes null rather than raising a binding error; grouped text such
            // as "1,234" is accepted.
            try { return Int32.Parse(v, NumberStyles.Integer | NumberStyles.AllowThousands); }
            catch { return null; }
        }

        #endregion
    }

    [ValueConversion(typeof(Int32?), typeof(string))]
    public class IntegerToTextOrNoneConvertor : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        #region IValueConverter Members

        /// <summary>
        /// Works like the default-text converter, but the zero text is fixed to "none".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var v = (Int32?)value;
            if (v == null)
                return string.Empty;

            if (v.Value == 0)
                return "none";

            return v.Value.ToString("N0");
        }

        public object ConvertBack(object value, Type targetType,
                        object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            // Because the text is lower-cased first, "None" or " NONE " also reads back as 0.
            var v = ((string)value).Trim().ToLower(culture);
            if (v == "none")
                return 0;

            try { return Int32.Parse(v, NumberStyles.Integer | NumberStyles.AllowThousands); }
            catch { return null; }
        }

        #endregion
    }
}
