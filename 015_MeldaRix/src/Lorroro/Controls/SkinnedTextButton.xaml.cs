/*
 * Shows a button whose Content is kept equal to its Text property through a property-change
 * callback.
 */
using System.Windows;
using System.Windows.Controls;

namespace MeldaRix.Lorroro.Controls
{
    /// <summary>
    /// Interaction logic for SkinnedTextButton.xaml
    /// </summary>
    public partial class SkinnedTextButton : Button
    {
        public static DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(SkinnedTextButton), new PropertyMetadata("Button Caption", new PropertyChangedCallback(Text_Changed)));

        public SkinnedTextButton()
        {
            this.InitializeComponent();
        }

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set 
            {
                SetValue(TextProperty, value);
            }
        }

        static void Text_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SkinnedTextButton button = d as SkinnedTextButton;
            if (button != null)
            {
                // Content follows Text only after Text changes, because the registered default
                // caption alone never invokes this callback.
                button.Content = button.Text;
            }
        }
    }
}
