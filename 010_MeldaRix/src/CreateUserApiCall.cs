/*
 * Builds a request that creates a user from an SfadiUser and reports the id the server assigns.
 * The constructor checks the required fields. It then copies those fields and each optional flag
 * into request parameters through the Set methods. Those methods can also be called afterwards to
 * change values before sending. Send hands the call to the caller-supplied delegate, reads the
 * JSON reply as a dictionary and keeps its "id" entry in UserID. A non-blank id means success, and
 * any exception is stored in Error instead of escaping.
 */
using MeldaRix.Lorroro;
using System;
using System.Collections.Generic;
using System.Web;

namespace MeldaRix
{
	/// <summary>
	/// This is to create a new meldarix user on meldarix.  Has to be associated with a SFADI Accounts.  Talks to the serverside code: users.aspx?op=create 
	/// </summary>
	public sealed class CreateUserApiCall : ApiCallBase
	{
		public CreateUserApiCall(SfadiUser user, bool isemployee = true)
		{
			// Every blank required field is rejected here, before any parameter is set, so a
			// failed construction leaves no half-built request. The four checked fields match the
			// four names in _requiredParams.
			if (user == null)
			{
				throw new ArgumentNullException("user");
			}
			if (string.IsNullOrWhiteSpace(user.PrimaryEmail))
			{
				throw new ArgumentNullException("PrimaryEmail");
			}
			if (string.IsNullOrWhiteSpace(user.FirstName))
			{
				throw new ArgumentNullException("FirstName");
			}
			if (string.IsNullOrWhiteSpace(user.LastName))
			{
				throw new ArgumentNullException("LastName");
			}
			if (string.IsNullOrWhiteSpace(user.Company))
			{
				throw new ArgumentNullException("Company");
			}

			this.SetPrimaryEmail(user.PrimaryEmail); //standard
			this.SetFirstName(user.FirstName); //standard
			this.SetLastName(user.LastName); //standard
			this.SetIsEmployee(isemployee);	//custom to us.
			this.SetCompany(user.Company);			//required!
			// Nullable flags on the user default to false, so an unset flag is still passed to
			// _SetParamValue as false rather than skipped.
			this.SetAddToSharedAddressBook(user.AddToSharedAddressBook ?? false);
			this.SetCanAdminSharedAddressBook(user.CanAdminSharedAddressBook ?? false);
			this.SetCanCreateRootFolders(user.CanCreateRootFolders ?? false);
			this.SetUseFileBox(user.CanUseFileBox ?? false);
			this.SetNotifyOnCreate(user.NotifyOnCreate ?? false);
			this.SetCanManageUsers(user.CanManageUsers ?? false);
			this.SetCanSeeMySettings(user.CanSeeMySettings ?? false);
			// Unlike the flags, a null CustomQuotaLimit is not defaulted, and SetQuotaLimit writes
			// nothing in that case.
			this.SetQuotaLimit(user.CustomQuotaLimit);					
			this.SetCanSendDocsForESig(user.CanSendDocsForESig ?? false);
		}

		public override string Page
		{
			get { return "users.aspx"; }
		}
		public override string Op
		{
			get { return "create"; }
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
		private static readonly string[] _requiredParams = new[] { "email", "firstname", "lastname", "company" };
		public override IEnumerable<string> RequiredParameters
		{
			get
			{
				return _requiredParams;
			}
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
			// SafeDesc is rebuilt from the constant base each time, so calling this twice does not
			// stack text: an email of jo gives "Create User: jo".
			_safeDesc = string.Format("{0}: {1}", _safeDescBase, email);
		}
		public void SetIsEmployee(bool isemp)
		{
			this._SetParamValue("isemployee", isemp);
		}
		public void SetIsAdmin(bool isadmin)
		{
			this._SetParamValue("isadmin", isadmin);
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
		public void SetNotifyOnCreate(bool notify)
		{
			this._SetParamValue("notify", notify);
		}
		public void SetCanCreateRootFolders(bool cancreate)
		{
			this._SetParamValue("createfolders", cancreate);
		}
		public void SetCanManageUsers(bool canManageUsers)
		{
			this._SetParamValue("manageusers", canManageUsers);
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
			// A null limit writes no quotalimit parameter at all, while a value of 10 is stored as
			// the integer 10.
			if (limitGb != null)
			{
				this._SetParamValue("quotalimit", (int)limitGb, false);
			}			
		}
		public void SetZone(string zoneid)
		{
			// Blank zone ids are skipped silently instead of being sent.
			if(!string.IsNullOrWhiteSpace(zoneid))
				this._SetParamValue("zoneid", zoneid, true);
		}
		public void SetCompany(string company)
		{
			// The constructor already rejects a blank company, so the "unknown" substitute applies
			// only when this setter is called directly.
			this._SetParamValue("company", string.IsNullOrWhiteSpace(company) ? "unknown" : company, true);
		}

		public string UserID { get; private set; }
		public override bool Send(Func<ApiCallBase, System.Net.HttpWebResponse> apiCaller)
		{
			try
			{
				// UserID is cleared first, so a failed or throwing send never leaves the id from
				// an earlier send visible.
				UserID = null;
				UserID = CreateUser(apiCaller);
				return !string.IsNullOrWhiteSpace(UserID);
			}
			catch (Exception ex)
			{
				this.Error = ex;
				return false;
			}
		}

		private string CreateUser(Func<ApiCallBase, System.Net.HttpWebResponse> apiCaller)
		{
			if (apiCaller == null)
			{
				throw new ArgumentNullException("apiCaller");
			}
			var dict = GetValueFromJsonResponse<Dictionary<string, object>>(apiCaller);
			if (dict == null) return null;
			// A missing "id" key gives null, which Send reports as failure. A value that is not a
			// string makes the cast throw, and Send stores that exception in Error.
			if (dict.TryGetValue("id", out var id))
				return (string)id;
			else
				return null;			
		}

		const string _safeDescBase = "Create User";
		string _safeDesc = "Create User";
		public override string SafeDesc
		{
			get { return _safeDesc; }
		}
	} 

}
