/*
 * Models one request to the MeldaRix REST API and turns its response into a result or an
 * exception. A subclass names the page, the operation and the expected content format. The
 * constructors store the op in the query string, plus a format parameter for JSON or XML, and
 * callers add further values through SetParamValue into either the header or the query-string
 * dictionary. Send hands the object to a caller function that sends the HTTP request. The GetData
 * and GetValue helpers check the response's content type, read the body, and turn any
 * server-reported error into an exception, recording its code and message on the call.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Security;
using System.Text;
using Newtonsoft.Json;
using MeldaRix.Lorroro;

namespace MeldaRix
  {
  public abstract class ApiCallBase
    {
    /// <summary>
    /// Parameter Name, Parameter
    /// </summary>
    protected Dictionary<string, IApiParameter> headerParams = new Dictionary<string, IApiParameter>();

    /// <summary>
    /// Parameter Name, Parameter
    /// </summary>
    protected Dictionary<string, IApiParameter> querystringParams = new Dictionary<string, IApiParameter>();
    
    /// <summary>
    /// The parameterless form leaves ApiWrapper null, so it must be assigned before Send() is used.
    /// </summary>
    protected ApiCallBase()
      : this(null)
      {
      }

    protected ApiCallBase(IMeldaRixApiWrapper apiWrapper)
      {
      // Op and ExpectedDataFormat are read here during base construction, before a subclass
      // constructor body runs, so overrides must return values that don't depend on fields the
      // subclass sets itself. The op goes in the query string, not a header.
      SetParamValue(ApiConstants.OpParam, Op, false);

      SetFormat(ExpectedDataFormat);

      ApiWrapper = apiWrapper;
      }

    public abstract string Page { get; }

    public abstract string Op { get; }

    public abstract bool AuthIdRequired { get; }
    
    public abstract ApiContentFormat ExpectedDataFormat { get; }

    public abstract bool ChangesMeldaRixState { get; }

    public bool IsLongCall { get; set; }

    public IMeldaRixApiWrapper ApiWrapper { get; set; }
    
    /// <summary>
    /// Built only from SafeDesc forms, so no parameter value appears. Each parameter adds
    /// "name=&lt;HIDDEN&gt; &amp; ", or "name=X &amp; " for secure ones, leaving a trailing
    /// separator, e.g. "Get UMT Configuration: config=&lt;HIDDEN&gt; &amp; op=&lt;HIDDEN&gt; &amp;
    /// accountlevel=&lt;HIDDEN&gt; &amp; ".
    /// </summary>
    public virtual string LogEntry
      {
      get
        {
        var sb = new StringBuilder(SafeDesc + ": ");

        foreach (var p in HeaderParameters)
          {
          sb.AppendFormat("{0} & ", p.SafeDesc);
          }

        foreach (var p in QueryStringParameters)
          {
          sb.AppendFormat("{0} & ", p.SafeDesc);
          }

        return sb.ToString();
        }
      }

    /// <summary>
    /// Set the data format in which the calling application expects the response data. Can be JSON, XML, Text.
    /// "None" means the call will accept whatever the server returns.
    /// </summary>
    /// <param name="format"></param>
    protected void SetFormat(ApiContentFormat format)
      {
      var val = (string)null;

      // Binary, Text and None map to no value, so no format parameter is sent for them; JSON and
      // XML become the fmt query-string parameter.
      switch (format)
        {
        case ApiContentFormat.Json:
          val = ApiConstants.JsonFormat;
          break;

        case ApiContentFormat.Xml:
          val = ApiConstants.XmlFormat;
          break;

        default:
          break; // Value is left null, which means don't send it.
        }

      if (!string.IsNullOrWhiteSpace(val))
        {
        SetParamValue(ApiConstants.FormatParam, val, false);
        }
      }

    /// <summary>
    /// Names are trimmed and lower-cased first, so " Config" and "config" are the same key, and
    /// setting a name again replaces its earlier parameter. The flag picks one dictionary; setting
    /// the same name in the other dictionary leaves the first entry in place. A null value is
    /// stored but counts as missing for EnforceRequiredParameters.
    /// </summary>
    protected void SetParamValue(string paramname, string value, bool isHeaderParam = true)
      {
      if (paramname == null)
        {
        throw new ArgumentNullException("paramname");
        }

      paramname = paramname.Trim().ToLowerInvariant();

      var p = new ApiParameter(paramname, value);

      var col = isHeaderParam
        ? headerParams
        : querystringParams;

      if (col.ContainsKey(paramname))
        {
        col[paramname] = p;
        }
      else
        {
        col.Add(paramname, p);
        }
      }

    /// <summary>
    /// Booleans always go in the query string as "1" or "0".
    /// </summary>
    protected void SetParamValue(string paramname, bool value)
      {
      SetParamValue(paramname, value ? "1" : "0", false);
      }

    /// <summary>
    /// Integers are formatted with the invariant culture and no group separators, so 1234 becomes "1234".
    /// </summary>
    protected void SetParamValue(string paramname, int value)
      {
      // Unlike the string overload, this always targets the query string.
      SetParamValue(paramname, value.ToString(System.Globalization.CultureInfo.InvariantCulture), false);
      }

    /// <summary>
    /// The underscore wrappers forward unchanged. The int form defaults to the query string, while
    /// the string and SecureString forms default to headers.
    /// </summary>
    protected void _SetParamValue(string paramname, string value, bool isHeaderParam = true)
      {
      SetParamValue(paramname, value, isHeaderParam);
      }

    protected void _SetParamValue(string paramname, SecureString value, bool isHeaderParam = true)
      {
      SetParamValue(paramname, value, isHeaderParam);
      }

    protected void _SetParamValue(string paramname, bool value)
      {
      SetParamValue(paramname, value);
      }

    protected void _SetParamValue(string paramname, int value, bool isHeaderParam = false)
      {
      SetParamValue(paramname, value.ToString(System.Globalization.CultureInfo.InvariantCulture), isHeaderParam);
      }

    /// <summary>
    /// Keys are handled the same way as in the string overload, but this stores an
    /// ApiParameterSecure, which keeps its own read-only copy and never shows the value in log
    /// text.
    /// </summary>
    protected void SetParamValue(string paramname, SecureString value, bool isHeaderParam = true)
      {
      if (paramname == null)
        {
        throw new ArgumentNullException("paramname");
        }

      paramname = paramname.Trim().ToLowerInvariant();

      var p = new ApiParameterSecure(paramname, value);

      var col = isHeaderParam
        ? headerParams
        : querystringParams;

      if (col.ContainsKey(paramname))
        {
        col[paramname] = p;
        }
      else
        {
        col.Add(paramname, p);
        }
      }
    
    /// <summary>
    /// Returns a description of this API call that is safe for logging. I.e., it contains no sensitive information.
    /// </summary>
    public abstract string SafeDesc { get; }
    public abstract IEnumerable<string> RequiredParameters { get; }
    
    public virtual IEnumerable<IApiParameter> HeaderParameters { get { return headerParams.Values; } }
    public virtual IEnumerable<IApiParameter> QueryStringParameters { get { return querystringParams.Values; } }

    /// <summary>
    /// Required names are looked up exactly as given, while stored keys are lower-cased, so a
    /// required name must be lower-case to be found. A parameter counts only when HasValue is true,
    /// so a null string, or a null or empty SecureString, is reported as missing. All missing names
    /// are gathered before one exception is thrown, e.g. "...:  config | accountlevel".
    /// </summary>
    public void EnforceRequiredParameters()
      {
      var missingParams = new List<string>();

      foreach (var rp in RequiredParameters)
        {
        var isRequiredParamSpecified = (headerParams.ContainsKey(rp) && headerParams[rp].HasValue)
          || (querystringParams.ContainsKey(rp) && querystringParams[rp].HasValue);

        if (!isRequiredParamSpecified)
          {
          missingParams.Add(rp);
          }
        }

      if (missingParams.Count > 0)
        {
        throw new Exception(string.Format("API Call Missing the following Required parameters:  {0}", string.Join(" | ", missingParams.ToArray())));
        }
      }

    /// <summary>
    /// Routes to Send(Func) with the wrapper's SendApiCall. Because that base overload throws
    /// NotSupportedException, each concrete call must override one of the two.
    /// </summary>
    public virtual bool Send()
      {
      return Send(ApiWrapper.SendApiCall);
      }

    /// <summary>
    /// Older calls override this; calls built with an ApiWrapper override Send() instead.
    /// </summary>
    public virtual bool Send(Func<ApiCallBase, HttpWebResponse> apiCaller)
      {
      throw new NotSupportedException(SafeDesc + ": use Send()");
      }

    /// <summary>
    /// These keep their last values; the error checks below assign ResponseErrorCode and
    /// ResponseErrorMessage just before they throw.
    /// </summary>
    public virtual Exception Error { get; protected set; }

    public virtual int? ResponseErrorCode { get; protected set; }

    public virtual string ResponseErrorMessage { get; protected set; }
    
    /// <summary>
    /// Produces e.g. "[ config.aspx | get ]:  &lt;message&gt;", with an empty message when no Error
    /// is set.
    /// </summary>
    public string GetErrorHeader()
      {
      return string.Format("[ {0} | {1} ]:  {2}",
        Page,
        Op,
        (Error == null ? string.Empty : Error.Message)
        );
      }

    /// <summary>
    /// Uses GetLogEntry, which masks values only for sensitive names or secure parameters, so other
    /// parameter values do appear in this detail.
    /// </summary>
    public string GetErrorDetail()
      {
      var sb = new StringBuilder();

      sb.AppendLine(GetErrorHeader());

      sb.AppendLine("      Query String:");
      foreach (var qsp in QueryStringParameters)
        {
        sb.AppendLine(string.Format("        {0}",
          qsp.GetLogEntry()
          ));
        }

      sb.AppendLine("      Headers:");
      foreach (var hdrp in HeaderParameters)
        {
        sb.AppendLine(string.Format("        {0}", hdrp.GetLogEntry()));
        }

      return sb.ToString();
      }
    
    /// <summary>
    /// Stored as a header, since the string overload defaults to headers.
    /// </summary>
    public void SetToolName(string toolname)
      {
      SetParamValue(ApiConstants.ToolParam, toolname);
      }

    public void SetToolVersion(string ver)
      {
      SetParamValue(ApiConstants.AppVersionParam, ver);
      }

    /// <summary>
    /// Authorization token
    /// </summary>
    public void SetAuthID(SecureString authid)
      {
      // The token is stored as a plain-string header parameter, so its log entry is hidden only
      // because authid is listed in ApiConstants.SensitiveFields.
      SetParamValue(ApiConstants.AuthIdParam, authid.GetInsecureString());
      }

    /// <summary>
    /// Request body for calls that post data, set by subclass constructors.
    /// </summary>
    public string PostData { get; protected set; }

    /// <summary>
    /// The content type is checked before the body is read, and the body is checked for an "ERROR:"
    /// prefix before it is returned. Once a response exists it is closed on every path. A null
    /// response makes the format check throw ArgumentNullException.
    /// </summary>
    protected string GetDataAsText(Func<ApiCallBase, HttpWebResponse> apiCaller)
      {
      if (apiCaller == null)
        {
        throw new ArgumentNullException("apiCaller");
        }

      var resp = apiCaller(this);

      try
        {
        CheckForUnexpectedFormat(resp);

        var retVal = resp.GetTextContent();

        CheckForTextResponseError(retVal);

        return retVal;
        }
      finally
        {
        if (resp != null)
          {
          resp.Close();
          }
        }
      }

    /// <summary>
    /// Works like GetDataAsText but returns raw bytes with no text error check. The result is null
    /// when the response has no stream.
    /// </summary>
    protected byte[] GetDataAsBinary(Func<ApiCallBase, HttpWebResponse> apiCaller)
      {
      if (apiCaller == null)
        {
        throw new ArgumentNullException("apiCaller");
        }

      var resp = apiCaller(this);

      try
        {
        CheckForUnexpectedFormat(resp);

        return resp.GetBinaryContent();
        }
      finally
        {
        if (resp != null)
          {
          resp.Close();
          }
        }
      }

    /// <summary>
    /// Invokes an API call and returns a strongly-typed value.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="apiCaller">A function that invokes an ApiCallBase and returns the HttpWebResponse</param>
    /// <returns></returns>
    protected T GetValueFromJsonResponse<T>(Func<ApiCallBase, HttpWebResponse> apiCaller)
      {
      if (apiCaller == null)
        {
        throw new ArgumentNullException("apiCaller");
        }

      var resp = apiCaller(this);

      try
        {
        CheckForUnexpectedFormat(resp);

        // The body is parsed as an ApiJsonResponse<T> envelope. An empty or whitespace body yields
        // null, and so default(T) with no error check.
        var cr = resp.GetTextContent().FromJson<T>();

        if (cr == null)
          {
          return default(T);
          }

        // A set Error flag throws here before Value is read; otherwise Value is returned, which is
        // default(T) when the envelope lacks it.
        CheckForJsonResponseError(cr);

        return Equals(cr.Value, default(T)) ? default(T) : cr.Value;
        }
      finally
        {
        if (resp != null)
          {
          resp.Close();
          }
        }
      }

    protected void CheckForUnexpectedFormat(HttpWebResponse resp)
      {
      var foundFormat = resp.GetContentFormat();

      // A mismatch always throws, but a text body is inspected first so that an "ERROR:" reply
      // surfaces as the server's message, with ResponseErrorMessage set, instead of a format
      // complaint. Unrecognised content types also count as Text, so an HTML page takes that path
      // too.
      if (foundFormat != ExpectedDataFormat)
        {
        if (foundFormat == ApiContentFormat.Text)
          {
          CheckForTextResponseError(resp.GetTextContent());
          }

        throw new Exception(string.Format("Unexpected Response Format.\r\nExpected: {0}\r\nReceived: {1}", ExpectedDataFormat, foundFormat));
        }
      }

    /// <summary>
    /// For "ERROR: Bad id", ResponseErrorMessage becomes " Bad id" (prefix removed, leading space
    /// kept) and the code is cleared to null. Code-based checks such as IsConfigNotFoundError must
    /// therefore fall back to the message.
    /// </summary>
    protected void CheckForTextResponseError(string resptext)
      {
      if (!resptext.IsError())
        {
        return;
        }

      var err = resptext.GetErrorMessage();

      ResponseErrorCode = null;
      ResponseErrorMessage = err.Message;

      throw new Exception(string.Format("SF API Responded with Error:  {0}", err));
      }

    /// <summary>
    /// Null envelopes and those with Error false pass. Otherwise the server's numeric code and
    /// message are recorded before throwing.
    /// </summary>
    protected void CheckForJsonResponseError(IApiJsonResponse cr)
      {
      if (cr == null || !cr.Error)
        {
        return;
        }

      ResponseErrorCode = cr.ErrorCode;
      ResponseErrorMessage = cr.ErrorMessage;

      throw new Exception(string.Format("SF API Responded with Error {0}:  {1}",
        cr.ErrorCode, cr.ErrorMessage));
      }
    }
  }
