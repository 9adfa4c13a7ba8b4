using System;
using System.IO;

namespace MeldaRix.Client.Core.Exceptions
{
    /// <summary>
    /// Exception class for the MeldaRixDiskFullException.
    /// </summary>
    public class MeldaRixDiskFullException : IOException
    {   
        /// <summary>
        /// Gets a value indicating the message for the MeldaRixDiskFullException.
        /// </summary>
        public const string MeldaRixDiskFullExcpetionMessage = "There is not enough space available";

        /// <summary>
        /// Initializes a new instance of the MeldaRixDiskFullException class.
        /// </summary>
        public MeldaRixDiskFullException(): base(MeldaRixDiskFullExcpetionMessage){}

        /// <summary>
        /// Initializes a new instance of the MeldaRixDiskFullException class.
        /// </summary>
        public MeldaRixDiskFullException(Exception innerException): base(MeldaRixDiskFullExcpetionMessage, innerException){}

    }
}
