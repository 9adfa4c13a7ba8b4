/*
 * Message carrying one ItemProtocolLink; the link can be set only by the constructor.
 */
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.Messages
{
    public class OpenLinkMessage
    {
        public ItemProtocolLink Link
        {
            get;
            private set;
        }

        public OpenLinkMessage(ItemProtocolLink link)
        {
            this.Link = link;
        }
    }
}
