/*
 * Names the three contexts in which an AD link reset modal appears.
 */
namespace MeldaRix.Lorroro.ViewModels
{
    public enum ADLinkResetModalContext
    {
        LocalEnter,

        LocalExit,

        GlobalEnter
    }
}
