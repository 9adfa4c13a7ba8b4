/*
 * Moves an existing user to a zone with op edit, the same page and op as the quota update but with
 * a zoneid parameter. The constructor requires a non-blank user id and sets the zone only when
 * zoneid is non-blank, so a blank zone yields a request with just the id. Send reads the JSON
 * reply as a dictionary and reports success when it holds a non-blank "id" string. Exceptions are
 * kept in Error.
 */
using System;
using System.Collections.Generic;
using MeldaRix.Lorroro;

namespace MeldaRix
{
	/// <summary>
	/// This is to update an existing meldarix user on meldarix. Has to be associated with a SFADI Accounts.  Talks to the serverside code: users.aspx?op=edit 
	/// </summary>
	public sealed class UpdateUserZoneApiCall : ApiCallBase
	{
		public UpdateUserZoneApiCall(string userid, string zoneid)
		{
			if (string.IsNullOrWhiteSpace(userid))
			{
				throw new ArgumentNullException("userid");
			}
			this.SetUserId(userid);
			// A blank zoneid is skipped rather than rejected, and SetZoneId can still add one
			// later.
			if (!string.IsNullOrWhiteSpace(zoneid))
			{
				this.SetZoneId(zoneid);
			}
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
			_safeDesc = string.Format("{0}: {1}", _safeDescBase, id);
		}
		public void SetZoneId(string zoneId)
		{
			this._SetParamValue("zoneid", zoneId, true);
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
				// The success rule is the same as for the quota update: the reply's id must be a
				// non-blank string.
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
		const string _safeDescBase = "Update User Zone";
		string _safeDesc = "Update User Zone";

	} 

}
