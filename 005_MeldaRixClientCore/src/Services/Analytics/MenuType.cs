/*
 * Menu kinds; None is first, so zero and the default.
 */
namespace MeldaRix.Client.Core.Services.Analytics
{
    public enum MenuType
    {
        None,
        Tap,
        Gesture,
        Slider,
        Tray
    }
}
