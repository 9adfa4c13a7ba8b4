/*
 * Changes fields of an existing user, keyed by the user id given to the constructor. Only the id
 * is set at construction. Each other Set method adds one parameter, so the request carries only
 * the fields the caller sets. Send reads the JSON reply as a dictionary and treats a non-blank
 * "id" entry as success. The id itself is not kept, and any exception goes to Error.
 */
using MeldaRix.Lorroro;
using System;
using System.Collections.Generic;
using System.Web;

namespace MeldaRix
{
	/// <summary>
	/// This is to update an existing meldarix user on meldarix. Has to be associated with a SFADI Accounts.  Talks to the serverside code: users.aspx?op=set
	/// </summary>
	public sealed class UpdateUserApiCall : ApiCallBase
	{
		public UpdateUserApiCall(string userid)
		{
			// A blank id is rejected at construction, so every instance carries the one parameter
			// listed in _requiredParams.
			if (string.IsNullOrWhiteSpace(userid))
			{
				throw new ArgumentNullException("userid");
			}
			this.SetUserId(userid);
		}

		public override string Page
		{
			get { return "users.aspx"; }
		}
		public override string Op
		{
			get { return "set"; }
		}


		public override bool AuthIdRequired
		{
			get { return true; }
		}
		public override bool ChangesMeldaRixState
		{
			get { return true; }
		}
		public override ApiContentFormat ExpectedDataFormat
		{
			get
			{
				return ApiContentFormat.Json;
			}
		}
		private static readonly string[] _requiredParams = new[] { "id" };
		public override IEnumerable<string> RequiredParameters
		{
			get
			{
				return _requiredParams;
			}
		}

		public void SetUserId(string id)
		{
			this._SetParamValue("id", id, true);
			// For an id of 42, SafeDesc becomes "Update User: 42". It is built from the base, so
			// later calls replace the text rather than append to it.
			_safeDesc = string.Format("{0}: {1}", _safeDescBase, id);
		}
		/// <summary>
		/// Unique identifier in AD.
		/// </summary>
		/// <param name="adguid"></param>
		public void SetADGuid(string adguid)
		{
			this._SetParamValue("adguid", adguid, true);
		}
		public void SetIsDisabled(bool isdisabled)
		{
			this._SetParamValue("disable", isdisabled);
		}
		public void SetFirstName(string fn)
		{
			this._SetParamValue("firstname", fn, true);
		}
		public void SetLastName(string ln)
		{
			this._SetParamValue("lastname", ln, true);
		}
		public void SetPrimaryEmail(string email)
		{
			this._SetParamValue("email", email, true);
		}
		public void SetUPN(string upn)
		{
			this._SetParamValue("upn", upn, true);
		}
		public void SetSamAccountName(string sam)
		{
			this._SetParamValue("samname", sam, true);
		}
		/// <summary>
		/// this will alter the client type of the user.  From CRM to Basic.
		/// </summary>
		public void SetPromoteClient()
		{
			// There is no way to send false here: calling the method is the only way to include
			// promote, and it is always true.
			this._SetParamValue("promote", true);
		}
		public void SetCompany(string company)
		{
			this._SetParamValue("company", company, true);
		}
		public void SetCanCreateRootFolders(bool cancreate)
		{
			this._SetParamValue("createfolders", cancreate);
		}
		public void SetCanManageUsers(bool canManageUsers)
		{
			this._SetParamValue("manageusers", canManageUsers);
		}
		public void SetUseFileBox(bool usefilebox)
		{
			this._SetParamValue("usefilebox", usefilebox);
		}
		public void SetAddToSharedAddressBook(bool addshared)
		{
			this._SetParamValue("addshared", addshared);
		}
		public void SetCanAdminSharedAddressBook(bool adminShared)
		{
			this._SetParamValue("canadminshared", adminShared);
		}
		public void SetCanResetPassword(bool canresetpw)
		{
			this._SetParamValue("canresetpassword", canresetpw);
		}
		public void SetCanSeeMySettings(bool canSeeMySettings)
		{
			this._SetParamValue("canviewmysettings", canSeeMySettings);
		}
		public void SetCanSendDocsForESig(bool canSendDocsForESig) {
			this._SetParamValue("senddocsforesig", canSendDocsForESig);
		}
		public void SetQuotaLimit(int? limitGb)
		{
			// A null limit writes nothing, leaving the quota out of the update.
			if (limitGb != null)
			{
				this._SetParamValue("quotalimit", (int)limitGb, false);
			}
		}

		public override string SafeDesc
		{
			get { return _safeDesc; }
		}

		public override bool Send(Func<ApiCallBase, System.Net.HttpWebResponse> apiCaller)
		{
			try
			{
				// Success depends only on the reply carrying a non-blank id, and the returned
				// value is discarded.
				return !string.IsNullOrWhiteSpace(UpdateUser(apiCaller));
			}
			catch (Exception ex)
			{
				this.Error = ex;
				return false;
			}
		}

		private string UpdateUser(Func<ApiCallBase, System.Net.HttpWebResponse> apiCaller)
		{
			if (apiCaller == null)
			{
				throw new ArgumentNullException("apiCaller");
			}
			var dict = GetValueFromJsonResponse<Dictionary<string, object>>(apiCaller);
			if (dict == null) return null;
			// A missing key gives null, and a non-string value makes the cast throw; Send turns
			// either into false, with any exception in Error.
			if (dict.TryGetValue("id", out var id))
				return (string)id;
			else
				return null;			
		}
		const string _safeDescBase = "Update User";
		string _safeDesc = "Update User";

	} 

}
