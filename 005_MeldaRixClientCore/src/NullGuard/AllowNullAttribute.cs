using System;

namespace NullGuard
{
    /// <summary>
    /// Stand-in for NullGuard.Fody's marker (package not available): the value may be null.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class AllowNullAttribute : Attribute
    {
    }
}
