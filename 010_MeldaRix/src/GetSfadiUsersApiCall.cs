/*
 * Fetches the users as a binary payload and decodes it into SfadiUser objects. The constructor
 * sets two request flags, asking for each user's zone and master-admin status, so every instance
 * sends them. Send resets Users, reads the raw bytes through GetDataAsBinary and hands them to
 * SfadiUserSerializer.FromBinary. Null bytes, or any exception (stored in Error), give false.
 */
using MeldaRix.Lorroro;
using System;
using System.Collections.Generic;
using System.Web;

namespace MeldaRix
{
	/// <summary>
	/// This is to return info about the SFADI Users that are defined on meldarix.  Talks to the serverside code: sfadi.aspx?op=list-u
	/// </summary>
	public sealed class GetSfadiUsersApiCall : ApiCallBase
	{
		public GetSfadiUsersApiCall()
		{
			this._SetParamValue("includeZone", true);
			this._SetParamValue("includeIsMasterAdmin", true);
		}

		public override string Page
		{
			get { return "sfadi.aspx"; }
		}
		public override string Op
		{
			get { return "list-u"; }
		}
		#region do not change these.
		private const bool _authIdRequired = true;
		public override bool AuthIdRequired
		{
			get { return _authIdRequired; }
		}

		private const bool _changesMeldaRixState = false;
		public override bool ChangesMeldaRixState
		{
			get { return _changesMeldaRixState; }
		}
		public override ApiContentFormat ExpectedDataFormat
		{
			get
			{
				// Binary here pairs with the GetDataAsBinary read in GetSfadiUsers. The reply is
				// decoded by SfadiUserSerializer, not as JSON.
				return ApiContentFormat.Binary;
			}
		}
		private static readonly string[] _requiredParams = new string[0];
		public override IEnumerable<string> RequiredParameters
		{
			get
			{
				return _requiredParams;
			}
		}


		private const string _safeDesc = "Get Users";
		public override string SafeDesc
		{
			get { return _safeDesc; }
		}
		#endregion

		public IEnumerable<SfadiUser> Users { get; private set; }

		public override bool Send(Func<ApiCallBase, System.Net.HttpWebResponse> apiCaller)
		{
			try
			{
				Users = null;
				Users = this.GetSfadiUsers(apiCaller);
				return Users != null;
			}
			catch (Exception ex)
			{
				this.Error = ex;
				return false;
			}
		}

		private SfadiUser[] GetSfadiUsers(Func<ApiCallBase, System.Net.HttpWebResponse> apiCaller)
		{
			byte[] sfadiusers = GetDataAsBinary(apiCaller);

			if (sfadiusers != null)
			{
				return SfadiUserSerializer.FromBinary(sfadiusers);
			}

			return null;
		}
	} 

}
