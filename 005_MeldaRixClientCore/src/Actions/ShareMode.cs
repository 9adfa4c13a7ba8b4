/*
 * Kinds of share a check may ask about; Any is the default.
 */
namespace MeldaRix.Client.Core.Actions
{
    public enum ShareMode
    {
        Any,
        Send,
        GetSendLink,
        Request,
        GetRequestLink,
        GetDirectLink
    }
}
