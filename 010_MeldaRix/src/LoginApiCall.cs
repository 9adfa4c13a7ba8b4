using System;
using System.Collections.Generic;
using System.Net;
using System.Security;
using MeldaRix.Lorroro;

namespace MeldaRix
{
	/// <summary>
	/// Login call that exchanges a username and password for a session key, exposed as AuthId once
	/// Send succeeds.
	/// </summary>
	public sealed class LoginApiCall : ApiCallBase
	{
		#region ctors

		public LoginApiCall(string username, SecureString password)
		{
			SetUserName(username);
			SetPassword(password);
		}

		#endregion

		public override string SafeDesc { get { return "Login"; } }

		public override bool Send(Func<ApiCallBase, HttpWebResponse> apiCaller)
		{
			try
			{
				//if we already have a sessionkey, then get rid of it.
				if (this.AuthId != null) {
					// Any session key from an earlier send is cleared before the new request, so a
					// failed retry never leaves the previous key in place.
					this.AuthId.Clear();
					this.AuthId.Dispose();
					this.AuthId = null;
				}
				LoginResponseModel = GetValueFromJsonResponse<LoginResponseModel>(apiCaller);
				// If the response has no Session, this line throws and the catch path runs, so
				// AuthId ends up null rather than stale.
				this.AuthId = LoginResponseModel.Session.AuthId.GetSecureStringSafe();
				// This check runs after the property access above, so a null model never reaches
				// it with a true result.
				return LoginResponseModel != null;
			}
			catch (Exception ex) {
				this.Error = ex;
				//if there was an error... make sure that we definitely don't have a session id.
				if (this.AuthId != null) {
					// On any failure the key is wiped and disposed, so callers can treat a
					// non-null AuthId as coming from this send.
					this.AuthId.Clear();
					this.AuthId.Dispose();
					this.AuthId = null;
				}
				return false;
			}
		}

		/// <summary>
		/// Set only by Send; null after a failed send.
		/// </summary>
		public SecureString AuthId {
			get;
			private set;
		}

		public LoginResponseModel LoginResponseModel {
			get;
			private set;
		}

		//getAuthID.aspx 
		//?username=Username
		//&Password=Password
		//&op=login
		public override string Page {
			get { return "getAuthID.aspx"; }
		}
		public override string Op
		{
			get { return "login"; }
		}
		public override bool AuthIdRequired
		{
			get { return false; }
		}
		public override bool ChangesMeldaRixState
		{
			get { return false; }
		}
		public override ApiContentFormat ExpectedDataFormat
		{
			get
			{
				return ApiContentFormat.Json;
			}
		}
		public override IEnumerable<string> RequiredParameters
		{
			get 
			{
				return new[] { "username", "password" };
			}
		}


		#region setting Login parameters functions...

		/// <summary>
		/// The name of the user logging in.
		/// </summary>
		/// <param name="username"></param>
		public void SetUserName(string username)
		{
			_SetParamValue("username", username, true);
		}

		/// <summary>
		/// The password for the user specified in username.
		/// </summary>
		/// <param name="pw"></param>
		public void SetPassword(SecureString pw)
		{
			_SetParamValue("password", pw, true);
		}

		/// <summary>
		/// The version number (version - 5) if this is not specified it defaults to 5.0
		/// </summary>
		/// <param name="version"></param>
		public void SetApiVersion(int version)
		{
			// Optional; when omitted the server's default version applies.
			_SetParamValue("v", version, true);
		}


		#endregion 

	}
}
