/*
 * Sends an InvalidNameMessage listing the characters that the URL's provider disallows: the
 * SharePoint set when GetProvider returns "sp", otherwise the CIFS set. A null URL throws
 * ArgumentNullException before any lookup or send.
 */
using System;
using GalaSoft.MvvmLight.Messaging;
using MeldaRix.Api.Client;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Messages;

namespace MeldaRix.Client.ViewModels
{
    public static class Utils
    {
        public static void SendInvalidNameMessage(IMessenger messengerInstance, [NullGuardEx.CheckNull] Uri url, bool isFolder = false)
        {
            if (url == null)
            {
                throw new ArgumentNullException("url", "[NullGuardEx] url is null.");
            }

            string providerName = MeldaRixClient.GetProvider(url);
            string invalidCharacters = providerName == "sp" ? new string(CoreUtils.InvalidSharePointCharacters) : new string(CoreUtils.InvalidCIFSCharacters);

            messengerInstance.Send<InvalidNameMessage>(new InvalidNameMessage(invalidCharacters, providerName, isFolder));
        }
    }
}
