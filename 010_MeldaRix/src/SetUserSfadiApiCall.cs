/*
 * Sends a user's identifiers (adguid, upn, samname, altname) to be stored against the user's
 * email. The constructor demands all five values, non-blank, and writes each into its request
 * parameter. SetAutoConfirm adds an optional confirm flag. Send returns the JSON reply itself as
 * its boolean result, so a reply of false means the server declined. Exceptions are kept in Error
 * and also give false.
 */
using MeldaRix.Lorroro;
using System;
using System.Collections.Generic;
using System.Web;

namespace MeldaRix
{
	/// <summary>
	/// This is to upsert User properties for the SFADI Accounts on MeldaRix.  talks to the serverside code: UsersApi/users.aspx?op=sfadiset
	/// </summary>
	public sealed class SetUserSfadiApiCall : ApiCallBase
	{
		public SetUserSfadiApiCall(string email, string adguid, string upn, string sam, string altname)
		{
			// All five values are checked before any is set, matching the five names in
			// _requiredParams.
			if (string.IsNullOrWhiteSpace(email))
				throw new ArgumentNullException("email");
			if (string.IsNullOrWhiteSpace(adguid))
				throw new ArgumentNullException("adguid");
			if (string.IsNullOrWhiteSpace(upn))
				throw new ArgumentNullException("upn");
			if (string.IsNullOrWhiteSpace(sam))
				throw new ArgumentNullException("sam");
			if (string.IsNullOrWhiteSpace(altname))
				throw new ArgumentNullException("altname");

			this.SetEmail(email);
			this.SetADGuid(adguid);
			this.SetUPN(upn);
			this.SetSamAccountName(sam);
			this.SetAltName(altname);
		}

		public override string Page
		{
			get { return "users.aspx"; }
		}
		public override string Op
		{
			get { return "sfadiset"; }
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
		/// <summary>
		/// samname is the parameter name that SetSamAccountName writes the sam value under.
		/// </summary>
		private static readonly string[] _requiredParams = new[] { "email", "adguid", "upn", "samname", "altname" };
		public override IEnumerable<string> RequiredParameters
		{
			get
			{
				return _requiredParams;
			}
		}

		public void SetEmail(string email)
		{
			this._SetParamValue("email", email, true);
			// SafeDesc is rebuilt from the base on each call, so an email of jo gives "Set User AD
			// Properties: jo" with no repeated prefix.
			_safeDesc = string.Format("{0}: {1}", _safeDescBase, email);
		}
		public void SetADGuid(string adguid)
		{
			this._SetParamValue("adguid", adguid, true);
		}
		public void SetUPN(string upn)
		{
			this._SetParamValue("upn", upn, true);
		}
		public void SetSamAccountName(string sam)
		{
			this._SetParamValue("samname", sam, true);
		}
		public void SetAltName(string alt)
		{
			this._SetParamValue("altname", alt, true);
		}

		public void SetAutoConfirm(bool confirm)
		{
			this._SetParamValue("confirm", confirm);
		}


		public override string SafeDesc
		{
			get { return _safeDesc; }
		}

		public override bool Send(Func<ApiCallBase, System.Net.HttpWebResponse> apiCaller)
		{
			try
			{
				return SetSfadi(apiCaller);
			}
			catch (Exception ex)
			{
				this.Error = ex;
				return false;
			}
		}

		private bool SetSfadi(Func<ApiCallBase, System.Net.HttpWebResponse> apiCaller)
		{
			if (apiCaller == null)
			{
				throw new ArgumentNullException("apiCaller");
			}
			// The deserialized boolean becomes Send's result directly, with no further check.
			return GetValueFromJsonResponse<bool>(apiCaller);
		}
		const string _safeDescBase = "Set User AD Properties";
		string _safeDesc = "Set User AD Properties";
	} 

}
