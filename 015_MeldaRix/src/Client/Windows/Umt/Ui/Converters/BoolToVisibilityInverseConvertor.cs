/*
 * Maps a nullable bool to Visibility in reverse: true hides the element and everything else shows
 * it. It can be used inline in XAML as a markup extension.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace MeldaRix.Client.Windows.Umt.Ui.Converters
{
    [ValueConversion(typeof(bool?), typeof(Visibility))]
    public class BoolToVisibilityInverseConvertor : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Returning itself lets XAML use the converter inline without declaring it as a resource.
        /// </summary>
        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // True gives Collapsed. False, null and non-bool values all give Visible.
            return value as bool? == true ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // Visible gives false, Hidden and Collapsed give true, and a non-Visibility value
            // gives false.
            return value is Visibility && (Visibility)value != Visibility.Visible;
        }
    }
}
