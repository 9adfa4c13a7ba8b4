using System;

namespace AutoNotifier
{
    /// <summary>
    /// Marks a class whose [NotifyProperty] auto-properties were woven to raise PropertyChanged.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class NotifyPropertyChangedAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a property that notifies; EvaluatedMembers names dependent properties notified too.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NotifyPropertyAttribute : Attribute
    {
        public string[] EvaluatedMembers { get; set; }
    }
}
