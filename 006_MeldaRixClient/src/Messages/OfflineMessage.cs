/*
 * Message wrapping one OfflineMessageType that is fixed at construction; when the constructor gets
 * no argument, the type defaults to RequiredToBeOnline.
 */
namespace MeldaRix.Client.Messages
{
    public class OfflineMessage
    {
        private readonly OfflineMessageType offlineMessageType;

        public OfflineMessage(OfflineMessageType offlineMessageType = OfflineMessageType.RequiredToBeOnline)
        {
            this.offlineMessageType = offlineMessageType;
        }

        public OfflineMessageType OfflineMessageType
        {
            get { return this.offlineMessageType; }
        }
    }
}
