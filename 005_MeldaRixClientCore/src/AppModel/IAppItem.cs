/*
 * App-side item contract combining IAutoNotifier, equality with an Item, and CanLoad.
 */
using System;
using AutoNotifier;
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.Core.AppModel
{
    public interface IAppItem : IAutoNotifier, IEquatable<Item>
    {
        bool CanLoad { get; }
    }
}
