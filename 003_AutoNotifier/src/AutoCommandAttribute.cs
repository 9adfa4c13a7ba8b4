/*
 * Defines two attribute types that only record member names as strings: one holds execute,
 * can-execute and lock-field names, the other an optional can-execute name.
 */
using System;


namespace AutoNotifier
{
    /// <summary>
    /// Indicates that a method will execute when the a command created
    /// from a field or auto-property is executed.
    /// </summary>
    public class AutoCommandAttribute : Attribute
    {
        public readonly string ExecuteMethodName;
        public readonly string CanExecuteMethodName;
        public readonly string ExecuteLockFieldName;

        /// <summary>
        /// Every parameter defaults to null, so applying the attribute without arguments leaves all
        /// three names null.
        /// </summary>
        public AutoCommandAttribute(
            string executeMethodName = null,
            string canExecuteMethodName = null,
            string executeLockFieldName = null
        )
        {
            this.ExecuteMethodName = executeMethodName;
            this.CanExecuteMethodName = canExecuteMethodName;
            this.ExecuteLockFieldName = executeLockFieldName;
        }
    }

    public class AutoNotifierCommandAttribute : Attribute
    {
        public readonly string CanExecuteMethodName;

        /// <summary>
        /// This constructor leaves CanExecuteMethodName null.
        /// </summary>
        public AutoNotifierCommandAttribute()
        {
        }

        public AutoNotifierCommandAttribute( string canExecuteMethodName )
        {
            CanExecuteMethodName = canExecuteMethodName;
        }
    }
}
