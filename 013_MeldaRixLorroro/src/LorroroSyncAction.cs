/*
 * Holds the state of one sync action against a single target. The constructor fixes the target,
 * the optional change delta and the zone-change flag. The action type places it in the user or
 * group category. Flags are set as the action is checked and committed. The API-call queue, error
 * list and log are created once and exposed without setters, so callers fill them in place.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace MeldaRix.Lorroro
{
	using System.Collections;

	public sealed class LorroroSyncAction
    {
        /// <summary>
        /// The get-only properties return these same instances, so whatever callers enqueue or
        /// append stays with this action.
        /// </summary>
        readonly Queue<ApiCallBase> _apicalls = new Queue<ApiCallBase>();
        readonly List<string> _errors = new List<string>();
        readonly StringBuilder _log = new StringBuilder();

        public LorroroSyncAction(string targetID, SfadiUserDelta changes = null)
        {
            this.TargetID = targetID;
            this.Changes = changes;
            // False when no delta is passed, so callers can test the flag without checking Changes
            // for null.
            this.HasZoneChange = (null != changes && changes.ZoneChanged);
        }

        public string TargetID { get; private set; }
        public SfadiUserDelta Changes { get; private set; }
        public bool HasZoneChange { get; private set; }

        public bool IsAllowed { get; set; }
        public bool HasBeenCommitted { get; set; }

        public SfadiSyncActionType Type { get; set; }

        /// <summary>
        /// Each category property checks five types; a type in neither set gives false for both
        /// properties.
        /// </summary>
        public bool IsUserAction
        {
            get
            {
                return (
                    SfadiSyncActionType.InviteUser == this.Type ||
                    SfadiSyncActionType.DeleteUser == this.Type ||
                    SfadiSyncActionType.DisableUser == this.Type ||
                    SfadiSyncActionType.EnableUser == this.Type ||
                    SfadiSyncActionType.UpdateUser == this.Type
                );
            }
        }
        public bool IsGroupAction
        {
            get
            {
                return (
                    SfadiSyncActionType.AddUsersToGroup == this.Type ||
                    SfadiSyncActionType.CreateGroup == this.Type ||
                    SfadiSyncActionType.DeleteGroup == this.Type ||
                    SfadiSyncActionType.RemoveUsersFromGroup == this.Type ||
                    SfadiSyncActionType.UpdateGroup == this.Type
                );
            }
        }

        public String SafeDesc { get; set; }
        public String SafeName { get; set; }
        public Queue<ApiCallBase> ApiCalls { get { return _apicalls; } }

        public bool HasInvalidChanges { get; set; }
        public bool HasFailedPrerequisite { get; set; }
        public bool Failed { get; set; }
        public List<string> Errors { get { return _errors; } }
        /// <summary>
        /// False for a null, empty or whitespace-only message.
        /// </summary>
        public bool HasMessageForUser { get { return !string.IsNullOrWhiteSpace(MessageForUser); } }
        public String MessageForUser { get; set; }

        public StringBuilder Log { get { return _log; } }
    }
}
