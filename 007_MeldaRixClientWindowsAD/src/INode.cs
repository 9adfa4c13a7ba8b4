using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.DirectoryServices;

using MeldaRix.Client.Windows.AD.Enums;

namespace MeldaRix.Client.Windows.AD
{
    /// <summary>
    /// Defines a directory node, either top level or container object.
    /// </summary>
    public interface INode : IADObject, IDisposable
    {
        /// <summary>
        /// Gets a value indicating if the list of group have been loaded,
        /// </summary>
        Boolean AreGroupsLoaded { get; set; }

        /// <summary>
        /// Gets a value indicating if the list of leaf nodes have been loaded,
        /// </summary>
        Boolean AreNodesLoaded { get; set; }

        /// <summary>
        /// Clears the list of groups within the current node.
        /// </summary>
        void ClearGroups();

        /// <summary>
        /// Clears the list of child nodes within the current node.
        /// </summary>
        void ClearNodes();

        /// <summary>
        /// Gets a list of groups with the current node.
        /// </summary>
        IEnumerable<IGroup> Groups { get; }

        /// <summary>
        /// Load the current list of groups.
        /// </summary>
        void LoadGroups();

        /// <summary>
        /// Load the current list of groups in an asynchronous operation.
        /// </summary>
        /// <param name="cancellationToken">Enables quit early.</param>
        /// <param name="progress">Called as each new group is loaded.</param>
        Task LoadGroupsAsync(CancellationToken cancellationToken, IProgress<IGroup> progress);

        /// <summary>
        /// Load the current list of nodes.
        /// </summary>
        void LoadNodes();

        /// <summary>
        /// Load the current list of nodes in an asynchronous operation.
        /// </summary>
        /// <param name="cancellationToken">Enables quit early.</param>
        /// <param name="progress">Called as each new leaf nodel is loaded.</param>
        Task LoadNodesAsync(CancellationToken cancellationToken, IProgress<INode> progress);

        /// <summary>
        /// Gets a list of child nodes within the current node.
        /// </summary>
        IEnumerable<INode> Nodes { get; }

    }
}
