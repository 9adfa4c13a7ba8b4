/*
 * Converts a directory user into an SfadiUser for an account, taking identity fields from the user
 * and settings from the rule's user options. A blank company falls back to the options' default,
 * and if validation fails it is replaced by the name Validation returns.
 */
using System;
using System.Linq;

namespace MeldaRix.Lorroro.Extensions
{
	public static class UserExtensions
	{
        public static SfadiUser ToSfadiUser(this IUser user, string accountid, MeldaRixUserOptions userOptions, bool canChangeQuota, RuleQuotaSettings quotaSetting, bool canOperatorSetQuotaLimit)
		{
			// A null user yields null, but userOptions is read without a check and must not be
			// null.
			if (user == null) return null;

			// IsDisabled is the inverse of IsEnabled: false becomes true, and null stays null. The
			// single Email fills both the primary address and the address list.
			var u = new SfadiUser()
			{
				UserID = null,    // UserID, this is unknown in AD
				AccountID = accountid,
				ADGuid = user.ID,
				PrimaryEmail = user.Email,
				EmailAddresses = user.Email,
				FirstName = user.FirstName,
                IsDisabled = user.IsEnabled == null ? null : (bool?)(!user.IsEnabled.GetValueOrDefault()),
				IsEmployee = true,
				LastName = user.LastName,
				SamAccountName = user.SamAccountName,
				UPN = user.UserPrincipalName,
				Company = user.Company,
                // Settings comming from rule (or from defaults if rule comming from previous version of umt)
                DefaultZoneId = userOptions.ZoneID,
                AutoConfirm = userOptions.AutoConfirm,
                CanUseFileBox = userOptions.CanUseFileBox,
                AddToSharedAddressBook = userOptions.AddToSharedAddressBook,
                CanAdminSharedAddressBook = userOptions.CanAdminSharedAddressBook,
                NotifyOnCreate = userOptions.NotifyOnCreate,
                CanCreateRootFolders = userOptions.CanCreateRootFolders,
                CanManageUsers = userOptions.CanManageUsers,
                CanSeeMySettings = userOptions.CanSeeMySettings,
                CanSendDocsForESig = userOptions.CanSendDocsForESig
            };

            // Adjust the company name to be valid
            if (String.IsNullOrWhiteSpace(u.Company))
                u.Company = userOptions.CompanyNameDefault;

            string name, validationErr = "";
            // The validation message is discarded; only the corrected name is kept.
            if (!Validation.IsCompanyNameValid(u.Company, out name, ref validationErr))
                u.Company = name;

            // All three conditions must hold, otherwise no custom limit is set on the user.
            if (canChangeQuota && canOperatorSetQuotaLimit && quotaSetting != null)
                u.SetCustomQuotaLimit(quotaSetting.Limit);

            return u;
        }
    }
}
