/*
 * Carries the destination folder and the outcome of a copy, with the copied items in the result.
 */
using System.Collections.Generic;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core.Actions;

namespace MeldaRix.Client.Core.Messages
{
    public class CopyItemsCompleteMessage
    {
        public CopyItemsCompleteMessage(Folder destination, ActionResult<List<Item>> result)
        {
            Destination = destination;
            Result = result;
        }

        public Folder Destination { get; }

        public ActionResult<List<Item>> Result { get; }
    }
}
