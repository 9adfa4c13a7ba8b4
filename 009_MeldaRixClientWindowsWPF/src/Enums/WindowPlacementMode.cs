/*
 * Chooses where a window opens: at the right, centered, or over its parent.
 */
namespace MeldaRix.Client.Windows.WPF.Enums
{
    public enum WindowPlacementMode
    {
        Right,
        Center,
        RightOverlap,
        RightNoCascade,
        CenterOfParent
    }
}
