/*
 * Fetches the list of groups from the sfadi page as a binary payload and turns it into SfadiGroup
 * objects. Send clears Groups, gets the raw bytes through the caller's delegate and deserializes
 * them with SfadiGroupSerializer. No parameters are required and the call is marked as not
 * changing server state. Success means Groups ended up non-null, and any exception is captured in
 * Error.
 */
using System;
using System.Collections.Generic;
using System.Net;

using MeldaRix.Lorroro;

using Newtonsoft.Json;

namespace MeldaRix
{
    public sealed class GetSfadiGroupsApiCall : ApiCallBase
    {
        private const string _safeDesc = "Get Groups";

        public override string Page { get { return "sfadi.aspx"; } }
        public override string Op { get { return "list-g"; } }
        public override bool AuthIdRequired { get { return true; } }
        public override bool ChangesMeldaRixState { get { return false; } }
        public override ApiContentFormat ExpectedDataFormat { get { return ApiContentFormat.Binary; } }
        /// <summary>
        /// One shared empty array serves every read, since this call takes no required parameters.
        /// </summary>
        private static readonly string[] _requiredParams = new string[0];
        public override IEnumerable<string> RequiredParameters { get { return _requiredParams; } }
        public override string SafeDesc { get { return _safeDesc; } }
        public IEnumerable<SfadiGroup> Groups { get; private set; }

        public override bool Send(Func<ApiCallBase, HttpWebResponse> apiCaller)
        {
            try
            {
                Groups = null;
                Groups = GetSfadiGroups(apiCaller);
                return Groups != null;
            }
            catch (Exception e)
            {
                Error = e;
                return false;
            }
        }

        private SfadiGroup[] GetSfadiGroups(Func<ApiCallBase, HttpWebResponse> apiCaller)
        {
            var bson = GetDataAsBinary(apiCaller);
            // A null byte payload maps to null Groups, so Send reports failure without any
            // exception being raised.
            return bson == null ? null : SfadiGroupSerializer.FromBinary(bson);
        }
    }
}
