/*
 * Extension methods that turn a desired MeldaRix user or group into a LorroroSyncAction keyed by
 * an AD GUID, holding an ordered queue of API calls. Each builder sets the action type and display
 * names, then enqueues one or more calls in an order the server relies on. Any failure while
 * building the calls is wrapped in an exception naming the action kind. The group builders enforce
 * a hard member limit and split member changes that exceed a per-call limit, using Partition.
 */
namespace MeldaRix.Lorroro
{
    using System;
    using System.Diagnostics;
    using System.Linq;

    public static class SyncActionHelpers
    {
        /// <summary>
        /// Members allowed in one distribution group; a larger desired group marks its action
        /// invalid.
        /// </summary>
        public const int GroupMemberHardLimit = 2000;
        /// <summary>
        /// Default maximum number of contact changes sent in one group API call.
        /// </summary>
        public const int GroupContactListSingleCallLimit = 250;
        /// <summary>
        /// Shown to the user when a new group is created without its members because they exceed
        /// the per-call limit.
        /// </summary>
        public const string GroupContactListSingleCallLimitExceededOnCreateMessage = "Since you are trying to add 250+ users to the group that was just created in MeldaRix, you will need to refresh and commit the UMT rules a second time.";

        /// <summary>
        /// A single call disables the account; the action is keyed by the user's ADGuid, while the
        /// API call is addressed by UserID.
        /// </summary>
        public static LorroroSyncAction GetDisableUserAction(this SfadiUser user)
        {
            var rtn = new LorroroSyncAction(user.ADGuid)
            {
                Type = SfadiSyncActionType.DisableUser,
                SafeName = user.SafeDesc,
                SafeDesc = $"Disable User [ {user.SafeDesc} ]",
            };
            try
            {
                var apiCall = new UpdateUserApiCall(user.UserID);
                apiCall.SetIsDisabled(true);
                rtn.ApiCalls.Enqueue(apiCall);
            }
            catch (Exception e)
            {
                throw new Exception("Failed to make DisableUser action.", e);
            }
            return rtn;
        }

        /// <summary>
        /// Mirror of GetDisableUserAction that clears the disabled flag.
        /// </summary>
        public static LorroroSyncAction GetEnableUserAction(this SfadiUser user)
        {
            var rtn = new LorroroSyncAction(user.ADGuid)
            {
                Type = SfadiSyncActionType.EnableUser,
                SafeName = user.SafeDesc,
                SafeDesc = $"Enable User [ {user.SafeDesc}] ",
            };
            try
            {
                var userId = user.UserID;
                var apiCall = new UpdateUserApiCall(userId);
                apiCall.SetIsDisabled(false);
                rtn.ApiCalls.Enqueue(apiCall);
            }
            catch (Exception e)
            {
                throw new Exception("Failed to make EnableUser action.", e);
            }
            return rtn;
        }

        /// <summary>
        /// Queues two calls in order: create the account, then write the AD link fields; the
        /// action's Log records whether a zone was applied.
        /// </summary>
        public static LorroroSyncAction GetCreateUserAction(this SfadiUser user, bool canOperatorSetZone)
        {
            var rtn = new LorroroSyncAction(user.ADGuid)
            {
                Type = SfadiSyncActionType.CreateUser,
                SafeName = user.SafeDesc,
                SafeDesc = $"Create User [ {user.SafeDesc} ]"
            };
            rtn.Log.AppendFormat("GetCreateUserAction: {0} |", user.SafeDesc);

            try
            {
                var createUserApiCall = new CreateUserApiCall(user)
                {
                    IsLongCall = true,
                };

                // The zone is set only when the operator may set zones and an ID is present;
                // otherwise the log explains why it was not.
                if (canOperatorSetZone && !string.IsNullOrEmpty(user.DefaultZoneId))
                {
                    rtn.Log.AppendFormat("  Setting Zone ID = {0}", user.DefaultZoneId);
                    createUserApiCall.SetZone(user.DefaultZoneId);
                }
                else
                {
                    rtn.Log.Append("  ** NOT Setting Zone:");
                    rtn.Log.AppendFormat("  Can Operator Set Zone = {0}", canOperatorSetZone);

                    var req = "UNKNOWN";
                    // The label says why no zone was set: NULL, EMPTY, WHITESPACE, or the ID
                    // itself when only the operator flag blocked it.
                    req = user.DefaultZoneId == null
                        ? "NULL" : string.IsNullOrEmpty(user.DefaultZoneId)
                            ? "EMPTY" : string.IsNullOrWhiteSpace(user.DefaultZoneId)
                                ? "WHITESPACE" : user.DefaultZoneId;
                    rtn.Log.AppendFormat("  |  Requested Zone ID = {0}", req);
                }

                rtn.ApiCalls.Enqueue(createUserApiCall);

                // Braced GUID, so ADGuid abc gives {abc}; it is also the fallback for a blank UPN
                // or SamAccountName.
                var adGuidString = $"{'{'}{user.ADGuid}{'}'}";
                var setUserApiCall = new SetUserSfadiApiCall(
                    user.PrimaryEmail,
                    user.ADGuid,
                    string.IsNullOrWhiteSpace(user.UPN) ? adGuidString : user.UPN,
                    string.IsNullOrWhiteSpace(user.SamAccountName) ? adGuidString : user.SamAccountName,
                    adGuidString);
                // A null AutoConfirm defaults to auto-confirming.
                setUserApiCall.SetAutoConfirm(user.AutoConfirm ?? true);
                rtn.ApiCalls.Enqueue(setUserApiCall);
            }
            catch (Exception e)
            {
                throw new Exception("Failed to make CreateUser action.", e);
            }

            return rtn;
        }

