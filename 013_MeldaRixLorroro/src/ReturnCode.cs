/*
 * Result codes with fixed explicit values, including -1 for an unhandled exception.
 */
namespace MeldaRix.Lorroro
{
    public enum ReturnCode
    {
        OK = 0,
        Conflicts = 1,
        Unknown = 99,
        UnhandledException = -1,
        InvalidMode = 3
    }
}
