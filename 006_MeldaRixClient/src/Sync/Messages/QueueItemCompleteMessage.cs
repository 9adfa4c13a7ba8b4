/*
 * Carries the result of a finished transfer group: a copy of its child transfer status messages
 * plus an overall status. The group item, group id and transfer type are taken from the first
 * child's queue item.
 */
using System;
using NullGuardEx;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.Sync.Messages
{
    public class QueueItemCompleteMessage
    {
        public Item Group { get; }
        public string GroupId { get; }
        public TransferType Type { get; }
        public TransferStatus Status { get; }
        public ReadOnlyCollection<TransferStatusMessage> Children { get; }

        public QueueItemCompleteMessage([CheckNull] IEnumerable<TransferStatusMessage> children, TransferStatus status)
        {
            if (children == null)
            {
                throw new ArgumentNullException(nameof(children), "[NullGuardEx] children is null.");
            }

            // ToList copies the children, so later changes to the caller's sequence do not show in
            // Children.
            this.Children = new ReadOnlyCollection<TransferStatusMessage>(children.ToList());
            this.Status = status;

            // An empty sequence leaves Group and GroupId null and Type at its default value.
            if (this.Children.Count > 0)
            {
                this.Group = this.Children[0].SyncQueueItem.GroupItem;
                this.GroupId = this.Children[0].SyncQueueItem.GroupId;
                this.Type = this.Children[0].SyncQueueItem.Type;
            }
        }
    }
}
