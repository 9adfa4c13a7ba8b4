/*
 * Saves the global AD link reset-mode status by putting the umt-resetmode configuration to
 * config.aspx, with the status serialized to JSON as the POST body. Send returns true on a text
 * reply without an "ERROR:" prefix. Otherwise it stores the exception in Error and returns false.
 */
using System;
using System.Collections.Generic;
using MeldaRix.Lorroro;

namespace MeldaRix
{
    public sealed class UpdateUmtGlobalResetModeConfigApiCall : ApiCallBase
    {
        public UpdateUmtGlobalResetModeConfigApiCall(IMeldaRixApiWrapper apiWrapper, GlobalLinkResetModeStatus status)
            : base(apiWrapper)
        {
            SetParamValue(ApiConstants.ConfigNameParam, ApiConstants.ConfigAdLinkResetModeKey);
            SetParamValue(ApiConstants.ConfigAccountLevelParam, true);

            // Serialized once here, so later changes to status are not sent. A null status throws
            // NullReferenceException at this call.
            PostData = status.ToJson();
        }

        public override string SafeDesc
        {
            get { return "Update UMT Global AD Link Reset Mode Status"; }
        }

        public override string Page
        {
            get { return "config.aspx"; }
        }

        public override string Op
        {
            get { return "put"; }
        }

        public override bool AuthIdRequired
        {
            get { return true; }
        }

        public override ApiContentFormat ExpectedDataFormat
        {
            get { return ApiContentFormat.Text; }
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

        public override bool Send()
        {
            try
            {
                GetDataAsText(ApiWrapper.SendApiCallWithPostData);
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
