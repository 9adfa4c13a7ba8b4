/*
 * Carries the number of items one page load added and the server's reported total.
 */
namespace MeldaRix.Client.ViewModels
{
    public struct LoadResultCount
    {
        public readonly int Count;
        public readonly int TotalCount;

        public LoadResultCount(int count, int totalCount)
        {
            Count = count;
            TotalCount = totalCount;
        }
    }
}