        /// <summary>
        /// All field changes go into one UpdateUserApiCall, followed when needed by a zone call and
        /// a welcome resend.
        /// </summary>
        public static LorroroSyncAction GetUpdateUserAction(this SfadiUser desired, SfadiUserDelta changes)
        {
            var rtn = new LorroroSyncAction(desired.ADGuid, changes)
            {
                Type = SfadiSyncActionType.UpdateUser,
                SafeName = desired.SafeDesc,
                SafeDesc = $"Update User [ {desired.SafeDesc} ]",
            };

            try
            {
                // IsDisabled must have a value even when DisabledChanged is false, or building
                // fails.
                if (!desired.IsDisabled.HasValue)
                {
                    throw new ArgumentException("Desired user's 'IsDisabled' field does not have a value.");
                }

                var apiCall = new UpdateUserApiCall(desired.UserID);

                // LinkExisting writes the AD GUID onto an existing MeldaRix user.
                if (changes.LinkExisting)
                {
                    apiCall.SetADGuid(desired.ADGuid);
                }

                if (changes.DisabledChanged)
                {
                    apiCall.SetIsDisabled(desired.IsDisabled.Value);
                }
                if (changes.FirstNameChanged)
                {
                    apiCall.SetFirstName(desired.FirstName);
                }
                if (changes.LastNameChanged)
                {
                    apiCall.SetLastName(desired.LastName);
                }
                if (changes.PrimaryEmailChanged)
                {
                    apiCall.SetPrimaryEmail(desired.PrimaryEmail);
                    // A primary email change marks the call as long-running.
                    apiCall.IsLongCall = true;
                }
                if (changes.CompanyChanged)
                {
                    apiCall.SetCompany(desired.Company);
                }
                if (changes.QuotaChanged)
                {
                    apiCall.SetQuotaLimit(desired.CustomQuotaLimit);
                }
                if (changes.PromoteClient)
                {
                    // NOTE - do not change call order, needs to be set to client before any of the client permission items will be applied.
                    apiCall.SetPromoteClient();

                    // Permissions that are null on the desired user default to false when
                    // promoting.
                    apiCall.SetAddToSharedAddressBook(desired.AddToSharedAddressBook ?? false);
                    apiCall.SetCanAdminSharedAddressBook(desired.CanAdminSharedAddressBook ?? false);
                    apiCall.SetCanCreateRootFolders(desired.CanCreateRootFolders ?? false);
                    apiCall.SetCanManageUsers(desired.CanManageUsers ?? false);
                    apiCall.SetCanSeeMySettings(desired.CanSeeMySettings ?? false);
                    apiCall.SetUseFileBox(desired.CanUseFileBox ?? false);
                    apiCall.SetCanSendDocsForESig(desired.CanSendDocsForESig ?? false);
                }

                rtn.ApiCalls.Enqueue(apiCall);


                // SPECIAL HANDLING FOR ZONES
                //  Due to how zones are tied to users, we have to set the Zone on the account AFTER it has been promoted, else it will be overwritten with the clients existing zone.
                //  If we are not promoting the account, but changing the zone, we will set it again to be safe.

                if (changes.ZoneChanged || changes.PromoteClient)
                {
                    // The zone call is queued after the main update so a promotion cannot
                    // overwrite it; a promotion with no zone change still resends DefaultZoneId.
                    rtn.ApiCalls.Enqueue(new UpdateUserZoneApiCall(desired.UserID, desired.DefaultZoneId));
                }

                if (changes.PromoteClient && (desired.NotifyOnCreate ?? false))
                {
                    // The welcome email is resent only on promotion with NotifyOnCreate true, and
                    // null counts as false.
                    rtn.ApiCalls.Enqueue(new ResendWelcomeApiCall(desired.UserID));
                }
            }
            catch (Exception e)
            {
                throw new Exception("Failed to make EditUser action.", e);
            }

            return rtn;
        }

