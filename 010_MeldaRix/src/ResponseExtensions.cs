/*
 * Interprets HTTP responses and recorded API errors. It maps a response's content type to an
 * ApiContentFormat and reads the body as bytes, text or a JSON envelope. It also classifies error
 * codes and messages, e.g. as expired authentication or a missing configuration.
 */
using System;
using System.IO;
using System.Net;
using Newtonsoft.Json;

namespace MeldaRix
  {
  public static class ResponseExtensions
    {
    public const int ResultCode_NotFound = -22;

    public const string ResponseMessage_ConfigNotFound = "Configuration not found";
    
    public static bool IsAuthExpiredError(this int? responseErrorCode)
      {
      // Null, and codes not defined in ApiErrorCode, are never auth errors.
      if (!responseErrorCode.HasValue
        || !Enum.IsDefined(typeof(ApiErrorCode), responseErrorCode))
        {
        return false;
        }

      var ec = (ApiErrorCode)responseErrorCode.Value;

      return ec == ApiErrorCode.Auth_ReauthRequired
        || ec == ApiErrorCode.Auth_BadAuth;
      }

    public static bool IsConfigNotFoundError(this ApiCallBase call)
      {
      if (call == null)
        {
        return false;
        }

      // A code of -22 matches on its own. Text replies clear the code, so for them the message
      // check below is the only route; it is a case-insensitive substring match.
      if (call.ResponseErrorCode.HasValue)
        {
        if (call.ResponseErrorCode.Value == ResultCode_NotFound)
          {
          return true;
          }
        }

      return !string.IsNullOrWhiteSpace(call.ResponseErrorMessage)
        && call.ResponseErrorMessage.ToLowerInvariant().Contains(ResponseMessage_ConfigNotFound.ToLowerInvariant());
      }

    public static ApiContentFormat GetContentFormat(this HttpWebResponse resp)
      {
      if (resp == null)
        {
        throw new ArgumentNullException("resp");
        }

      // Only the media type before any ';' is compared, in lower case, so "Application/JSON;
      // charset=utf-8" gives Json. Anything unlisted, including text/html, is Text.
      switch (resp.ContentType.Split(';')[0].ToLowerInvariant())
        {
        case "application/octet-stream":
          return ApiContentFormat.Binary;

        case "application/json":
          return ApiContentFormat.Json;

        case "application/xml":
          return ApiContentFormat.Xml;

        case "text/plain":
        default:
          return ApiContentFormat.Text;
        }
      }

    public static Byte[] GetBinaryContent(this HttpWebResponse resp)
      {
      if (resp == null)
        {
        throw new ArgumentNullException("resp");
        }

      // The stream is disposed when done. A null stream gives null, not an empty array.
      using (var respStream = resp.GetResponseStream())
        {
        using (var ms = new MemoryStream())
          {
          if (respStream == null)
            {
            return null;
            }

          respStream.CopyTo(ms);

          return ms.ToArray();
          }
        }
      }

    public static string GetTextContent(this HttpWebResponse resp)
      {
      if (resp == null)
        {
        throw new ArgumentNullException("resp");
        }

      var returnValue = (string)null;

      // StreamReader decodes as UTF-8 by default, detecting any byte-order mark, and closes the
      // stream when disposed, so a body can be read only once.
      using (var sr = new StreamReader(resp.GetResponseStream()))
        {
        returnValue = sr.ReadToEnd();
        }

      return returnValue;
      }

    public static ApiJsonResponse<T> FromJson<T>(this string json)
      {
      // Empty or whitespace text gives null instead of a parse error; malformed JSON still throws
      // from Json.NET.
      if (string.IsNullOrWhiteSpace(json))
        {
        return null;
        }

      return JsonConvert.DeserializeObject<ApiJsonResponse<T>>(json);
      }
    }
  }
