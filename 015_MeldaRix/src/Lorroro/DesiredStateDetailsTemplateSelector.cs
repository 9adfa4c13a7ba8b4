/*
 * Picks a details template from the item's runtime type, looking the template key up in the
 * container's resources, so user items get DesiredUserDetailsTemplate and group items get
 * DesiredGroupDetailsTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using MeldaRix.Client.Windows.Umt.Ui.DisplayItems;

namespace MeldaRix.Lorroro
{
    public class DesiredStateDetailsTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A null item, or a container that is not a FrameworkElement, gets no template. Other
            // item types fall back to the base selector.
            if (container is FrameworkElement element && item != null)
            {
                if (item is Client.Windows.Umt.Ui.DisplayItems.DisplaySfadiUser)
                {
                    return element.FindResource("DesiredUserDetailsTemplate") as DataTemplate;
                }
                else if (item is Client.Windows.Umt.Ui.DisplayItems.DisplaySfadiGroup)
                {
                    return element.FindResource("DesiredGroupDetailsTemplate") as DataTemplate;
                }
                return base.SelectTemplate(item, container);
            }
            return null;
        }
    }
}
