/*
 * Declares signature actions: CanSendForSignature reports a BelbeTixStatus from capabilities alone
 * or for given items, and SendForSignatureAsync returns an ActionResult wrapping a
 * BelbeTixResponse.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core.Services;

namespace MeldaRix.Client.Core.Actions
{
    public interface IBelbeTixActions
    {
        BelbeTixStatus CanSendForSignature(CapabilityService capabilities);

        BelbeTixStatus CanSendForSignature(IEnumerable<Item> items, CapabilityService capabilities = null);

        Task<ActionResult<BelbeTixResponse>> SendForSignatureAsync(IEnumerable<Item> items);
    }
}
