/*
 * Empty subclasses of standard WPF text box, button, text block and combo box controls, which add
 * no behaviour of their own.
 */
using System.Windows.Controls;

namespace MeldaRix.Client.Windows.WPF.Controls
{
    public class BetterTextBox : TextBox
    {
    }

    public class BetterButton : Button
    {
    }

    public class BetterTextBlock : TextBlock
    {
    }

    public class DropdownControl : ComboBox
    {
    }
}
