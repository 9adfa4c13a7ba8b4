/*
 * Requests the employee list from users.aspx with op liste and returns the JSON reply as an array
 * of dictionaries, one per entry. No parameters are set here, and the call does not change server
 * state. Send clears Employees first, then fills it from the reply. A null result, or any
 * exception (which is kept in Error), makes Send return false.
 */
using System;
using System.Collections.Generic;
using MeldaRix.Lorroro;

namespace MeldaRix
{
	/// <summary>
	/// This is to return the employees in my account: Talks to the serverside code userapi/users.aspx?op=liste
	/// </summary>
	public sealed class GetEmployeesStandardApiCall : ApiCallBase
	{

		//?
		//op=liste
		//&Authid=<authid>

		public override string Page
		{
			get { return "users.aspx"; }
		}
		public override string Op
		{
			get { return "liste"; }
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
				return ApiContentFormat.Json;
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

		public override string SafeDesc
		{
			get { return _safeDesc; }
		}
		private const string _safeDesc = "Get Employees";

		/// <summary>
		/// Will be non-null if the call succeeded.
		/// </summary>
		public Dictionary<string, object>[] Employees { get; private set; }

		public override bool Send(Func<ApiCallBase, System.Net.HttpWebResponse> apiCaller)
		{
			this.Employees = null;
			try
			{
				this.Employees = GetEmployees(apiCaller);
				return Employees != null;
			}
			catch (Exception ex)
			{
				this.Error = ex;
				return false;
			}
		}

		private Dictionary<string, object>[] GetEmployees(Func<ApiCallBase, System.Net.HttpWebResponse> apiCaller)
		{
			if (apiCaller == null)
			{
				throw new ArgumentNullException("apiCaller");
			}
			// An empty array is still non-null, so an account with no employees counts as success.
			return this.GetValueFromJsonResponse<Dictionary<string, object>[]>(apiCaller);
		}
	} 

}
