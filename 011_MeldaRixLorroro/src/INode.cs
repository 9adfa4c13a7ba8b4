namespace MeldaRix.Lorroro
{
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

    /// <summary>
    /// An interface representing a node in an AD structure obtained from lazy loading a <see cref="IUserDirectory"/> instance.
    /// </summary>
    public interface INode : IADObject
    {
        /// <summary>
        /// If the node is still loading child nodes includes those it has already loaded from the underlying AD authority.
        /// </summary>
        IEnumerable<INode> Nodes { get; }

        /// <summary>
        /// If the node is still loading groups includes those it has already loaded from the underlying AD authority.
        /// </summary>
        IEnumerable<IGroup> Groups { get; }

        #region Loading status
        /// <summary>
        /// Gets or sets a value indicating whether this instance is group loading.
        /// </summary>
        bool AreGroupsLoaded { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is node loading.
        /// </summary>
        bool AreNodesLoaded { get; set; }
        #endregion

        /// <summary>
        /// Clears loaded child groups.
        /// </summary>
        void ClearGroups();
        /// <summary>
        /// Clears loaded child nodes.
        /// </summary>
        void ClearNodes();

        /// <summary>
        /// Loads the child groups.
        /// </summary>
        void LoadGroups();

        /// <summary>
        /// Asynchronously loads the group.
        /// </summary>
        Task LoadGroupsAsync(CancellationToken cancellationToken, IProgress<IGroup> progress);

        /// <summary>
        /// Loads the child nodes.
        /// </summary>
        void LoadNodes();

        /// <summary>
        /// Asynchronously loads child nodes.
        /// </summary>
        Task LoadNodesAsync(CancellationToken cancellationToken, IProgress<INode> progress);
    }
}
