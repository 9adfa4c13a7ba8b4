/*
 * Ends the current session by calling getAuthID.aspx with op logout, which needs an auth id. The
 * reply is read as text through GetDataAsText and then discarded. Send returns true whenever that
 * read completes without throwing; otherwise it stores the exception in Error and returns false.
 */
using System;
using System.Collections.Generic;
using System.Net;
using MeldaRix.Lorroro;

namespace MeldaRix
{
	public sealed class LogoutApiCall : ApiCallBase
	{
		public override string SafeDesc { get { return "Logout"; } }

		public override bool Send(Func<ApiCallBase, System.Net.HttpWebResponse> apiCaller)
		{
			try
			{
				Logout(apiCaller);
				return true;
			}
			catch (Exception ex) {
				this.Error = ex;
				return false;
			}
		}

		

		//getAuthID.aspx 
		//?op=logout
		public override string Page
		{
			get { return "getAuthID.aspx"; }
		}
		public override string Op
		{
			get { return "logout"; }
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
				// Text matches the GetDataAsText read in Logout.
				return ApiContentFormat.Text;
			}
		}
		public override IEnumerable<string> RequiredParameters
		{
			get
			{
				return new string[0];
			}
		}

		private void Logout(Func<ApiCallBase, System.Net.HttpWebResponse> apiCaller)
		{
			if (apiCaller == null) {
				throw new ArgumentNullException("apiCaller");
			}
			//call it... and if it goes through without an exception, then we were able to log out.
			this.GetDataAsText(apiCaller);
		}

	}
}
