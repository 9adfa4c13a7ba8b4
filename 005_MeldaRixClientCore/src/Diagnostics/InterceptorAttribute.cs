using System;

namespace MeldaRix.Client.Core.Diagnostics
{
    /// <summary>
    /// Marks a method whose calls were traced by a build-time weaver; here a plain marker.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class InterceptorAttribute : Attribute
    {
    }
}
