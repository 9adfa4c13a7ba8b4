/*
 * Empty message class with no data, so its type alone is the signal.
 */
namespace MeldaRix.Client.Messages
{
    public class AddAccountMessage
    {
        public AddAccountMessage(){ }
    }
}
