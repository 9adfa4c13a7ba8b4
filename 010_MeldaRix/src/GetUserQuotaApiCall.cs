/*
 * Reads one user's quota and turns it into a UserQuota. The constructor takes the user id and sets
 * it as the id parameter. Send resets both results, reads the JSON reply as a dictionary into
 * QuotaCR and converts it with CrToQuota. It succeeds only when both results are non-null.
 */
using MeldaRix.Lorroro;
using MeldaRix.Lorroro.Quotas;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace MeldaRix {
	/// <summary>
	/// This is to return info about the Quota for a given meldarix user guid.  Talks to the serverside code: users.aspx?op=getquota&id=
	/// </summary>
	public sealed class GetUserQuotaApiCall : ApiCallBase {

		public GetUserQuotaApiCall(string userid) {
			this._SetParamValue("id", userid, true);
		}

		public override string SafeDesc {
			get { return "Get User Quota"; }
		}

		public override string Page {
			get { return "users.aspx"; }
		}
		public override string Op {
			get { return "getquota"; }
		}

		public override bool AuthIdRequired {
			get { return true; }
		}
		public override ApiContentFormat ExpectedDataFormat {
			get {
				return ApiContentFormat.Json;
			}
		}
		public override bool ChangesMeldaRixState {
			get { return false; }
		}

		public override IEnumerable<string> RequiredParameters {
			get {
				// The constructor sets id, but it is not listed here, so RequiredParameters is
				// empty for this call.
				return new string[0];
			}
		}

		/// <summary>
		/// Will be non-null if the call succeeded.
		/// </summary>
		public Dictionary<string, object> QuotaCR { get; private set; }
		/// <summary>
		/// Will be non-null if the call succeeded.
		/// </summary>
		public UserQuota Quota { get; private set; }
		public override bool Send(Func<ApiCallBase, System.Net.HttpWebResponse> apiCaller) {
			try {
				QuotaCR = null;
				Quota = null;

				if (apiCaller == null) {
					throw new ArgumentNullException("apiCaller");
				}
				QuotaCR = GetValueFromJsonResponse<Dictionary<string, object>>(apiCaller);
				Quota = CrToQuota(QuotaCR);

				return QuotaCR != null && Quota != null;
			}
			catch (Exception ex) {
				this.Error = ex;
				return false;
			}
		}

		public static UserQuota CrToQuota(Dictionary<string, object> cr) {
			// A null or empty dictionary gives null, which makes Send report failure.
			if (cr == null || cr.Count <= 0)
				return null;
			// Each field is read on its own, and a missing key leaves that property null instead
			// of failing. For example, a reply holding only quotalimit of 50 gives Limit 50 and
			// every other property null. Present values go through Convert, so a value that cannot
			// convert throws and Send records it in Error.
			var ret = new UserQuota() {
				IsActive = (cr.TryGetValue("quotaisactive", out var _isactive) ? Convert.ToBoolean(_isactive) : (bool?)null),
				Limit = (cr.TryGetValue("quotalimit", out var _limit) ? Convert.ToInt32(_limit) : (int?)null),
				IsCustom = cr.TryGetValue("quotaiscustom", out var _iscustom) ? Convert.ToBoolean(_iscustom) : (bool?)null,
				PercentUsed = cr.TryGetValue("quotaperc", out var _perc) ? Convert.ToInt32(_perc) : (int?)null,
				HardLimitEnabled = cr.TryGetValue("quotaenablehardlimit", out var _enablehardlimit) ? Convert.ToBoolean(_enablehardlimit) : (bool?)null,
			};
			return ret;
		}

	} 

}
