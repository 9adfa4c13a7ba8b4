/*
 * Carries a generated link with the items it was generated for, both stored as given.
 */
using System;
using System.Collections.Generic;
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.Core.Messages
{
    public class LinkGenerationCompleteMessage
    {
        public LinkGenerationCompleteMessage(Uri link, IEnumerable<Item> items)
        {
            Link = link;
            Items = items;
        }

        public Uri Link { get; }

        public IEnumerable<Item> Items { get; }
    }
}
