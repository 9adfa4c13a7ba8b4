using System;
using System.Collections.Generic;
using System.Text;
using System.Net;

namespace JalvaRa.Analytics
{
    public static class AnalyticsExtensions
    {
        /// <summary>
        /// A helper extension to provide simple flag checking on the optional hits enum
        /// </summary>
        public static bool HasFlag(this OptionalHitParameters enumItem, OptionalHitParameters flag)
        {
            // True only when every bit in flag is set; with flag None this is always true.
            return ((short)enumItem & (short)flag) == (short)flag;
        }


        /// <summary>
        /// An extension to simplify dictionary "Appending"
        /// </summary>
        public static void Append(this Dictionary<string, string> x, Dictionary<string, string> y)
        {
            if (y != null && y.Count > 0)
            {
                foreach (var kvp in y)
                {
                    // Later values win: an existing key in x is overwritten by y's value.
                    x[kvp.Key] = kvp.Value;
                }
            }
        }

        /// <summary>
        /// An extension to URL encode a single key/value pair as "key=value"
        /// </summary>
        public static string UrlEncode(this KeyValuePair<string, string> kvp)
        {
            // Each key and value is escaped separately; Uri.EscapeDataString throws on a null
            // value, so a null parameter value fails the send.
            return string.Format("{0}={1}",
                                 Uri.EscapeDataString(kvp.Key),
                                 Uri.EscapeDataString(kvp.Value));
        }


        /// <summary>
        /// An extension to simplify URL encoding the Measurement protocol POST parameters
        /// </summary>
        public static byte[] UrlEncodeForPost(this IEnumerable<KeyValuePair<string, string>> values)
        {
            if (values == null)
            {
                return new byte[] { };
            }

            var builder = new StringBuilder();

            // Order follows dictionary enumeration, so parameter order in the body is not
            // guaranteed.
            foreach (var item in values)
            {
                //This is only url-encoding single parameters at a time 
                //(i.e. no vanilla form encoding happening here)
                builder.AppendFormat("{0}&", item.UrlEncode());
            }
            // Drop the trailing separator, if any parameters were written
            if (builder.Length > 0)
                builder.Remove(builder.Length - 1, 1);

            // An empty input yields an empty byte array, the same result as a null input.
            return Encoding.UTF8.GetBytes(builder.ToString());
        }

        /// <summary>
        /// Maps HTTP error codes to .Net exceptions for thrown GA outbound exceptions
        /// </summary>
        public static bool IsResponseError(this HttpWebResponse resp, out Exception err)
        {
            err = null;
            // A null response is reported as no error.
            if (resp == null)
                return false;

            // Status codes 400 and above count as errors; 3xx and below do not.
            if ((int)resp.StatusCode < 400)
                return false;

            err = new Exception(string.Format("{0}:  {1}",
                                              resp.StatusCode,
                                              resp.StatusDescription));
            return true;
        }
    }



    /// <summary>
    /// Interface that abstracts our app's access to read-only GA entities
    /// </summary>
    public interface IGoogleAnalyticsConnector
    {
        string TrackingId { get; }
        string ClientId { get; }
        string AppName { get; }
        string AppVersion { get; }
    }

    public static class Constants
    {
        public const string WebMethod = "POST";
        public const string ContentType = "application/x-www-form-urlencoded";
        /// <summary>
        /// Equals the number of entries _BuildClientParams adds.
        /// </summary>
        public const int BaseParamsRequiredCount = 5;

        //URL POST PARAMETERS static const strings
        public const string ProtocolVersionParamName = "v";
        public const string TrackingIdParamName = "tid";
        public const string ClientIdParamName = "cid";
        public const string HitTypeParamName = "t";
        public const string AppNameParamName = "an";
        public const string AppVersionParamName = "av";
        public const string SessionControlParamName = "sc";
        public const string NonInteractiveHitParamName = "ni";
        public const string ContentDescriptionParamName = "cd";
        public const string EventCatetoryParamName = "ec";
        public const string EventActionParamName = "ea";
        public const string EventLabelParamName = "el";
        public const string EventValueParamName = "ev";
        public const string ExceptionParamName = "exd";
        public const string ExceptionIsFatalParamName = "exf";

        //these are our optional hit param names
        public const string ScreenResolutionParamName = "sr";
        public const string WindowSizeParamName = "vp";
        public const string UserLanguageParamName = "ul";

        //these are our "statically defined" values for our posts
        public const string ProtocolVersion = "1";
        public const string TrueValue = "1";
        public const string FalseValue = "0";

        //These static const's designate the first-level definitions defined by GA
        public const string SessionStart = "start";
        public const string SessionEnd = "end";
        public const string EventHitType = "event";
        public const string ExceptionHitType = "exception";
        public const string ScreenHitType = "appview";
    }

    
    /// <summary>
    /// Values are bit flags and may be combined, e.g. ScreenResolution | UserLanguage is 0x5.
    /// </summary>
    [Flags]
    public enum OptionalHitParameters : short
    {
        None = 0,
        ScreenResolution = 0x1,
        WindowSize = 0x2,
        UserLanguage = 0x4,
        SessionControl = 0x8,
        DeviceId = 0x10,
        All = 0x1F,
    }
}
