/*
 * Names the four pointer states a button can be in, from resting through hover to pressed.
 */
using System.Windows;
using MeldaRix.Client.Windows.WPF.Dialogs;
using MeldaRix.Client.Windows.WPF.Helpers;
using MeldaRix.Client.Windows.WPF.Services;
using MeldaRix.Client.Windows.WPF.Windows;

namespace MeldaRix.Client.Windows.WPF.Enums
{
    public enum ButtonSate
    {
        Normal,
        HoverOver,
        HoverOff,
        Pressed,
    }
}
