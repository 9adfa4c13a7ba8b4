/*
 * Reads the fixed umt-resetmode configuration from config.aspx as text and stores it in
 * ResetModeStatus. It makes the same request as GetUmtConfigApiCall with that name pre-set: the
 * name goes in a header, account-level "1" goes in the query string, and an octet-stream content
 * type is required.
 */
using System;
using System.Collections.Generic;
using MeldaRix.Lorroro;

namespace MeldaRix
{
    public sealed class GetUmtGlobalResetModeConfigApiCall : ApiCallBase
    {
        public GetUmtGlobalResetModeConfigApiCall(IMeldaRixApiWrapper apiWrapper)
            : base(apiWrapper)
        {
            SetParamValue(ApiConstants.ConfigNameParam, ApiConstants.ConfigAdLinkResetModeKey);
            SetParamValue(ApiConstants.ConfigAccountLevelParam, true);
        }

        public override string SafeDesc
        {
            get { return "Get UMT Global AD Link Reset Mode Status"; }
        }

        public override string Page
        {
            get { return "config.aspx"; }
        }

        public override string Op
        {
            get { return "get"; }
        }

        public override bool AuthIdRequired
        {
            get { return true; }
        }

        public override ApiContentFormat ExpectedDataFormat
        {
            get { return ApiContentFormat.Binary; }
        }

        public override bool ChangesMeldaRixState
        {
            get { return false; }
        }

        public override IEnumerable<string> RequiredParameters
        {
            get
            {
                return new string[] { ApiConstants.ConfigNameParam };
            }
        }

        public string ResetModeStatus { get; private set; }

        public override bool Send()
        {
            try
            {
                // Reset before the call so that a failure leaves an empty string. The text is
                // stored as received; the exception of a failed call goes to Error and Send
                // returns false.
                ResetModeStatus = string.Empty;
                ResetModeStatus = GetDataAsText(ApiWrapper.SendApiCall);

                return true;
            }
            catch (Exception ex)
            {
                Error = ex;
                return false;
            }
        }
    }
}
