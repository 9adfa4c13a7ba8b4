/*
 * Identifies a navigation target by the Type of page it shows.
 */
namespace MeldaRix.Client.ViewModels.Services
{
    using System;

    public interface IPage
    {
        Type PageType { get; }
    }
}
