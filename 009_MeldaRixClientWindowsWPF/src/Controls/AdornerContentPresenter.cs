/*
 * Adorner that hosts exactly one element as its only visual child and places it at the left edge.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace MeldaRix.Client.Windows.WPF.Controls
{
    /// <summary>
    /// Shows an element in the adorner layer over another element, TopOffset below its top;
    /// FullSize stretches it over the adorned element.
    /// </summary>
    public class AdornerContentPresenter : Adorner
    {
        private readonly UIElement content;

        public AdornerContentPresenter(UIElement adornedElement, UIElement content) : base(adornedElement)
        {
            this.content = content;
            // Registers content as this adorner's visual child so that it is rendered.
            // GetVisualChild returns it for any index because the count is fixed at one.
            AddVisualChild(content);
        }

        public double TopOffset { get; set; }

        public bool FullSize { get; set; }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => content;

        protected override Size MeasureOverride(Size constraint)
        {
            // With FullSize, the content is measured at the adorned element's rendered size and
            // the adorner reports that size. Otherwise the content sizes itself within the
            // constraint.
            content.Measure(FullSize ? AdornedElement.RenderSize : constraint);
            return FullSize ? AdornedElement.RenderSize : content.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var size = FullSize ? AdornedElement.RenderSize : content.DesiredSize;
            // Example: TopOffset 20 with a desired size of 100x30 gives the rectangle (0, 20, 100,
            // 30), relative to the adorned element.
            content.Arrange(new Rect(new Point(0, TopOffset), size));
            return finalSize;
        }
    }
}
