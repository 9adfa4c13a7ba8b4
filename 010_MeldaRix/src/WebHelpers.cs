/*
 * Builds and sends the HTTP requests behind API calls. SendRequest appends query-string parameters
 * to the URI, creates the request with a timeout and the shared Proxy, adds header parameters,
 * posts streamData when it is given, and returns the response. The other helpers build the base
 * and page URIs, encode parameters, and format request details for error text without sensitive
 * header values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using NullGuardEx;

namespace MeldaRix
  {
  public static class WebHelpers
    {
    // Specified in Milliseconds
    public const int DefaultHttpTimeoutMs = 15000;

    /// <summary>
    /// Proxy given to every request made by GetWebRequest; null keeps the system default.
    /// </summary>
    public static IWebProxy Proxy { get; set; }

    public static HttpWebResponse SendRequest(
      Uri uri,
      IEnumerable<IApiParameter> querystringParams = null,
      IEnumerable<IApiParameter> headerParams = null,
      int? timeout = null,
      string streamData = null,
      bool writeToLog = false)
      {
      if (querystringParams != null)
        {
        uri = uri.AppendQueryString(querystringParams);
        }

      var req = GetWebRequest(uri, timeout);

      // The trace line shows only host and path, never query or header values, e.g. "API Call:
      // host/rest/config.aspx  [ Timeout = 15,000 ms]".
      if (writeToLog)
        {
        Trace.WriteLine(string.Format("{0:G}:  API Call:  {1}{2}  [ Timeout = {3:N0} ms]",
          DateTime.Now, req.Address.Host, req.Address.AbsolutePath, req.Timeout));
        }

      if (headerParams != null)
        {
        req.AddToHeader(headerParams);
        }

      // Any non-null body, even an empty string, switches the request to POST with content type
      // text/xml; without one the request stays a GET.
      if (streamData != null)
        {
        req.Method = "POST";
        req.ContentType = "text/xml";

        using (var sw = new StreamWriter(req.GetRequestStream()))
          {
          sw.Write(streamData);
          }
        }

      // GetResponse throws WebException for error status codes, so server-side failures surface as
      // exceptions rather than as a returned response.
      return req.GetResponse() as HttpWebResponse;
      }

    public static HttpWebRequest GetWebRequest(
      [CheckNull] 
      string address)
      {
      if (address == null) { throw new ArgumentNullException("address", "[NullGuardEx] address is null."); }

      return GetWebRequest(new Uri(address));
      }

    public static WebRequest GetWebRequestWithProxy(string address)
      {
      return GetWebRequest(address);
      }

    public static HttpWebRequest GetWebRequest(Uri uri, int? timeout = null)
      {
      var retVal = WebRequest.CreateHttp(uri);
      // A null timeout falls back to 15000 ms. The Proxy is applied only when it is set; otherwise
      // the system default stays.
      retVal.Timeout = timeout ?? DefaultHttpTimeoutMs;
      if (Proxy != null)
        {
        retVal.Proxy = Proxy;
        }

      return retVal;
      }

    public static Uri BuildApiBaseUri(string protocol, string accountUrl)
      {
      if (string.IsNullOrWhiteSpace(protocol))
        {
        throw new ArgumentNullException("protocol");
        }

      if (string.IsNullOrWhiteSpace(accountUrl))
        {
        throw new ArgumentNullException("accountUrl");
        }

      return new Uri(string.Format("{0}://{1}/rest/", protocol, accountUrl.TrimEnd('/')));
      }

    public static Uri AddPageToUri(this Uri baseuri, string page)
      {
      return new Uri(baseuri, page);
      }

    public static Uri BuildApiCallUri(this Uri accountApiBase, string page)
      {
      var ub = new UriBuilder(new Uri(accountApiBase, page));
      return ub.Uri;
      }
    public static Uri AppendQueryString(this Uri baseUri, string querystring)
      {
      var ub = new UriBuilder(baseUri);

      // Setting Query replaces any query already on the URI rather than adding to it.
      ub.Query = querystring;

      return ub.Uri;
      }

    public static Uri AppendQueryString(this Uri baseUri, IEnumerable<IApiParameter> theParams)
      {
      if (theParams != null)
        {
        return AppendQueryString(baseUri, theParams.ToQueryString());
        }

      return baseUri;
      }

    public static string ToQueryString(this IEnumerable<IApiParameter> theParams)
      {
      if (theParams == null)
        {
        return string.Empty;
        }

      var tmpSb = new StringBuilder();

      foreach (var p in theParams)
        {
        // Every parameter is prefixed with "&", so op=get and accountlevel=1 give
        // "&op=get&accountlevel=1", with a leading separator.
        tmpSb.AppendFormat("&{0}", p.EncodeForQueryString());
        }

      return tmpSb.ToString();
      }

    public static void AddToHeader(this HttpWebRequest req, IEnumerable<IApiParameter> theParams)
      {
      if (req == null || theParams == null)
        {
        return;
        }

      foreach (var p in theParams)
        {
        // Headers.Add(string) parses the "name:value" form that EncodeForHeader produces; the
        // value stays URL-encoded.
        req.Headers.Add(p.EncodeForHeader());
        }
      }

    public static string GetErrorDetail(this HttpWebRequest req)
      {
      if (req == null)
        {
        return string.Empty;
        }

      var sb = new StringBuilder();

      sb.AppendLine(string.Format("{0}{1}:", req.Address.Host, req.Address.AbsolutePath));

      sb.AppendLine(string.Format("  Query String:  {0}", req.Address.Query));

      sb.AppendLine("       Headers:  ");
      foreach (var k in req.Headers.Keys)
        {
        var keyString = k != null ? k.ToString() : null;
        // Null keys and names in SensitiveFields show <HIDDEN>; all other header values are
        // written out.
        var valString = keyString == null || ApiConstants.IsSensitive(keyString) ? "<HIDDEN>" : req.Headers[keyString];

        sb.AppendLine(string.Format("    {0} = {1}", k, valString));
        }

      return sb.ToString();
      }
    }
  }
