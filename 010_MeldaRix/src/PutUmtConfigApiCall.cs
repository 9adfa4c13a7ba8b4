/*
 * Uploads a named UMT configuration to config.aspx with the put op, sending configData as the POST
 * body. As in the get call, the name goes in a header and the account-level flag goes in the query
 * string as "1". Here the reply must have a text content type.
 */
using System;
using System.Collections.Generic;
using MeldaRix.Lorroro;

namespace MeldaRix
{
    /// <summary>
    /// Provides a means of updating an exist MeldaRix UMT Config (only works for site admins)
    /// </summary>
    public sealed class PutUmtConfigApiCall : ApiCallBase
    {
        public PutUmtConfigApiCall(IMeldaRixApiWrapper apiWrapper, string configData, string configName)
            : base(apiWrapper)
        {
            SetConfigName(configName);
            SetIsAccountLevel(true);
            // Stored as given, without validation.
            PostData = configData;
        }

        public override string SafeDesc
        {
            get { return "Save UMT Configuration"; }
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
            // Text also matches any content type GetContentFormat doesn't recognise, so only JSON,
            // XML or octet-stream replies fail the format check.
            get { return ApiContentFormat.Text; }
        }

        public override bool ChangesMeldaRixState
        {
            get { return false; }
        }


        public void SetConfigName(string name)
        {
            SetParamValue(ApiConstants.ConfigNameParam, name);
        }

        public void SetIsAccountLevel(bool isAccountLevel)
        {
            SetParamValue(ApiConstants.ConfigAccountLevelParam, isAccountLevel);
        }

        public override IEnumerable<string> RequiredParameters
        {
            get
            {
                return new string[] { ApiConstants.ConfigNameParam };
            }
        }


        public string UmtConfig { get; private set; }

        public override bool Send()
        {
            try
            {
                UmtConfig = string.Empty;
                // The reply body is read only to detect an "ERROR:" prefix and is then discarded.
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
