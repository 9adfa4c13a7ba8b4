/*
 * Selects one of three levels, None, Simple or Full, for resolving droppables.
 */
using System.Windows;

namespace MeldaRix.Client.Windows.WPF.Enums
{
    public enum DroppableResolutionMode
    {
        None,
        Simple,
        Full
    }
}
