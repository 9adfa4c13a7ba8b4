/*
 * Shows a check box whose bullet is an Image in the control template, with the picture swapped to
 * match the box's state. Each refresh looks up the template part named by BulletImageName.
 * RefreshBulletIcon picks its Source from hover and IsChecked, and RefreshBulletLayout copies the
 * bullet height, width and margin onto it. Both refreshes run together on load. The icon refresh
 * also runs after every check-state change and every mouse enter or leave, and each property
 * setter reruns whichever refresh its value affects.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MeldaRix.Lorroro.Controls
{
    /// <summary>
    /// Interaction logic for ImageCheckBox.xaml
    /// </summary>
    public partial class ImageCheckBox : CheckBox
    {
        /// <summary>
        /// The three state images default to null, so any state left unset shows no picture. A null
        /// RollOverImage leaves hover to the state images.
        /// </summary>
        public static DependencyProperty NullImageProperty = DependencyProperty.Register("NullImage", typeof(ImageSource), typeof(ImageCheckBox), new PropertyMetadata(null));
        public static DependencyProperty TrueImageProperty = DependencyProperty.Register("TrueImage", typeof(ImageSource), typeof(ImageCheckBox), new PropertyMetadata(null));
        public static DependencyProperty FalseImageProperty = DependencyProperty.Register("FalseImage", typeof(ImageSource), typeof(ImageCheckBox), new PropertyMetadata(null));
        public static DependencyProperty RollOverImageProperty = DependencyProperty.Register("RollOverImage", typeof(ImageSource), typeof(ImageCheckBox), new PropertyMetadata(null));
        /// <summary>
        /// The bullet defaults to 10 by 10 with a margin of 1 on every side. These values reach the
        /// image only through RefreshBulletLayout.
        /// </summary>
        public static DependencyProperty BulletHeightProperty = DependencyProperty.Register("BulletHeight", typeof(double), typeof(ImageCheckBox), new PropertyMetadata(10.0d));
        public static DependencyProperty BulletWidthProperty = DependencyProperty.Register("BulletWidth", typeof(double), typeof(ImageCheckBox), new PropertyMetadata(10.0d));
        public static DependencyProperty BulletMarginProperty = DependencyProperty.Register("BulletMargin", typeof(Thickness), typeof(ImageCheckBox), new PropertyMetadata(new Thickness(1.0d)));

        /// <summary>
        /// The lookups cast the found element to Image, so the named element must be an Image or be
        /// absent; any other type makes the cast throw.
        /// </summary>
        const string BulletImageName = "BulletIcon";

        public ImageCheckBox()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Applies both the icon and the layout once, so the template image reflects properties
        /// that were set before the part existed.
        /// </summary>
        void ImageCheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            this.RefreshBulletIcon();
            this.RefreshBulletLayout();
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            // The base class raises its Checked event first, and then the bullet switches to the
            // image for the new state.
            base.OnChecked(e);

            this.RefreshBulletIcon();
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);

            this.RefreshBulletIcon();
        }

        protected override void OnIndeterminate(RoutedEventArgs e)
        {
            base.OnIndeterminate(e);

            this.RefreshBulletIcon();
        }

        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            // Entering and leaving change IsMouseOver, which decides whether RollOverImage takes
            // priority over the state images.
            base.OnMouseEnter(e);

            this.RefreshBulletIcon();
        }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            this.RefreshBulletIcon();
        }

        private void RefreshBulletLayout()
        {
            // Resize the bullet icon
            Image bulletImage = (Image)this.Template.FindName(BulletImageName, this);
            // When the template has no part with this name, the call does nothing.
            if (bulletImage != null)
            {
                bulletImage.Height = this.BulletHeight;
                bulletImage.Width = this.BulletWidth;
                bulletImage.Margin = this.BulletMargin;
            }
        }

        private void RefreshBulletIcon()
        {
            Image bulletImage = (Image)this.Template.FindName(BulletImageName, this);
            if (bulletImage != null)
            {
                // Hover wins only when a rollover image is set. For example, with IsChecked false,
                // the mouse over the box and RollOverImage null, FalseImage is shown.
                if (this.IsMouseOver && this.RollOverImage != null)
                {
                    bulletImage.Source = this.RollOverImage;
                }
                else if (this.IsChecked == null)
                {
                    // IsChecked is a nullable bool, and null is the indeterminate state of a
                    // three-state box.
                    bulletImage.Source = this.NullImage;
                }
                else if (this.IsChecked == true)
                {
                    bulletImage.Source = this.TrueImage;
                }
                else
                {
                    bulletImage.Source = this.FalseImage;
                }
            }
        }

        public ImageSource NullImage
        {
            get
            {
                return (ImageSource)this.GetValue(NullImageProperty);
            }
            set
            {
                // The refresh runs only through this CLR setter, because bindings and styles write
                // the dependency property directly without calling it.
                this.SetValue(NullImageProperty, value);
                this.RefreshBulletIcon();
            }
        }

        public ImageSource TrueImage
        {
            get
            {
                return (ImageSource)this.GetValue(TrueImageProperty);
            }
            set
            {
                this.SetValue(TrueImageProperty, value);
                this.RefreshBulletIcon();
            }
        }

        public ImageSource FalseImage
        {
            get
            {
                return (ImageSource)this.GetValue(FalseImageProperty);
            }
            set
            {
                this.SetValue(FalseImageProperty, value);
                this.RefreshBulletIcon();
            }
        }

        public ImageSource RollOverImage
        {
            get
            {
                return (ImageSource)this.GetValue(RollOverImageProperty);
            }
            set
            {
                this.SetValue(RollOverImageProperty, value);
                this.RefreshBulletIcon();
            }
        }

        public double BulletHeight
        {
            get
            {
                return (double)this.GetValue(BulletHeightProperty);
            }
            set
            {
                // A change to size or margin needs only the layout refresh, not a new image
                // choice.
                this.SetValue(BulletHeightProperty, value);
                this.RefreshBulletLayout();
            }
        }

        public double BulletWidth
        {
            get
            {
                return (double)this.GetValue(BulletWidthProperty);
            }
            set
            {
                this.SetValue(BulletWidthProperty, value);
                this.RefreshBulletLayout();
            }
        }

        public Thickness BulletMargin
        {
            get
            {
                return (Thickness)this.GetValue(BulletMarginProperty);
            }
            set
            {
                this.SetValue(BulletMarginProperty, value);
                this.RefreshBulletLayout();
            }
        }
    }
}
