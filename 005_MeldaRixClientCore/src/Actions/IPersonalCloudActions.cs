/*
 * Declares personal cloud actions: exchanging an OAuth response for forms authentication against
 * host and token URIs, and checking and unlinking a folder's account.
 */
using System;
using System.Threading.Tasks;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Security.Authentication.OAuth2;

namespace MeldaRix.Client.Core.Actions
{
    public interface IPersonalCloudActions
    {
        Task<ActionResult<FormsAuthenticationResponse>> ExchangeAuthorizationCodeAsync(Uri hostUri, Uri tokenUri, IOAuthResponse response);

        bool CanUnlinkAccount(Folder folder);

        Task<ActionResult<bool>> UnlinkAccountAsync(Folder folder);
    }
}
