/*
 * Holds a search's comparison method (Contains by default), filter text, cancellation token and
 * Group progress reporter.
 */
using System.Threading;

using System;

namespace MeldaRix.Lorroro
{
    public class SearchCriteria
    {
        public SearchComparisonMethod ComparisonMethod = SearchComparisonMethod.Contains;
        public string FilterText;
        public CancellationToken CancellationToken;
        public IProgress<Group> Progress;
    }
}
