/*
 * The two thumbnail sizes GetThumbnailAsync can request for an item.
 */
namespace MeldaRix.Client.Core.Enums
{
    public enum ThumbnailSize
    {
        Small_75,
        Large_600
    }
}
