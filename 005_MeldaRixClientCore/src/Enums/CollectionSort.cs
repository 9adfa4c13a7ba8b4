/*
 * Fields a collection can be sorted by: name, date, size, creator.
 */
namespace MeldaRix.Client.Core.Enums
{
    public enum CollectionSort
    {
        Name,
        Date,
        Size,
        Creator,
    }
}
