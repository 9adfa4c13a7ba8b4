/*
 * Options for Active Directory link reset: Off, or one of three master-based modes.
 */
namespace MeldaRix.Client.Windows.Umt.Core
{
    public enum AdLinkResetMode
    {
        Off,
        OnLocalMaster,
        OnGlobalMaster,
        OnLocalMasterWithErrorCorrection
    }
}
