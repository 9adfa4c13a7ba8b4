/*
 * Base for messages that carry a set of items; the protected constructor lets only derived
 * messages supply that set.
 */
using System.Collections.Generic;
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.ViewModels.Messages
{
    public abstract class ItemsMessageBase
    {
        protected ItemsMessageBase(IEnumerable<Item> items)
        {
            Items = items;
        }

        public IEnumerable<Item> Items { get; }
    }
}
