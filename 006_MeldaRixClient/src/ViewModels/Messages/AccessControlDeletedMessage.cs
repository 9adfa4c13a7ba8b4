/*
 * Carries the access control view model that was deleted, fixed at construction.
 */
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.ViewModels.Messages
{
    public class AccessControlDeletedMessage
    {
        public AccessControlDeletedMessage(AccessControlViewModel accessControl)
        {
            this.AccessControl = accessControl;
        }

        public readonly AccessControlViewModel AccessControl;
    }
}
