/*
 * Asks account.aspx for support information with op supportinfo and keeps the JSON reply as a
 * single dictionary in SupportInfo. It sends no extra parameters and does not change server state.
 */
using System;
using System.Collections.Generic;
using MeldaRix.Lorroro;

namespace MeldaRix
{
	public sealed class GetSupportInfoCall : ApiCallBase
	{
		public override string SafeDesc { get { return "Get Support Info"; } }


		//MeldaRixAccount/account.aspx 
		//?
		//op=supportinfo
		//&authid=<authid>

		public override string Page
		{
			get { return "account.aspx"; }
		}
		public override string Op
		{
			get { return "supportinfo"; }
		}
		public override bool AuthIdRequired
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
		public override bool ChangesMeldaRixState
		{
			get { return false; }
		}
		public override IEnumerable<string> RequiredParameters
		{
			get
			{
				return new string[0];
			}
		}
		public Dictionary<string, object> SupportInfo { get; private set; }

		public override bool Send(Func<ApiCallBase, System.Net.HttpWebResponse> apiCaller)
		{
			try
			{
				// SupportInfo is reset before the null check, so a null delegate or a failed read
				// leaves it null, with the exception kept in Error.
				this.SupportInfo = null;
				if (apiCaller == null) {
					throw new ArgumentNullException("apiCaller");
				}
				this.SupportInfo = GetValueFromJsonResponse<Dictionary<string, object>>(apiCaller);

				return SupportInfo != null;
			}
			catch (Exception ex) {
				this.Error = ex;
				return false;
			}
		}
	} 

}
