/*
 * Classifies an ApiRequest by the entity it targets. When the query names an entity, that name is
 * compared, ignoring case, against an entity name exposed by the query's client. When the query
 * names no entity, the methods instead look for that name anywhere in the composed URI's path and
 * query. Every method returns false when the request has no query. A Download action never counts
 * as an items request. A search needs both the items entity and an action named "Search".
 */
using System;
using MeldaRix.Api.Client.Entities;
using MeldaRix.Api.Client.Requests;

namespace MeldaRix.Client.Extensions
{
    ///<summary>
    ///Extensions to the ApiRequest class
    ///</summary>
    static class BaseReturnRequestExtensions
    {
        ///<summary>
        ///Determines if a request is of type {sf-api}/items
        ///</summary>
        internal static bool IsItemsRequest(this ApiRequest returnRequest)
        {
            var query = returnRequest.QueryBase;
            if (query == null)
            {
                return false;
            }
            // The null-conditional means a query with no action skips this check rather than
            // throwing.
            if (query.GetAction()?.ActionName == "Download")
            {
                return false;
            }
            if (query.GetEntity() == null)
            {
                // This is a substring test ignoring case, so a path that contains the items entity
                // name inside a longer segment also returns true.
                return returnRequest.GetComposedUri().PathAndQuery.IndexOf(returnRequest.QueryBase.Client.Items.Entity, StringComparison.OrdinalIgnoreCase) > -1;
            }
            return query.GetEntity().Equals(returnRequest.QueryBase.Client.Items.Entity, StringComparison.OrdinalIgnoreCase);
        }

        ///<summary>
        ///Determines if a request is of type {sf-api}/favoritefolders
        ///</summary>
        internal static bool IsFavoritesRequest(this ApiRequest returnRequest)
        {
            var query = returnRequest.QueryBase;
            if (query == null)
            {
                return false;
            }
            if (query.GetEntity() == null)
            {
                return returnRequest.GetComposedUri().PathAndQuery.IndexOf(returnRequest.QueryBase.Client.FavoriteFolders.Entity, StringComparison.OrdinalIgnoreCase) > -1;
            }
            return query.GetEntity().Equals(returnRequest.QueryBase.Client.FavoriteFolders.Entity, StringComparison.OrdinalIgnoreCase);
        }

        ///<summary>
        ///Determines if a request is of type {sf-api}/favorites
        ///</summary>
        internal static bool IsFavoritesEntityRequest(this ApiRequest returnRequest)
        {
            var query = returnRequest.QueryBase;
            if (query == null)
            {
                return false;
            }
            if (query.GetEntity() == null)
            {
                return returnRequest.GetComposedUri().PathAndQuery.IndexOf(returnRequest.QueryBase.Client.Favorites.Entity, StringComparison.OrdinalIgnoreCase) > -1;
            }
            return query.GetEntity().Equals(returnRequest.QueryBase.Client.Favorites.Entity, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Applies the same entity-or-URI rule as the methods above, using the capabilities entity
        /// name.
        /// </summary>
        internal static bool IsCapabilitiesRequest(this ApiRequest returnRequest)
        {
            var query = returnRequest.QueryBase;
            if (query == null)
            {
                return false;
            }
            if (query.GetEntity() == null)
            {
                return returnRequest.GetComposedUri().PathAndQuery.IndexOf(returnRequest.QueryBase.Client.Capabilities.Entity, StringComparison.OrdinalIgnoreCase) > -1;
            }
            return query.GetEntity().Equals(returnRequest.QueryBase.Client.Capabilities.Entity, StringComparison.OrdinalIgnoreCase);
        }

        internal static bool IsSearchRequest(this ApiRequest returnRequest)
        {
            var query = returnRequest.QueryBase;
            if (query == null)
            {
                return false;
            }
            // Unlike the other methods, there is no URI fallback here, so a query without an
            // entity is never treated as a search.
            if (query.GetEntity() == null)
            {
                return false;
            }
            if (query.GetAction() == null || string.IsNullOrWhiteSpace(query.GetAction().ActionName))
            {
                return false;
            }
            // The entity comparison ignores case, but the action comparison is ordinal, so an
            // action named "search" in lower case returns false.
            return query.GetEntity().Equals(returnRequest.QueryBase.Client.Items.Entity,
                StringComparison.OrdinalIgnoreCase)
                   && query.GetAction().ActionName.Equals("Search");
        }
    }
}
