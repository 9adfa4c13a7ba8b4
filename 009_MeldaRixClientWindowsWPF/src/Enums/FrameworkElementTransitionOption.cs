/*
 * Selects how one element replaces another: a crossfade, or a push in one of four directions.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using MeldaRix.Client.Windows.WPF.Controls;

namespace MeldaRix.Client.Windows.WPF.Enums
{
    public enum FrameworkElementTransitionOption
    {
        Crossfade,
        PushFromLeftToRight,
        PushFromRightToLeft,
        PushFromTopToBottom,
        PushFromBottomToTop,
    }
}
