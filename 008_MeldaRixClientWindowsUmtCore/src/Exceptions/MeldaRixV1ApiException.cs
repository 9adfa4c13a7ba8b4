namespace MeldaRix.Client.Windows.Umt.Core.Exceptions
{
    using System;

    /// <summary>
    /// The base type for all exceptions caused by invoking MeldaRix v1 API methods.
    /// </summary>
    public class MeldaRixV1ApiException : Exception
    {
        public static string MessagePrefix { get { return "MeldaRix v1 API Error"; } }
        /// <summary>
        /// Formats as prefix, code and message; a code of 42 with text "bad" gives "MeldaRix v1 API
        /// Error:  42: bad".
        /// </summary>
        protected static string BuildMessage(int? code, string msg)
        {
            string formatString = "{0}:  {1}: {2}";
            var s = MessagePrefix;
            // A null code is shown as the placeholder text instead of an empty field.
            var xcode = (code.HasValue ? code.GetValueOrDefault().ToString() : null) ?? " < No Code>";
            return string.Format(formatString, s, xcode, msg);
        }

        /// <summary>
        /// Gets the response error code.
        /// It is not clear at this time whether this is a success code or an internal
        /// MeldaRix API error code.  In any case, since this property comes from the
        /// API's response, it is named accordingly. 
        /// </summary>
        /// <value>
        /// The response error code.
        /// </value>
        public int? ResponseErrorCode { get; private set; }
        public string ResponseErrorMessage { get; private set; }

        /// <summary>
        /// Settable after construction so callers can attach call details; it is not part of
        /// Message.
        /// </summary>
        public string ApiCallDetail { get; set; }

        public MeldaRixV1ApiException(int? responseErrorCode, string responseErrorMessage) : base(BuildMessage(responseErrorCode, responseErrorMessage))
        {
            this.ResponseErrorCode = responseErrorCode;
            this.ResponseErrorMessage = responseErrorMessage;
        }
        public MeldaRixV1ApiException(int? responseErrorCode, string responseErrorMessage, Exception innerException) : base(BuildMessage(responseErrorCode, responseErrorMessage), innerException)
        {
            this.ResponseErrorCode = responseErrorCode;
            this.ResponseErrorMessage = responseErrorMessage;
        }
    }
}
