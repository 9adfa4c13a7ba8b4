using System;


namespace AutoNotifier
{
    /// <summary>
    /// Indicates that an auto-property should not be wrapped as a notifier.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AutoNotifierIgnoreAttribute : Attribute
    {
    }
}
