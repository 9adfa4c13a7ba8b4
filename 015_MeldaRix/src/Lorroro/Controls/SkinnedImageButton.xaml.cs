/*
 * Paints a button by filling a named Rectangle from its template with one of three brushes chosen
 * by press and hover state. The rectangle is found and cached in skinControl on load and whenever
 * the template changes, and RefreshSkin then sets its Fill. A mouse enter, a mouse leave, a change
 * of IsPressed and a change to any of the brush properties each trigger a refresh, so the fill
 * follows both state and configuration.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Markup;

namespace MeldaRix.Lorroro.Controls
{
    /// <summary>
    /// Interaction logic for SkinnedImageButton.xaml
    /// </summary>
    public partial class SkinnedImageButton : Button
    {
        /// <summary>
        /// Each brush is registered with Skin_Changed, so assigning it from code, a style or a
        /// binding repaints the rectangle immediately.
        /// </summary>
        public static DependencyProperty NormalSkinBrushProperty = DependencyProperty.Register("NormalSkinBrush", typeof(Brush), typeof(SkinnedImageButton), new PropertyMetadata(null, new PropertyChangedCallback(Skin_Changed)));
        public static DependencyProperty PressedSkinBrushProperty = DependencyProperty.Register("PressedSkinBrush", typeof(Brush), typeof(SkinnedImageButton), new PropertyMetadata(null, new PropertyChangedCallback(Skin_Changed)));
        public static DependencyProperty MouseOverSkinBrushProperty = DependencyProperty.Register("MouseOverSkinBrush", typeof(Brush), typeof(SkinnedImageButton), new PropertyMetadata(null, new PropertyChangedCallback(Skin_Changed)));

        /// <summary>
        /// This cached template part is null when the template has no element named SkinControlName
        /// or that element is not a Rectangle, and in that case refreshes do nothing.
        /// </summary>
        private Rectangle skinControl;
        private const string SkinControlName = "skinRect";

        public SkinnedImageButton()
        {
            this.InitializeComponent();
        }

        private void Button_Loaded(object sender, RoutedEventArgs e)
        {
            this.FindSkinControl();
            this.RefreshSkin();
        }

        protected override void OnTemplateChanged(ControlTemplate oldTemplate, ControlTemplate newTemplate)
        {
            base.OnTemplateChanged(oldTemplate, newTemplate);

            // Resolves the rectangle again so the cache is replaced when the template changes.
            this.FindSkinControl();
        }

        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            this.RefreshSkin();
        }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            this.RefreshSkin();
        }

        protected override void OnIsPressedChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsPressedChanged(e);

            // IsPressed changes on mouse down and mouse up, which switches the fill between the
            // pressed brush and the hover or normal brush.
            this.RefreshSkin();
        }

        private void FindSkinControl()
        {
            this.skinControl = this.Template.FindName(SkinControlName, this) as Rectangle;
            // Repaints immediately so the newly found rectangle gets the brush for the current
            // state.
            this.RefreshSkin();
        }

        /// <summary>
        /// Pressed is tested before mouse-over, so the pressed brush shows whenever the button is
        /// pressed. A missing hover or pressed brush falls back to the
        /// normal brush.
        /// </summary>
        private void RefreshSkin()
        {
            if (this.skinControl != null)
            {
                Brush skinBrush = this.NormalSkinBrush;
                if (this.IsPressed)
                {
                    skinBrush = this.PressedSkinBrush ?? this.NormalSkinBrush;
                }
                else if (this.IsMouseOver)
                {
                    skinBrush = this.MouseOverSkinBrush ?? this.NormalSkinBrush;
                }
                this.skinControl.Fill = skinBrush;
            }
        }

        /// <summary>
        /// Dependency property callbacks are static and registered once per type, so the instance
        /// to repaint comes from d.
        /// </summary>
        private static void Skin_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SkinnedImageButton)?.RefreshSkin();
        }

        public Brush NormalSkinBrush 
        {
            get 
            {
                return (Brush)GetValue(NormalSkinBrushProperty);
            }
            set 
            {
                SetValue(NormalSkinBrushProperty, value);
            }
        }

        public Brush PressedSkinBrush
        {
            get
            {
                return (Brush)GetValue(PressedSkinBrushProperty);
            }
            set
            {
                SetValue(PressedSkinBrushProperty, value);
            }
        }

        public Brush  MouseOverSkinBrush
        {
            get
            {
                return (Brush)GetValue(MouseOverSkinBrushProperty);
            }
            set
            {
                SetValue(MouseOverSkinBrushProperty, value);
            }
        }
    }
}
