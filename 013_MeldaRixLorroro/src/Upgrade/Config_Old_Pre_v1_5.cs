using System;
using System.IO;
using Newtonsoft.Json;

namespace MeldaRix.Lorroro.Upgrade
{
    /// <summary>
    /// Holds configuration state that is persisted elsewhere.
    /// This class was obsolete as of v1.5, in favor of proper .NET configuration.
    /// But, now it lives on only to help upgrade to proper .NET configuration.
    /// </summary>
    [Obsolete]
    public class Config_Old_Pre_v1_5
    {
        public static readonly string ConfigFilePath = Path.Combine(Configuration.AppDataDirectory, "umt.config");

        public string AccountUrl { get; set; }

        public string MeldaRixUser { get; set; }

        public bool ConnectDefaultDomainOnStartup { get; set; }

        public MeldaRixUserOptions UserOptions { get; set; }

        public ActionOptions ActionsFilter { get; set; }

        public DomainConfig[] Domains { get; set; }

        public static bool Exists
        {
            get { return File.Exists(ConfigFilePath); }
        }

        /// <summary>
        /// Back up (Move) the old config file to a new location.
        /// </summary>
        /// <returns>The object that was backed up (allows easier access to code).</returns>
        public static Config_Old_Pre_v1_5 Backup()
        {
            if (Exists)
            {
                // The file is loaded before the move, and a bad JSON file throws before anything
                // is moved.
                Config_Old_Pre_v1_5 loaded = Load();

                var fi = new FileInfo(ConfigFilePath);
                string bakFilePath = ConfigFilePath + ".bak";
                int counter = 0;
                // Existing backups are never overwritten. The names go .bak, then .bak1, .bak2,
                // and so on.
                while (File.Exists(bakFilePath))
                {
                    ++counter;
                    bakFilePath = ConfigFilePath + ".bak" + counter;
                }

                fi.MoveTo(bakFilePath);

                return loaded;
            }

            return null;
        }

        public static Config_Old_Pre_v1_5 Load()
        {
            Config_Old_Pre_v1_5 loaded = null;

            if (File.Exists(ConfigFilePath))
            {
                // File content that is empty or whitespace may deserialize to null instead of an
                // object.
                loaded = JsonConvert.DeserializeObject<Config_Old_Pre_v1_5>(File.ReadAllText(ConfigFilePath));
            }
            else
            {
                // A missing file gives a default instance, never null.
                loaded = new Config_Old_Pre_v1_5();
            }

            return loaded;
        }

        public UmtConfig Convert()
        {
            // Converts older type config file to newer, Json-based version 1.5 version.
            var upgrade = new UmtConfig
            {
                Domains = this.Domains
            };

            return upgrade;
        }
    }
}
