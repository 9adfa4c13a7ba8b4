/*
 * Fetches a named UMT configuration from config.aspx as raw text, with the account-level flag set.
 * The name goes in a header and the flag in the query string as "1". The response must have
 * content type application/octet-stream. Send stores the body in UmtConfig, or stores the
 * exception in Error.
 */
using System;
using System.Collections.Generic;
using MeldaRix.Lorroro;

namespace MeldaRix
  {
  /// <summary>
  /// Provides a means of getting the MeldaRix UMT Configuration (only works as site admin)
  /// </summary>
  public sealed class GetUmtConfigApiCall : ApiCallBase
    {
    public GetUmtConfigApiCall(IMeldaRixApiWrapper apiWrapper, string configName)
      : base(apiWrapper)
      {
      SetConfigName(configName);
      SetIsAccountLevel(true);
      }

    public override string SafeDesc
      {
      get { return "Get UMT Configuration"; }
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
      // Binary means no fmt parameter is sent and any other content type fails the format check,
      // even though the body is then read as text.
      get { return ApiContentFormat.Binary; }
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
        // Cleared first so that a failed call leaves an empty string rather than a previous
        // result; Send then returns false.
        UmtConfig = string.Empty;
        UmtConfig = GetDataAsText(ApiWrapper.SendApiCall);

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
