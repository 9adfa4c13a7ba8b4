/*
 * Selects whether a search matches text by prefix or substring.
 */
namespace MeldaRix.Lorroro
{
    public enum SearchComparisonMethod
    {
        StartsWith,
        Contains
    }
}
