using System.Diagnostics.CodeAnalysis;

namespace MeldaRix.Client.Windows.Umt.Ui.ViewModels
{
    /// <summary>
    /// Not Flags, to be applies singly to the ControlType Property of the ActionItem struct.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1717")]
    public enum ActionControlType
    {
        /// <summary>
        /// Displays a text link using a hyperlink control (actually, a color-modified textblock).
        /// 
        /// </summary>
        Link,
        /// <summary>
        /// Displays a text Button made from a text block
        /// </summary>
        TextButton,
        /// <summary>
        /// Displays an Image wrapped in a Button control
        /// </summary>
        ImageButton,
        /// <summary>
        /// Displays a linebreak. Not clickable.
        /// </summary>
        Separator
    }
}
