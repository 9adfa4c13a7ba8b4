/*
 * Carries an access control view model and a key, which is exposed as Id. Both are marked NotNull,
 * but the constructor does not check them at runtime.
 */
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core;

namespace MeldaRix.Client.ViewModels.Messages
{
    public class ViewAccessControlMessage
    {
        public ViewAccessControlMessage([NotNull] AccessControlViewModel accessControl, [NotNull] string key)
        {
            AccessControl = accessControl;
            Id = key;
        }

        [NotNull]
        public AccessControlViewModel AccessControl { get; }

        [NotNull]
        public string Id { get; }
    }
}
