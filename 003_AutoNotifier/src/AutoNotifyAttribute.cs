using System;

namespace AutoNotifier
{
    /// <summary>
    /// Marks a property whose setter raises PropertyChanged itself.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AutoNotifyAttribute : Attribute
    {
    }
}
