/*
 * Two forms of a named request parameter, one holding a plain string and one holding a
 * SecureString. Each encodes itself for a query string ("name=value") or a header ("name:value"),
 * with both parts URL-encoded. Their log forms differ: the plain form hides its value only for
 * names in ApiConstants.SensitiveFields, while the secure form always hides it.
 */
using System.Security;
using System.Web;
using MeldaRix.Lorroro;

namespace MeldaRix
  {
  public class ApiParameter : IApiParameter
    {
    public ApiParameter(string name, string value)
      {
      Name = name;
      Value = value;
      }

    public string Name { get; private set; }

    string Value { get; set; }
    
    public string SafeDesc
      {
      get { return string.Format("{0}=<HIDDEN>", Name); }
      }

    /// <summary>
    /// An empty string still counts as a value here, unlike in the secure form.
    /// </summary>
    public bool HasValue { get { return Value != null; } }

    public string EncodeForQueryString()
      {
      return string.Format("{0}={1}",
        HttpUtility.UrlEncode(Name),
        HttpUtility.UrlEncode(Value)
        );
      }

    public string EncodeForHeader()
      {
      return string.Format("{0}:{1}",
        HttpUtility.UrlEncode(Name),
        HttpUtility.UrlEncode(Value)
        );
      }

    public string GetLogEntry()
      {
      return string.Format("{0} = {1}", Name, Name.IsSensitive() ? "<HIDDEN>" : Value);
      }
    }

  public class ApiParameterSecure : IApiParameter
    {
    public ApiParameterSecure(string name, SecureString value)
      {
      Name = name;
      // The caller's SecureString is copied and the copy made read-only, so later changes to or
      // disposal of the original don't reach this parameter.
      if (value != null)
        {
        Value = value.Copy();
        Value.MakeReadOnly();
        }
      }

    public string Name { get; private set; }

    public SecureString Value { get; set; }
    
    public string SafeDesc
      {
      get { return string.Format("{0}=X", Name); }
      }

    public bool HasValue { get { return Value != null && Value.Length > 0; } }

    public string EncodeForQueryString()
      {
      return string.Format("{0}={1}",
        HttpUtility.UrlEncode(Name),
        HttpUtility.UrlEncode(Value.GetInsecureString())
        );
      }

    public string EncodeForHeader()
      {
      return string.Format("{0}:{1}",
        HttpUtility.UrlEncode(Name),
        HttpUtility.UrlEncode(Value.GetInsecureString())
        );
      }

    public string GetLogEntry()
      {
      return string.Format("{0} = {1}", Name, "<HIDDEN>");
      }
    }
  }
