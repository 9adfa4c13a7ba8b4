using System;
using System.Collections.Generic;
using MeldaRix.Lorroro;

namespace MeldaRix
{
	/// <summary>
	/// This is to return info about the SFADI account that's defined on meldarix.  Talks to the serverside code: sfadi.aspx?op=get-a
	/// </summary>
	public sealed class GetSfadiAccountInfoApiCall : ApiCallBase
	{

		//?
		//op=get-a
		//&Authid=<authid>

		public override string Page
		{
			get { return "sfadi.aspx"; }
		}
		public override string Op
		{
			get { return "get-a"; }
		}
		public override bool AuthIdRequired
		{
			get { return true; }
		}
		public override bool ChangesMeldaRixState
		{
			get { return false; }
		}
		public override ApiContentFormat ExpectedDataFormat
		{
			get
			{
				return ApiContentFormat.Binary;
			}
		}
		public override IEnumerable<string> RequiredParameters
		{
			get
			{
				return new string[0];
			}
		}

		public override string SafeDesc
		{
			get { return "Get Account Info"; }
		}

		/// <summary>
		/// Will be non-null if the call succeeded.
		/// </summary>
		public SfadiAccountDto AccountInfo { get; private set; }

		public override bool Send(Func<ApiCallBase, System.Net.HttpWebResponse> apiCaller)
		{
			// Reset before the try, so the property is null after any failure, including a null
			// apiCaller.
			this.AccountInfo = null;
			try
			{
				this.AccountInfo = this.GetAccountInfo(apiCaller);
				return AccountInfo != null;
			}
			catch (Exception ex)
			{
				this.Error = ex;
				return false;
			}
		}

		private SfadiAccountDto GetAccountInfo(Func<ApiCallBase, System.Net.HttpWebResponse> apiCaller)
		{
			byte[] _acct;
			if (apiCaller == null)
			{
				throw new ArgumentNullException("apiCaller");
			}
			_acct = GetDataAsBinary(apiCaller);

			// A null body gives a null result and Send returns false, without setting Error.
			if (_acct != null)
			{
				return _acct.ToAccountDto();
			}

			return null;

		}
	} 

}
