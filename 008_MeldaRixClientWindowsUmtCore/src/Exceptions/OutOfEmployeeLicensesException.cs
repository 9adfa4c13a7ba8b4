namespace MeldaRix.Client.Windows.Umt.Core.Exceptions
{
    /// <summary>
    /// An exception that is caused by an error response from the MeldaRix v1 API when setting the user IsEmployee property
    /// but all of the seat/employee licenses have already been assigned.  In this case, a message (ResponseErrorMessage) will be
    /// returned stating that the account has reached its license limit.
    /// </summary>
    public class OutOfEmployeeLicensesException : MeldaRixV1ApiException
    {
        /// <summary>
        /// Carries the API code and message unchanged; the base class builds the exception text, so
        /// callers can catch this type to tell a full license count apart from other API errors.
        /// </summary>
        public OutOfEmployeeLicensesException(int? responseErrorCode, string responseErrorMessage)
            : base(responseErrorCode, responseErrorMessage)
        {
        }

        public OutOfEmployeeLicensesException(int? responseErrorCode, string responseErrorMessage, System.Exception innerException)
            : base(responseErrorCode, responseErrorMessage, innerException)
        {
        }
    }
}
