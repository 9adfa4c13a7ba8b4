/*
 * Wraps one sync action as a list item whose display strings are computed in FillDisplay from the
 * action's type. FillDisplay runs in the constructor and again whenever the base class reselects
 * the item. It first lets the base mark the item filled. It then takes DisplayText from the
 * action's SafeDesc and picks ChangeDescription, and for some types ActionText and TargetTypeText,
 * in a switch on ActionType.
 */
using System;

namespace MeldaRix.Lorroro
{
    public sealed class DisplayAction :
        DisplayItem
    {
        /// <summary>
        /// Backing field for ChangeDescription; it starts as an empty string, and every branch of
        /// FillDisplay's switch overwrites it.
        /// </summary>
        private string _changeDesc = "";

        public DisplayAction(SfadiSyncAction a)
        {
            this.Action = a;
            // Must follow the assignment to Action, because FillDisplay reads both Action and
            // ActionType.
            FillDisplay();
        }

        public SfadiSyncAction Action { get; private set; }

        /// <summary>
        /// Read from Action on every get, so Action must be non-null whenever this or FillDisplay's
        /// switch runs.
        /// </summary>
        public SfadiSyncActionType ActionType
        {
            get
            {
                return this.Action.Type;
            }
        }

        /// <summary>
        /// Only the create-user, update-user and two group cases in FillDisplay set these two;
        /// other action types leave them as they were, which is null on a fresh instance.
        /// </summary>
        public string ActionText { get; private set; }
        public string TargetTypeText { get; private set; }

        public string ChangeDescription
        {
            get
            {
                return _changeDesc;
            }
            private set
            {
                _changeDesc = value;
                // Raises the change notification so a bound view picks up the new description when
                // FillDisplay runs again on reselection.
                OnPropertyChanged("ChangeDescription");
            }
        }

        public override void FillDisplay()
        {
            base.FillDisplay();

            // SafeDesc becomes the item's main text, with "Unknown" when Action is null.
            this.DisplayText = this.Action != null ? this.Action.SafeDesc : "Unknown";
            switch (this.ActionType)
            {
                case SfadiSyncActionType.CREATE_SFADI_USER:
                    this.ChangeDescription = "Create User";
                    ActionText = "Create";
                    TargetTypeText = "User";
                    break;

                case SfadiSyncActionType.DISABLE_SFADI_USER:
                    this.ChangeDescription = "Disable User";
                    break;
                case SfadiSyncActionType.DELETE_SFADI_USER:
                    this.ChangeDescription = "Delete User";
                    break;
                case SfadiSyncActionType.ENABLE_SFADI_USER:
                    this.ChangeDescription = "Enable User";
                    break;
                case SfadiSyncActionType.UPDATE_SFADI_USER:
                    this.ChangeDescription = "Update User";
                    ActionText = "Update";
                    TargetTypeText = "User";
                    break;

                case SfadiSyncActionType.CREATE_SFADI_GROUP:
                    this.ChangeDescription = "Update Group";
                    ActionText = "Update";
                    TargetTypeText = "Group";

                    break;
                case SfadiSyncActionType.UPDATE_SFADI_GROUP:
                    this.ChangeDescription = "Update Group";
                    ActionText = "Update";
                    TargetTypeText = "Group";

                    break;

                case SfadiSyncActionType.ADD_MEMBERS_TO_GROUP:
                    this.ChangeDescription = "Add Members to Group";
                    break;
                case SfadiSyncActionType.REMOVE_MEMBERS_FROM_GROUP:
                    this.ChangeDescription = "Remove Members from Group";
                    break;

                case SfadiSyncActionType.DELETE_SFADI_GROUP:
                    this.ChangeDescription = "Delete Group";
                    break;

                // Any type not listed above shows "Unknown" and leaves ActionText and
                // TargetTypeText unchanged.
                default:
                    this.ChangeDescription = "Unknown";
                    break;
            }
        }
    }
}
