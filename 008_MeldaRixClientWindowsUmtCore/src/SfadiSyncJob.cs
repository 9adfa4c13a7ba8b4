using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using MeldaRix.Client.Windows.Umt.Core.Extensions;
using MeldaRix.Client.Windows.Umt.Core.Rules;

namespace MeldaRix.Client.Windows.Umt.Core
{
    /// <summary>
    /// Represents an .sfutj synchronization job file.
    /// </summary>
    public sealed class SfadiSyncJob
    {
        /// <summary>
        /// Parameterless constructor for creating a job before its properties are set.
        /// </summary>
        public SfadiSyncJob()
        {
        }

        /// <summary>
        /// Create a <see cref="SfadiSyncJob"/> object using an SfadiSyncJobDto and a ProtectedDataProvider
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="protector"></param>
        public SfadiSyncJob(SfadiSyncJobDto dto, ProtectedDataProvider protector)
        {
            this.JobID = dto.JobID;
            // Credentials are decrypted with the protector as the job is built, so a failed
            // decryption makes construction throw.
            this.MeldaRixCreds = new MeldaRixCredentials(dto.MeldaRixCreds, protector);
            this.DomainCreds = new DomainCredentials(dto.DomainCreds, protector);
            this.Rules = dto.Rules;
            this.AllowDisables = dto.AllowDisables;
        }

        /// <summary>
        /// Job ID
        /// </summary>
        public string JobID { get; set; }

        /// <summary>
        /// Allow disables
        /// </summary>
        public bool AllowDisables { get; set; }

        /// <summary>
        /// Decrypted MeldaRixCredentials 
        /// </summary>
        public MeldaRixCredentials MeldaRixCreds { get; set; }

        /// <summary>
        /// Decrypted DomainCredentials
        /// </summary>
        public DomainCredentials DomainCreds { get; set; }

        /// <summary>
        /// Collection of Rules
        /// </summary>
        public RuleDto[] Rules { get; set; }

        /// <summary>
        /// Loads a .sfutj job file from disk into a new SfadiSyncJob object.
        /// </summary>
        /// <param name="filepath">Path of the job file on disk.</param>
        /// <param name="protector">Instance of <see cref="ProtectedDataProvider"/> used to decrypt protected job properties.</param>
        /// <returns>New <see cref="SfadiSyncJob"/> object from the deserialized job file.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="filepath"/> is null or whitespace -OR- <paramref name="protector"/> is null.</exception>
        /// <exception cref="Exception">Deserializing the job file results in a null <see cref="SfadiSyncJobDto"/> object.</exception>
        public static SfadiSyncJob Load(string filepath, ProtectedDataProvider protector)
        {
            if (string.IsNullOrWhiteSpace(filepath))
            {
                throw new ArgumentNullException("filepath");
            }

            if (protector == null)
            {
                throw new ArgumentNullException("protector");
            }

            SfadiSyncJobDto dto;
            // The whole file is read into memory and parsed as BSON; the root must be a document,
            // not an array.
            using (var ms = new MemoryStream(File.ReadAllBytes(filepath)))
            using (var jreader = new BsonReader(ms) { ReadRootValueAsArray = false })
            {
                var jser = new JsonSerializer();
                dto = jser.Deserialize<SfadiSyncJobDto>(jreader);
            }

            if (dto == null)
            {
                // Thrown when the BSON yields no object, so callers never receive a job without
                // data.
                throw new Exception("Failed to load Job information from file.");
            }

            var job = new SfadiSyncJob(dto, protector);
            return job;
        }

        /// <summary>
        /// Loads a sync job file and returns its list of rule IDs.
        /// </summary>
        /// <param name="jobFilePath">Path of the job file on disk.</param>
        /// <param name="protector">Instance of <see cref="ProtectedDataProvider"/> used to decrypt protected job properties.</param>
        /// <returns><see cref="List{T}"/> containing the IDs of all of the rules in the job file.</returns>
        public static List<string> GetRuleIDList(string jobFilePath, ProtectedDataProvider protector)
        {
            SfadiSyncJob job = SfadiSyncJob.Load(jobFilePath, protector);
            var ruleIDs = new List<string>();
            // Load never returns null, so this check never fails; a null Rules array in the file
            // makes the Select throw.
            if (job != null)
            {
                ruleIDs.AddRange(job.Rules.Select((dto) => dto.RuleID));
            }

            return ruleIDs;
        }
    }
}
