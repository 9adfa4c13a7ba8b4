/*
 * Changes the quota limit of an existing user with op edit. The constructor requires a non-blank
 * user id. SetQuotaLimit then adds the limit; a null limit leaves it out, so the request carries
 * only the id. Send reads the JSON reply as a dictionary and succeeds when it holds a non-blank
 * "id" string. Any exception is stored in Error.
 */
using MeldaRix.Lorroro;
using MeldaRix.Lorroro.Quotas;
using System;
using System.Collections.Generic;
using System.Web;

namespace MeldaRix
{
	/// <summary>
	/// This is to update an existing meldarix user's quota on meldarix. Has to be associated with a SFADI Accounts.  Talks to the serverside code: users.aspx?op=edit 
	/// </summary>
	public sealed class UpdateUserQuotaApiCall : ApiCallBase
	{
		public UpdateUserQuotaApiCall(string userid)
		{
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
			get { return "edit"; }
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
			// For an id of 42, SafeDesc reads "Update User Quota: 42".
			_safeDesc = string.Format("{0}: {1}", _safeDescBase, id);
		}
		public void SetQuotaLimit(int? limitGb)
		{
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
				if (apiCaller == null)
				{
					throw new ArgumentNullException("apiCaller");
				}
				string ret = null;
				var dict = GetValueFromJsonResponse<Dictionary<string, object>>(apiCaller);
				// A null dictionary or a missing id leaves ret null, giving false. A non-string id
				// makes the cast throw, and the catch records it.
				if (dict != null && dict.TryGetValue("id", out var id))
					ret = (string)id;
				return !string.IsNullOrWhiteSpace(ret);
			}
			catch (Exception ex)
			{
				this.Error = ex;
				return false;
			}
		}
		const string _safeDescBase = "Update User Quota";
		string _safeDesc = "Update User Quota";

	} 

}
