using System;


namespace AutoNotifier
{
    /// <summary>
    /// Indicates that a method is called whenever the associated
    /// auto-property changes value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AutoNotifierChangedAttribute : Attribute
    {
        /// <summary>
        /// The method name is not stored, so nothing can read it back at run time; only the
        /// attribute usage in source carries it.
        /// </summary>
        public AutoNotifierChangedAttribute( string methodName )
        {
        }
    }
}
