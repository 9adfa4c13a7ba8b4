/*
 * Picks a window's frame style: none, normal, or tool window.
 */
namespace MeldaRix.Client.Windows.WPF.Windows
{
    public enum WindowChromeStyle
    {
        None,
        Normal,
        Tool
    }
}
