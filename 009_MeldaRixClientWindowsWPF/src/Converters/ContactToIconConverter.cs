/*
 * Builds a small avatar element for a bound contact view model, working one way only. It returns
 * null when the view model or its contact is missing, and a group image when the contact id starts
 * with "g". Any other contact gets a grey 30×30 circle with its initials centred on top.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using MeldaRix.Client.Windows.WPF.Helpers;
using MeldaRix.Client.Windows.WPF.Resources;

namespace MeldaRix.Client.Windows.WPF.Converters
{
    public class ContactToIconConverter : IValueConverter
    {
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var contact = value as Client.ViewModels.ContactViewModel;
            // The null-conditional check covers both a value of another type and a view model with
            // no contact, so the binding shows nothing.
            if(contact?.Contact == null)
            {
                return null;
            }
            if (contact.Contact.Id.StartsWith("g"))
            {
                return new Image
                {
                    Source = new BitmapImage(ImageResources.GroupAvatar),
                };
            }
            // With BlockLineHeight, the line height stays fixed at 14, which matches the font size
            // and keeps the initials vertically centred in the circle.
            var initialsText = new TextBlock()
            {
                Text = new FormattedDisplayNameHelper(contact.Contact).GetInitials(),
                Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#4d4d4d"),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                LineStackingStrategy = LineStackingStrategy.BlockLineHeight,
                LineHeight = 14,
                FontFamily = new FontFamily("SegoeUI"),
                FontSize = 14,
            };
            var circle = new Ellipse();
            circle.Fill = (SolidColorBrush)new BrushConverter().ConvertFrom("#dcdcdc");
            circle.Width = 30;
            circle.Height = 30;
            // Grid children share one cell, and later children draw on top, so the circle must
            // come before the text.
            return new Grid()
            {
                Children =
                {
                    circle,
                    initialsText,
                },
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Reverse conversion is unsupported, so a binding that uses this converter can only be
            // one-way.
            throw new NotSupportedException();
        }

        #endregion
    }
}
