using System;

namespace MeldaRix.Client.Windows.Umt.Exceptions
{
    /// <summary>
    /// The machine does not meet what the tool needs to run, such as the minimum screen size.
    /// </summary>
    public class EnvironmentRequirementsException : Exception
    {
        public EnvironmentRequirementsException(string message) : base(message)
        {
        }
    }
}