        /// <summary>
        /// The action is keyed by the new GUID rather than the user's current ADGuid; a blank GUID
        /// throws before any action is built.
        /// </summary>
        public static LorroroSyncAction GetResetUserLinkAction(this SfadiUser meldaRixUser, string newAdGuid)
        {
            if (string.IsNullOrWhiteSpace(newAdGuid))
            {
                throw new ArgumentNullException(nameof(newAdGuid));
            }

            var rtn = new LorroroSyncAction(newAdGuid)
            {
                Type = SfadiSyncActionType.ResetUserLink,
                SafeName = meldaRixUser.SafeDesc,
                SafeDesc = "Reset User Link [ " + meldaRixUser.SafeDesc + " ]"
            };

            try
            {
                var apiCall = new UpdateUserApiCall(meldaRixUser.UserID);
                apiCall.SetADGuid(newAdGuid);
                rtn.ApiCalls.Enqueue(apiCall);
            }
            catch (Exception e)
            {
                throw new Exception("Failed to make ResetUserLink action.", e);
            }

            return rtn;
        }

        /// <summary>
        /// When the members exceed contactListSingleCallLimit, the group is created empty and its
        /// members are left for a later commit.
        /// </summary>
        public static LorroroSyncAction GetCreateGroupAction(this SfadiGroup desired, int contactListSingleCallLimit = GroupContactListSingleCallLimit)
        {
            if (desired == null)
            {
                throw new ArgumentNullException(nameof(desired));
            }

            var rtn = new LorroroSyncAction(desired.ADGuid)
            {
                Type = SfadiSyncActionType.CreateGroup,
                SafeName = desired.SafeDesc,
                SafeDesc = $"Create Group [ {desired.SafeDesc} ]"
            };

            try
            {
                if (desired.MemberEmails.Count > GroupMemberHardLimit)
                {
                    // Over-limit groups are flagged invalid, but unlike GetUpdateGroupAction the
                    // create call is still built.
                    rtn.HasInvalidChanges = true;
                    rtn.Errors.Add($"Desired Group contains more members than the hard limit of {GroupMemberHardLimit:N0} allowed per Distribution Group in MeldaRix.");
                }

                var createGroupCall = new CreateGroupApiCall(desired.Name)
                {
                    IsLongCall = true,
                };
                createGroupCall.SetADGuid(desired.ADGuid);

                var emailsArray = desired.MemberEmails.ToArray();
                // With 300 members against the default 250, the group is created empty and
                // MessageForUser is set; 250 or fewer go into the create call.
                if (emailsArray.Length > contactListSingleCallLimit)
                {
                    rtn.ApiCalls.Enqueue(createGroupCall);
                    // Six indents followed by six unindents leave the trace indent level
                    // unchanged.
                    Trace.Indent();
                    Trace.Indent();
                    Trace.Indent();
                    Trace.Indent();
                    Trace.Indent();
                    Trace.Indent();
                    Trace.WriteLine($"** GetCreateGroupAction - Initial contact list [ {emailsArray.Length} members ] exceeds Per-Call Size Limit = {contactListSingleCallLimit}");
                    Trace.WriteLine("**   UMT Rules will need to be refreshed & committed a second time in order to add members to this group.");
                    Trace.Unindent();
                    Trace.Unindent();
                    Trace.Unindent();
                    Trace.Unindent();
                    Trace.Unindent();
                    Trace.Unindent();
                    rtn.MessageForUser = GroupContactListSingleCallLimitExceededOnCreateMessage;
                }
                else
                {
                    createGroupCall.SetContactsToAdd(emailsArray);
                    rtn.ApiCalls.Enqueue(createGroupCall);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Failed to make CreateGroup action.", e);
            }

            return rtn;
        }

        /// <summary>
        /// Member changes above the per-call limit are split into several calls, with removals
        /// before additions.
        /// </summary>
        public static LorroroSyncAction GetUpdateGroupAction(this SfadiGroup desired, SfadiGroupDelta changes, int contactListSingleCallLimit = GroupContactListSingleCallLimit)
        {
            var rtn = new LorroroSyncAction(desired.ADGuid)
            {
                Type = SfadiSyncActionType.UpdateGroup,
                SafeName = desired.SafeDesc,
                SafeDesc = $"Update Group [ {desired.SafeDesc} ]",
            };

            try
            {
                if (desired.MemberEmails.Count > GroupMemberHardLimit)
                {
                    rtn.HasInvalidChanges = true;
                    rtn.Errors.Add($"Desired Group contains more members than the hard limit of {GroupMemberHardLimit:N0} allowed per Distribution Group in MeldaRix.");
                    // Returns early with no API calls, so the invalid action queues nothing.
                    return rtn;
                }

                var apiCall = new UpdateGroupApiCall(desired.GroupId);

                if (changes.NameChanged)
                {
                    apiCall.SetName(desired.Name);
                }

                // A list counts only when its flag is set; otherwise an empty array keeps the sum
                // below correct.
                var addedArray = changes.MembersAdded ? changes.AddMemberIDs : new string[0];
                var removedArray = changes.MembersRemoved ? changes.RemoveMemberIDs : new string[0];

                // The limit applies to the combined size: 400 removals and 100 additions at 250
                // give 500, so the calls are the base call, removes of 250 and 150, then an add of
                // 100.
                if (addedArray.Length + removedArray.Length > contactListSingleCallLimit)
                {
                    // The base call goes first and carries only the name change, if any.
                    rtn.ApiCalls.Enqueue(apiCall);
                    Trace.Indent();
                    Trace.Indent();
                    Trace.Indent();
                    Trace.Indent();
                    Trace.Indent();
                    Trace.Indent();
                    Trace.WriteLine($"** GetUpdateGroupAction - Splitting [ {addedArray.Length + removedArray.Length:N0} ] group contact changes into multiple API calls:  Per-Call Limit = {contactListSingleCallLimit:N0}");

                    if (changes.MembersRemoved)
                    {
                        foreach (var chunk in removedArray.Partition(contactListSingleCallLimit))
                        {
                            var removeChangeCall = new UpdateGroupApiCall(desired.GroupId)
                            {
                                IsLongCall = true,
                            };
                            removeChangeCall.SetContactsToRemove(chunk.ToArray());
                            rtn.ApiCalls.Enqueue(removeChangeCall);
                        }
                    }

                    if (changes.MembersAdded)
                    {
                        foreach (var chunk in addedArray.Partition(contactListSingleCallLimit))
                        {
                            var addChangeCall = new UpdateGroupApiCall(desired.GroupId)
                            {
                                IsLongCall = true,
                            };
                            addChangeCall.SetContactsToAdd(chunk.ToArray());
                            rtn.ApiCalls.Enqueue(addChangeCall);
                        }
                    }
                    
                    Trace.Unindent();
                    Trace.Unindent();
                    Trace.Unindent();
                    Trace.Unindent();
                    Trace.Unindent();
                    Trace.Unindent();
                }
                else
                {
                    // Within the limit, one call carries both lists and the name change.
                    if (changes.MembersRemoved)
                    {
                        apiCall.SetContactsToRemove(changes.RemoveMemberIDs);
                        apiCall.IsLongCall = true;
                    }
                    if (changes.MembersAdded)
                    {
                        apiCall.SetContactsToAdd(changes.AddMemberIDs);
                        apiCall.IsLongCall = true;
                    }
                    rtn.ApiCalls.Enqueue(apiCall);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Failed to make UpdateGroup action.", e);
            }

            return rtn;
        }

        public static LorroroSyncAction GetResetGroupLinkAction(this SfadiGroup meldaRixUser, string newAdGuid)
        {
            // The action is keyed by the new GUID and sends a single group update that sets it on
            // the MeldaRix group.
            var rtn = new LorroroSyncAction(newAdGuid)
            {
                Type = SfadiSyncActionType.UpdateGroup,
                SafeName = meldaRixUser.SafeDesc,
                SafeDesc = "Reset Group Link [ " + meldaRixUser.SafeDesc + " ]"
            };

            try
            {
                var apiCall = new UpdateGroupApiCall(meldaRixUser.GroupId);
                apiCall.SetADGuid(newAdGuid);
                rtn.ApiCalls.Enqueue(apiCall);
            }
            catch (Exception e)
            {
                throw new Exception("Failed to make UpdateGroup action.", e);
            }
            
            return rtn;
        }
    }
}
