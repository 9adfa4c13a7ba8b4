/*
 * Asks the server to resend the welcome message for one user, identified by an "id" parameter set
 * in the constructor. Send passes this object to the caller's delegate and reads the JSON reply
 * only to complete the exchange, then discards it. Any exception, including one from a null
 * delegate, is stored in Error and makes Send return false; otherwise it returns true.
 */
using System;
using System.Net;
using System.Collections.Generic;

namespace MeldaRix
{
    public sealed class ResendWelcomeApiCall : ApiCallBase
    {
        private const string _safeDescBase = "Resend User Welcome";
        /// <summary>
        /// Starts as the base text and gains the user id in SetUserId, e.g. "Resend User Welcome:
        /// u123".
        /// </summary>
        private string _safeDesc = _safeDescBase;

        public ResendWelcomeApiCall(string userid)
        {
            if (string.IsNullOrWhiteSpace(userid))
            {
                throw new ArgumentNullException("userid");
            }
            SetUserId(userid);
        }

        public override string Page { get { return "users.aspx"; } }
        public override string Op { get { return "resendwelcome"; } }
        public override bool AuthIdRequired { get { return true; } }
        public override bool ChangesMeldaRixState { get { return false; } }
        public override ApiContentFormat ExpectedDataFormat { get { return ApiContentFormat.Json; } }

        private static readonly string[] _requiredParams = new string[] { "id" };
        public override IEnumerable<string> RequiredParameters { get { return _requiredParams; } }

        public void SetUserId(string id)
        {
            _SetParamValue("id", id, true);
            _safeDesc = string.Format("{0}: {1}", _safeDescBase, id);
        }

        public override string SafeDesc { get { return _safeDesc; } }

        public override bool Send(Func<ApiCallBase, HttpWebResponse> apiCaller)
        {
            try
            {
                if (apiCaller == null)
                {
                    throw new ArgumentNullException("apiCaller");
                }
                // The parsed result is thrown away, so success rests only on this call not
                // throwing; whatever it returns, Send reports true.
                GetValueFromJsonResponse<object>(apiCaller);
                return true;
            }
            catch (Exception e)
            {
                Error = e;
                return false;
            }
        }
    }
}
