/*
 * Supplies WPF value converters that double as markup extensions. Each returns itself from
 * ProvideValue, so XAML can create one inline without a resource entry. One maps nullable booleans
 * to Visibility, with a parameter choosing the hidden state. Two map nullable integers to grouped
 * text, with a word or a default string for zero. One turns validation errors into message text.
 */
using System.Linq;

using System.Windows.Data;

using System.Windows.Markup;

namespace MeldaRix.Lorroro
{
    [ValueConversion(typeof(bool?), typeof(System.Windows.Visibility))]
    public class BoolToVisibilityConvertor : MarkupExtension, System.Windows.Data.IValueConverter
    {
        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {
            return this;
        }

        // values: true=Visible; false or null = Collapsed (unless overridden by the parameter string)
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Default value = hide element (null, false, or unrecognized parameter) - values match string enumeration of System.Windows.Visibility
            System.Windows.Visibility hide = System.Windows.Visibility.Collapsed;

            // The parameter names the hidden state, e.g. "Hidden" keeps layout space for a false
            // value; a missing or unparseable name falls back to Collapsed, and this Enum.TryParse
            // overload is case-sensitive.
            try
            {
                string hideParam = parameter as string;
                if (hideParam == null) { hide = System.Windows.Visibility.Collapsed; }
                else if (!System.Enum.TryParse(hideParam, out hide)) { hide = System.Windows.Visibility.Collapsed; }
            }
            catch { hide = System.Windows.Visibility.Collapsed; }

            if (value == null) return hide; // hide element if visibility is null

            try
            {
                // A value that is not a bool fails the unbox and is hidden as well.
                bool? b = (bool?)value;
                return (b ?? false) ? System.Windows.Visibility.Visible : hide;
            }
            catch { return hide; }
        }//end convert

        // Convert Visibility to Boolean
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both Hidden and Collapsed map back to false, as does a value that is not a
            // Visibility.
            try { return ((System.Windows.Visibility)value == System.Windows.Visibility.Visible); }
            catch { return false; }
        }
    }//end class BoolToVisibilityConvertor


    [ValueConversion(typeof(int?), typeof(string))]
    public class IntegerToTextOrNoneConvertor : MarkupExtension, System.Windows.Data.IValueConverter
    {
        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {
            return this;
        }


        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null shows as empty text and zero as "none"; other values use N0 grouping from the
            // current culture, not the culture argument, e.g. 12345 gives "12,345" under en-US.
            int? number = (int?)value;

            if (number == null) { return string.Empty; }
            else if (number != 0) { return number.Value.ToString("N0"); }

            return "none";
        }//end convert


        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return null; // happens when text is empty
            // The text is trimmed and lowercased, so " None " maps back to 0; int.Parse without a
            // provider uses the current culture's group separator, and text that fails to parse
            // yields null.
            string str = ((string)value).Trim().ToLower(culture);
            if (str == "none") { return 0; }
            // Grouped text like "12,345" is accepted.
            try { return int.Parse(str, System.Globalization.NumberStyles.Integer | System.Globalization.NumberStyles.AllowThousands); }
            catch { return null; }
        }//end convertback
    }//end class IntegerToTextOrNoneConvertor


    [ValueConversion(typeof(int?), typeof(string))]
    public class IntegerToTextOrDefaultConvertor : MarkupExtension, System.Windows.Data.IValueConverter
    {
        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {
            return this;
        }


        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter replaces "none" as the text for zero and defaults to "0", so with no
            // parameter zero shows as 0.
            string showDefaultFor = parameter as string ?? "0";
            int? number = (int?)value;

            if (number == null) { return string.Empty; }
            else if (number != 0) { return number.Value.ToString("N0"); }

            return showDefaultFor;
        }//end convert


        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string showDefaultFor = parameter as string ?? "0";
            if (value == null) return null; // happens when text is empty
            string str = ((string)value).Trim().ToLower(culture);
            // The match with the default text ignores case, e.g. parameter "Auto" turns "auto"
            // back into 0; other text is parsed as in the converter above.
            if (string.Equals(str, showDefaultFor, System.StringComparison.CurrentCultureIgnoreCase)) { return 0; }
            try { return int.Parse(str, System.Globalization.NumberStyles.Integer | System.Globalization.NumberStyles.AllowThousands); }
            catch { return null; }
        }//end convertback
    }//end class IntegerToTextOrDefaultConvertor


    [ValueConversion(typeof(System.Collections.ObjectModel.ReadOnlyCollection<System.Windows.Controls.ValidationError>), typeof(string))]
    public class ErrorsToMessageConverter : MarkupExtension, System.Windows.Data.IValueConverter
    {
        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Accepts a single ValidationError or a read-only collection of them; any other value,
            // or an empty collection, gives empty text.
            System.Windows.Controls.ValidationError valError = value as System.Windows.Controls.ValidationError;
            if (valError != null)
                return GetErrorMessage(valError);

            System.Collections.ObjectModel.ReadOnlyCollection<System.Windows.Controls.ValidationError> valErrors = value as System.Collections.ObjectModel.ReadOnlyCollection<System.Windows.Controls.ValidationError>;
            if (valErrors == null || valErrors.Count < 1) return "";
            // The collection case joins the messages into a single string, one per line.
            return string.Join(System.Environment.NewLine, valErrors.Select(GetErrorMessage)
                .Where(m => m != null));
        }

        /// <summary>
        /// ErrorContent takes precedence over the exception message and is returned as an object,
        /// so non-string content reaches the joined text through its ToString.
        /// </summary>
        private object GetErrorMessage(System.Windows.Controls.ValidationError err)
        {
            if (err == null) return "";
            
            if (err.ErrorContent != null) return err.ErrorContent;
            
            if (err.Exception != null) return err.Exception.Message;
            
            return "";
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion is one-way; nothing is converted back.
            return null;
        }
    }//end class ErrorsToMessageConverter
}
