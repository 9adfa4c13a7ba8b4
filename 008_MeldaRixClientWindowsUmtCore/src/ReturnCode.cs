/*
 * Process exit codes. The values are explicit, so member order differs from numeric order
 * (FailedToInitializeApp is 2, InvalidMode is 3).
 */
namespace MeldaRix.Client.Windows.Umt.Core
{
    public enum ReturnCode
    {
        OK = 0, 
        InvalidCommandLineSyntax = 1,
        InvalidMode = 3,
        FailedToInitializeApp = 2,
        Unknown = 99,
        UnhandledException = -1
    }
}
