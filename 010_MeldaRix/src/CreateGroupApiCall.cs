/*
 * Builds a request that asks the server to create a group and reads back the new group's ID. The
 * constructor records the name and shared flag as request parameters, and optional setters add
 * contacts or a directory GUID. Send hands this object to the caller-supplied delegate, parses the
 * JSON reply into a dictionary and takes its "id" entry. A call counts as successful only when
 * that ID is non-blank, and any exception is stored in Error instead of escaping.
 */
using System;
using System.Net;
using System.Collections.Generic;

namespace MeldaRix
{
    public sealed class CreateGroupApiCall : ApiCallBase
    {
        /// <summary>
        /// Starts generic and is replaced by SetName, so after construction it carries the group
        /// name, e.g. "Create Group: Sales".
        /// </summary>
        string _safeDesc = "Create Group";
        public CreateGroupApiCall(string name, bool isShared = true)
        {
            // Blank or whitespace-only names are rejected here as well as null, even though the
            // exception type names only a null argument.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException("name");
            }

            SetName(name);
            SetIsShared(isShared);
        }

        public override string Page { get { return "group.aspx"; } }
        public override string Op { get { return "create"; } }
        public override bool AuthIdRequired { get { return true; } }
        public override bool ChangesMeldaRixState { get { return true; } }
        public override ApiContentFormat ExpectedDataFormat { get { return ApiContentFormat.Json; } }
        public override IEnumerable<string> RequiredParameters { get { return new string[] { "name" }; } }
        public override string SafeDesc { get { return _safeDesc; } }

        public string GroupID { get; private set; }

        public override bool Send(Func<ApiCallBase, HttpWebResponse> apiCaller)
        {
            try
            {
                // Cleared first so that a failed or throwing call leaves no ID from an earlier
                // Send visible.
                GroupID = null;
                GroupID = CreateGroup(apiCaller);
                return !string.IsNullOrWhiteSpace(GroupID);
            }
            catch (Exception e)
            {
                // Exceptions, including the null-delegate check in CreateGroup, are recorded in
                // Error and reported as false rather than rethrown.
                Error = e;
                return false;
            }
        }

        private string CreateGroup(Func<ApiCallBase, HttpWebResponse> apiCaller)
        {
            if (apiCaller == null)
            {
                throw new ArgumentNullException("apiCaller");
            }
            // if successful, the server's JSON reply will contain the ID of the newly-created group.
            var dict = GetValueFromJsonResponse<Dictionary<string, object>>(apiCaller);
            if (dict == null)
            {
                return null;
            }
            object id;
            // The cast expects the "id" value to be a string; any other type throws
            // InvalidCastException, which Send catches into Error. A missing key yields null, so
            // Send returns false.
            return dict.TryGetValue("id", out id) ? (string)id : null;
        }

        public void SetName(string name)
        {
            _SetParamValue("name", name, true);
            _safeDesc = string.Format("Create Group: {0}", name);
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
        public void SetADGuid(string adGuid)
        {
            _SetParamValue("adguid", adGuid, true);
        }
    }
}
