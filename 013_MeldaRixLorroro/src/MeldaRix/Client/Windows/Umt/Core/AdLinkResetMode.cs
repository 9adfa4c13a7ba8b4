/*
 * Modes for resetting AD links, with Off as the zero default.
 */
namespace MeldaRix.Client.Windows.Umt.Core
{
    public enum AdLinkResetMode
    {
        Off = 0,
        OnLocalMaster,
        OnGlobalMaster,
        OnLocalMasterWithErrorCorrection
    }
}
