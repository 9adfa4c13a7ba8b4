/*
 * Defines an exception that carries a corruption category and builds its message from it: the
 * constructor sends the category through GetMessage to the base Exception, then stores it in
 * Category. The enum's aliases share their targets' values, so they get the same messages.
 */
using System;

namespace MeldaRix.Lorroro
{
    public enum CorruptionCategory
    {
        None,
        Registry,
        Paths,
        /// <summary>
        /// MissingRegistryKey equals Registry and FileSystem equals Paths, so no switch or
        /// comparison can tell an alias from its target.
        /// </summary>
        MissingRegistryKey = Registry,
        FileSystem = Paths,
    }

    public class CorruptedInstallationException : Exception
    {
        public CorruptionCategory Category { get; protected set; }

        public const string RegistryCorruptionMessage = "The UMT registry settings have become corrupted.  \n\nPlease repair the installation.";
        public const string PathsCorruptionMessage = "Application folders required by UMT have become corrupted.  \n\nPlease repair the installation.";
        public const string UnknownCorruptionMessage = "The UMT installation has become corrupted for an unknown reason.  \n\nPlease repair the installation.";

        public static string GetMessage(CorruptionCategory category)
        {
            string message = null;

            switch (category)
            {
                case CorruptionCategory.Registry:
                    message = RegistryCorruptionMessage;
                    break;
                case CorruptionCategory.Paths:
                    message = PathsCorruptionMessage;
                    break;
                // None and undeclared values, such as (CorruptionCategory)7, land here, so
                // GetMessage never returns null.
                default:
                    message = UnknownCorruptionMessage;
                    break;
            }

            return message;
        }

        /// <summary>
        /// GetMessage is static so it can run inside the base-constructor call; innerEx may be left
        /// null.
        /// </summary>
        public CorruptedInstallationException(CorruptionCategory category, Exception innerEx = null)
          : base(GetMessage(category), innerEx)
        {
            Category = category;
        }
    }
}
