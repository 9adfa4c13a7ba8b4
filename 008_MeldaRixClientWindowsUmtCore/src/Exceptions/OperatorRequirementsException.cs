using System;

namespace MeldaRix.Client.Windows.Umt.Core.Exceptions
{
    /// <summary>
    /// Exception to be throw when an unmet requirement for a tool operator is discovered.
    /// </summary>
    public class OperatorRequirementsException : Exception
    {
        /// <summary>
        /// A null message is replaced by an empty string so Message is never null.
        /// </summary>
        public OperatorRequirementsException(string message)
            : base(message ?? "")
        {
        }

        public OperatorRequirementsException(string message, Exception innerException)
            : base(message ?? "", innerException)
        {
        }
    }
}
