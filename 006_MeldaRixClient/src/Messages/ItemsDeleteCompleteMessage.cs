/*
 * Message carrying a list of deleted items; ItemsDeleted is simply that list's Count, so reading
 * it throws when the list is null.
 */
using System.Collections.Generic;
using MeldaRix.Client.Core.Messages;
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.Messages
{
  public class ItemsDeleteCompleteMessage : IDeselectMessage
  {
      public IList<Item> Items { get; private set; }
  
      public int ItemsDeleted
      {
          get
          {
              return Items.Count;
          }
      }

      public ItemsDeleteCompleteMessage(IList<Item> items)
      {
          Items = items;
      }
  }
}
