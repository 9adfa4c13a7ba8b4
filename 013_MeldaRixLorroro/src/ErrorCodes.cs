/*
 * Maps each ReturnCode to its display text; any value without its own case falls to default, which
 * shares the Unknown branch.
 */
namespace MeldaRix.Lorroro
{
    public static class ErrorCodes
    {
        public static string GetMessage(ReturnCode code)
        {
            switch (code)
            {
                case ReturnCode.OK:
                    return "OK";

                case ReturnCode.Conflicts:
                    return "User Conflicts";

                case ReturnCode.UnhandledException:
                    return "Unhandled Exception";

                default:
                case ReturnCode.Unknown:
                    return "Unknown";
            }
        }
    }
}
