/*
 * Page navigation with back and forward history, home, refresh, and tracking of history entries by
 * hash strings.
 */
namespace MeldaRix.Client.ViewModels.Services
{
    using System;

    using MeldaRix.Api.Client.Models;

    public interface INavigationService
    {
        void Navigate(ODataObject item, object navigationParameter = null);

        /// <summary>
        /// Navigates by page type through IPage, with an optional object id and an optional
        /// parameter.
        /// </summary>
        void Navigate(IPage nav, ODataObject navigationId = null, object navigationParameter = null);

        void GoBack();

        void GoHome();

        void GoForward();

        bool CanGoBack { get; }

        bool CanGoForward { get; }

        void ClearBackStack();

        string GetCurrentHash();

        bool RemoveUntilHashReached(string hash);

        /// <summary>
        /// Returns whether the hash is found and outputs its position through backstackPosition.
        /// </summary>
        bool BackStackContainsHash(string hash, out int backstackPosition);

        void Refresh();

        /// <summary>
        /// A settable handler property rather than an event, called with an object argument.
        /// </summary>
        EventHandler<object> AboutToNavigate { get; set; }
    }
}
