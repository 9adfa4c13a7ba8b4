/*
 * Lists the environments the client can target, built once, and tracks the one currently chosen.
 */
using System;
using System.Collections.Generic;
using MeldaRix.Client.Windows.WPF.Enums;

namespace MeldaRix.Client.Windows.WPF
{
    /// <summary>
    /// A service environment the login window offers. The local stand-in is offered only when
    /// MELDARIX_CONTROL_PLANE (e.g. "localhost:5180") is set.
    /// </summary>
    public class SFEnvironment
    {
        public const string ControlPlaneVariable = "MELDARIX_CONTROL_PLANE";

        public SFEnvironment(string name, SFEnvironmentType type, string appControlPlane, string apiControlPlane)
        {
            Name = name;
            Type = type;
            AppControlPlane = appControlPlane;
            ApiControlPlane = apiControlPlane;
        }

        public string Name { get; }
        public SFEnvironmentType Type { get; }
        public string AppControlPlane { get; }
        public string ApiControlPlane { get; }

        /// <summary>
        /// Built once when the type is first used, so setting the variable after that has no effect
        /// until restart.
        /// </summary>
        public static IList<SFEnvironment> Environments { get; } = CreateEnvironments();

        /// <summary>
        /// Defaults to the first entry, which is Production because CreateEnvironments always adds
        /// it first.
        /// </summary>
        public static SFEnvironment CurrentEnvironment { get; set; } = Environments[0];

        /// <summary>
        /// Returns Name, so a list bound to these objects shows the names.
        /// </summary>
        public override string ToString() => Name;

        private static IList<SFEnvironment> CreateEnvironments()
        {
            var list = new List<SFEnvironment> { new SFEnvironment("Production", SFEnvironmentType.Production, "meldarix.com", "meldarix.com") };
            // One value serves as both the app and API control plane; a whitespace-only value
            // counts as unset.
            var local = Environment.GetEnvironmentVariable(ControlPlaneVariable);
            if (!string.IsNullOrWhiteSpace(local))
            {
                list.Add(new SFEnvironment("Local", SFEnvironmentType.Dev, local, local));
            }
            return list;
        }
    }
}
