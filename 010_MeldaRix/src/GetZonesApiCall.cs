/*
 * Lists zones and returns the JSON reply as an array of dictionaries in Zones. The constructor
 * always asks for public zones and leaves out disabled ones. SetSortBy and SetSortDesc add
 * optional ordering before Send is called. Send clears Zones and reads the reply. It returns false
 * on a null result or any exception, which it keeps in Error.
 */
using System;
using System.Collections.Generic;
using MeldaRix.Lorroro;

namespace MeldaRix
{
	/// <summary>
	/// This is to return the zones that are defined on meldarix.  Talks to the serverside code: zone.aspx?op=list
	/// </summary>
	public sealed class GetZonesApiCall : ApiCallBase
	{
		public GetZonesApiCall()
		{
			this._SetParamValue("includepublic", true);
			this._SetParamValue("includeDisabled", false);
		}
		public override string Page
		{
			get { return "zone.aspx"; }
		}
		public override string Op
		{
			get { return "list"; }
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
		public override IEnumerable<string> RequiredParameters
		{
			get
			{
				return new string[0];
			}
		}


		public void SetSortBy(string fieldname)
		{
			// The field name is passed through as given, and nothing here checks it against the
			// zone fields.
			this._SetParamValue("sortby", fieldname, true);
		}
		public void SetSortDesc(bool desc)
		{
			this._SetParamValue("sortDescending", desc);
		}

		public override string SafeDesc
		{
			get { return "Get Zones"; }
		}

		/// <summary>
		/// will be non-null if the call succeeded.
		/// </summary>
		public Dictionary<string, object>[] Zones { get; private set; }
		public override bool Send(Func<ApiCallBase, System.Net.HttpWebResponse> apiCaller)
		{
			try {
				Zones = null;
				Zones = this.GetZones(apiCaller);
				return Zones != null;
			}
			catch (Exception ex) {
				this.Error = ex;
				return false;
			}
		}

		private Dictionary<string, object>[] GetZones(Func<ApiCallBase, System.Net.HttpWebResponse> apiCaller)
		{
			if (apiCaller == null) {
				throw new ArgumentNullException("apiCaller");
			}
			return GetValueFromJsonResponse<Dictionary<string, object>[]>(apiCaller);
		}
	} 

}
