/*
 * Loads an item and exposes its description, its URL and a command that edits the description.
 */
namespace MeldaRix.Client.ViewModels.Services
{
    using System;
    using System.Threading.Tasks;

    using MeldaRix.Api.Client.Models;
    using MeldaRix.Client.Commands;
    using MeldaRix.Client.Core;

    public interface INoteProvider
    {
        Task LoadAsync();

        /// <summary>
        /// ItemUrl carries the NotNull annotation, so callers may use it without a null check.
        /// </summary>
        [NotNull]
        Uri ItemUrl { get; }

        AsyncRelayCommand EditDescriptionCommand { get; }

        Item Item { get; }

        string Description { get; set; }
    }
}
