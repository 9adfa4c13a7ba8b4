/*
 * Marks a type that can report whether it is a favorite.
 */
namespace MeldaRix.Client.Core.AppModel
{
    public interface IFavoriteable
    {
        bool IsFavorite { get; }
    }
}
