/*
 * Carries a list of access control view models to edit. The list is stored as given, not copied.
 */
using System.Collections.Generic;

namespace MeldaRix.Client.ViewModels.Messages
{
    public class EditAccessControlsMessage
    {
        public EditAccessControlsMessage(IList<AccessControlViewModel> accessControls)
        {
            AccessControls = accessControls;
        }

        public readonly IList<AccessControlViewModel> AccessControls;
    }
}
