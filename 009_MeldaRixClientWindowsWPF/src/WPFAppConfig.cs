/*
 * Extends the shared AppConfig with Windows-only start-up values. The OAuth client id, secret and
 * supported connectors go to the base constructor, and the rest are kept in get-only properties
 * fixed at construction.
 */
using System.Collections.Generic;
using MeldaRix.Client.Core;

namespace MeldaRix.Client.Windows.WPF
{
    /// <summary>
    /// AppConfig with the Windows program's names and start-up flags.
    /// </summary>
    public class WPFAppConfig : AppConfig
    {
        /// <summary>
        /// Values are stored exactly as passed: nothing is checked, and null strings stay null.
        /// </summary>
        public WPFAppConfig(string oAuthClientId, string oAuthClientSecret, IEnumerable<string> supportedConnectors,
            bool newFileUploadEnabled, string exeName, string shortName, string productName, bool isFirstInstance)
            : base(oAuthClientId, oAuthClientSecret, supportedConnectors)
        {
            NewFileUploadEnabled = newFileUploadEnabled;
            ExeName = exeName;
            ShortName = shortName;
            ProductName = productName;
            IsFirstInstance = isFirstInstance;
        }

        public bool NewFileUploadEnabled { get; }
        public string ExeName { get; }
        public string ShortName { get; }
        public string ProductName { get; }
        public bool IsFirstInstance { get; }
    }
}
