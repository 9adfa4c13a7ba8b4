/*
 * Holds the Favorites id constant; const values compile into callers.
 */
namespace MeldaRix.Client.Core
{
    public static class SpecialIds
    {
        public const string Favorites = "favorites";
    }
}
