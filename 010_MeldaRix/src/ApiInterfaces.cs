using System;

namespace MeldaRix
{
    public interface IApiParameter
    {
        String Name { get; }
        Boolean HasValue { get; }

        /// <summary>
        /// Encodes the parameter (and value) in a secure and safe format for transmitting via GET querystring
        /// Should contain a leading ampersand. For example:
        /// EncodeForQueryString() -> "&appkey=YOUR_APP_KEY"
        /// </summary>
        String EncodeForQueryString();

        /// <summary>
        /// Encodes the parameter (and value) in a secure and safe format for transmitting via POST Headers
        /// </summary>
        String EncodeForHeader();

        /// <summary>
        /// Retrieves a safe representation of the parameter to log as part of API call
        /// </summary>
        String SafeDesc { get; }

        /// <summary>
        /// Like SafeDesc, the log entry is written with the API call, so it must not expose the raw
        /// value.
        /// </summary>
        String GetLogEntry();
    }

    public interface IApiJsonResponse
    {
        /// <summary>
        /// These members mirror the error fields of a Json reply; ErrorCode is a plain Int32 so
        /// that codes outside ApiErrorCode still parse.
        /// </summary>
        Boolean Error { get; set; }
        String ErrorMessage { get; set; }
        Int32 ErrorCode { get; set; }
    }
}
