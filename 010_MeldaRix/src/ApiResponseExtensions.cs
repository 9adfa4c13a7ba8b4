/*
 * Reads plain-text API replies. A reply starting with "ERROR:" in any letter case is an error
 * whose message is the text after that prefix. Null or empty text gives "<UNKNOWN ERROR>", and
 * IsHtmlDoc spots an HTML page even after leading whitespace.
 */
using System;

namespace MeldaRix
  {
  public static class ApiResponseExtensions
    {
    public static bool IsError(this string respText)
      {
      return !string.IsNullOrEmpty(respText) && respText.StartsWith(ApiConstants.ErrorPrefix, StringComparison.OrdinalIgnoreCase);
      }

    public static Exception GetErrorMessage(this string respText)
      {
      return new Exception(string.IsNullOrEmpty(respText)
        ? "<UNKNOWN ERROR>"
        : respText.IsError() ? respText.Substring(ApiConstants.ErrorPrefix.Length) : respText);
      }

    public static bool IsHtmlDoc(this string respText)
      {
      return !string.IsNullOrEmpty(respText) && respText.TrimStart().StartsWith(ApiConstants.HtmlDocPrefix, StringComparison.OrdinalIgnoreCase);
      }
    }
  }
