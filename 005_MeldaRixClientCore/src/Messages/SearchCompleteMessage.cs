/*
 * Carries no data; only its type is signalled.
 */
namespace MeldaRix.Client.Core.Messages
{
    public class SearchCompleteMessage
    {
    }
}
