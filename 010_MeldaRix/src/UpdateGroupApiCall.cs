/*
 * Sends a group edit to the server. The group id is set in the constructor, and optional setters
 * add a new name, a sharing flag, contacts to add or remove, and a directory GUID. Send passes
 * this object to the caller's delegate, parses the JSON reply into a dictionary and converts it
 * with GroupEditResponse.FromCR. It succeeds only when a response came back and reports no
 * failures. Otherwise Error holds either the caught exception or a message built from the
 * response's Invalid and PreExisting values.
 */
using System;
using System.Net;
using System.Text;
using System.Collections.Generic;

using MeldaRix.Lorroro;

namespace MeldaRix
{
    public sealed class UpdateGroupApiCall : ApiCallBase
    {
        /// <summary>
        /// Empty until SetId fills it, and SetName overwrites it, so the description shows the name
        /// when one is set and the id otherwise.
        /// </summary>
        string _safeDesc = "";
        public UpdateGroupApiCall(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentNullException("id");
            }

            SetId(id);
        }

        public override string Page { get { return "group.aspx"; } }
        public override string Op { get { return "set"; } }
        public override bool AuthIdRequired { get { return true; } }
        public override bool ChangesMeldaRixState { get { return true; } }
        public override ApiContentFormat ExpectedDataFormat { get { return ApiContentFormat.Json; } }

        private static readonly string[] _requiredParams = new string[] { "id" };
        public override IEnumerable<string> RequiredParameters { get { return _requiredParams; } }

        public override string SafeDesc { get { return _safeDesc; } }

        public override bool Send(Func<ApiCallBase, HttpWebResponse> apiCaller)
        {
            // Cleared before the try so that a throwing call leaves Response null instead of
            // holding an earlier reply.
            Response = null;
            try
            {
                Response = UpdateGroup(apiCaller);
                if (Response == null)
                {
                    Error = new Exception("Did not receive expected response from MeldaRix API.");
                    return false;
                }
                // HasFailures alone decides failure, and Invalid and PreExisting are appended only
                // when non-null, e.g. Invalid 2 with PreExisting null gives "...member(s):  2
                // Invalid members".
                if (Response.HasFailures)
                {
                    var sb = new StringBuilder("MeldaRix API was unable to modify one or more group member(s):");
                    if (Response.Invalid != null)
                    {
                        sb.AppendFormat("  {0} Invalid members", Response.Invalid);
                    }
                    if (Response.PreExisting != null)
                    {
                        sb.AppendFormat("  {0} members Already Existed in Group", Response.PreExisting);
                    }
                    Error = new Exception(sb.ToString());
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                Error = e;
                return false;
            }
        }

        public GroupEditResponse Response { get; private set; }

        private GroupEditResponse UpdateGroup(Func<ApiCallBase, HttpWebResponse> apiCaller)
        {
            if (apiCaller == null)
            {
                throw new ArgumentNullException("apiCaller");
            }

            var dict = GetValueFromJsonResponse<Dictionary<string, object>>(apiCaller);
            return dict == null ? null : GroupEditResponse.FromCR(dict);
        }

        public void SetId(string id)
        {
            _SetParamValue("id", id, true);
            // Fills the description only while it is still blank, so calling SetId after SetName
            // keeps the name-based text; e.g. SetName("Sales") then SetId("g7") leaves "Update
            // Group: Sales".
            if (string.IsNullOrWhiteSpace(_safeDesc))
            {
                _safeDesc = string.Format("Update Group: {0}", id);
            }
        }
        public void SetName(string name)
        {
            _SetParamValue("name", name, true);
            _safeDesc = string.Format("Update Group: {0}", name);
        }
        public void SetIsShared(bool isShared)
        {
            _SetParamValue("isshared", isShared);
        }
        public void SetContactsToAdd(string[] emailsOrIDs)
        {
            if (emailsOrIDs != null && emailsOrIDs.Length > 0)
            {
                _SetParamValue("addContacts", string.Join(";", emailsOrIDs), true);
            }
        }
        /// <summary>
        /// Same rule as for adding contacts: a null or empty array leaves the parameter as it was,
        /// and otherwise the items are joined with semicolons.
        /// </summary>
        public void SetContactsToRemove(string[] emailsOrIDs)
        {
            if (emailsOrIDs != null && emailsOrIDs.Length > 0)
            {
                _SetParamValue("removeContacts", string.Join(";", emailsOrIDs), true);
            }
        }
        public void SetADGuid(string adGuid)
        {
            _SetParamValue("adguid", adGuid, true);
        }
    }
}
