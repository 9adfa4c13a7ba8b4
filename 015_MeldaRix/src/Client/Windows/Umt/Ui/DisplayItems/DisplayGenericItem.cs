/*
 * Shows a fixed text with no directory object behind it.
 */
using MeldaRix.Lorroro;

namespace MeldaRix.Client.Windows.Umt.Ui.DisplayItems
{
    public sealed class DisplayGenericItem : DisplayItem
    {
        public DisplayGenericItem(string displayText)
        {
            DisplayText = displayText;
        }
    }
}
