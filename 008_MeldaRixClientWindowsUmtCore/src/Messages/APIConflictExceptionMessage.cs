/*
 * A message type with no data; receiving it is the whole signal.
 */
namespace MeldaRix.Client.Windows.Umt.Core.Messages
{
    public class APIConflictExceptionMessage
    {
        public APIConflictExceptionMessage()
        {

        }
    }
}
