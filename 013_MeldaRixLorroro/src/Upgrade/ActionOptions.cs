/*
 * Decides from five flags whether a sync action is permitted. Enabling a user counts as an update,
 * and adding or removing group members counts as a group update. Deletes, null actions and every
 * type without a case are refused.
 */
using System;
using System.Xml.Serialization;

namespace MeldaRix.Lorroro.Upgrade
{
	/// <summary>
	/// Wrapper for holding settings for whitelisted/blacklisted actions used in Export to MeldaRix considerations.
	/// Used in deserialization of application settings
	/// </summary>
	[Serializable]
    [Obsolete]
	public sealed class ActionOptions
	{
		/// <summary>
		/// A flag missing from the deserialized settings stays false, so its matching actions are
		/// refused.
		/// </summary>
		public bool CreateUserAllowed { get; set; }
		public bool UpdateUserAllowed { get; set; }
		public bool DisableUserAllowed { get; set; }
		public bool CreateGroupAllowed { get; set; }
		public bool UpdateGroupAllowed { get; set; }
        
		public bool IsAllowed(LorroroSyncAction a)
		{
			if (a == null)
				return false;

			switch (a.Type)
			{
				case SfadiSyncActionType.CreateUser:
					return CreateUserAllowed;

				case SfadiSyncActionType.UpdateUser:
				case SfadiSyncActionType.EnableUser:
					return UpdateUserAllowed;

				case SfadiSyncActionType.DisableUser:
					return DisableUserAllowed;

				case SfadiSyncActionType.CreateGroup:
					return CreateGroupAllowed;

				case SfadiSyncActionType.UpdateGroup:
				case SfadiSyncActionType.AddUsersToGroup:
				case SfadiSyncActionType.RemoveUsersFromGroup:
					return UpdateGroupAllowed;

				// Deletes are refused whatever the flags say, because no flag covers them.
				case SfadiSyncActionType.DeleteUser:
				case SfadiSyncActionType.DeleteGroup:
					return false;

				default:
					return false;
			}
		}
	}
}
