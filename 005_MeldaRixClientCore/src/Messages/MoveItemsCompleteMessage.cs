/*
 * Carries the outcome of a move: the destination, each item paired with its moved result, and a
 * result value.
 */
using System.Collections.Generic;
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.Core.Messages
{
    public class MovedItemPair
    {
        public MovedItemPair(Item sourceItem, Item movedItem)
        {
            SourceItem = sourceItem;
            MovedItem = movedItem;
        }

        public Item SourceItem { get; }

        public Item MovedItem { get; }
    }

    public class MoveItemsCompleteMessage
    {
        /// <summary>
        /// Leaves Destination and ItemsMoved null and Result at its default, so readers must allow
        /// for empty messages.
        /// </summary>
        public MoveItemsCompleteMessage()
        {
        }

        public MoveItemsCompleteMessage(Folder destination, List<MovedItemPair> itemsMoved, MoveItemsCompleteResult result)
        {
            Destination = destination;
            ItemsMoved = itemsMoved;
            Result = result;
        }

        public Folder Destination { get; }

        /// <summary>
        /// Each pair keeps the item before and after the move, letting receivers swap one for the
        /// other.
        /// </summary>
        public List<MovedItemPair> ItemsMoved { get; }

        public MoveItemsCompleteResult Result { get; }
    }
}
