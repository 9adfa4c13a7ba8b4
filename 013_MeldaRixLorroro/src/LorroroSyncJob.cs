/*
 * Holds a synchronization job in two forms: LorroroSyncJob for live use and LorroroSyncJobDto for
 * storage. Each form is built from the other, and the ProtectedDataProvider is passed on to the
 * credential constructors in both directions. Save writes the DTO by hand as one BSON document
 * into memory and then to the file. Load reads the file back through Json.NET's deserializer and
 * wraps the result in a live job. GetRuleIDList loads a whole job only to read its rule IDs.
 */
namespace MeldaRix.Lorroro
{
	#region   "   USINGS   "

	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Bson;
	using Newtonsoft.Json.Serialization;

	#endregion

	/// <summary>
	/// Class that holds a synchronization job: the credentials and the rules
	/// it runs with. Jobs are stored in and loaded from BSON files.
	/// </summary>
	public sealed class LorroroSyncJob
	{
		#region   "▪PUBLIC INTERFACE▪"

		#region   "   CTOR   "

		public LorroroSyncJob()
		{
		}

		/// <summary>
		/// dto must not be null. Rules is assigned by reference, so the job and the dto share one
		/// array.
		/// </summary>
		public LorroroSyncJob(LorroroSyncJobDto dto, ProtectedDataProvider protector)
		{
			JobID = dto.JobID;
			MeldaRixCreds = new MeldaRixCredentials(dto.MeldaRixCreds, protector);
			DomainCreds = new DomainCredentials(dto.DomainCreds, protector);
			Rules = dto.Rules;
			AllowDisables = dto.AllowDisables;
		}

		#endregion
		#region   "   PROPS   "

		public string JobID { get; set; }

		public bool AllowDisables { get; set; }

		public MeldaRixCredentials MeldaRixCreds { get; set; }

		public DomainCredentials DomainCreds { get; set; }

		public RuleDto[] Rules { get; set; }

		#endregion
		#region   "   METHODS   "

		/// <summary>
		/// Reads a BSON job file written by LorroroSyncJobDto.Save. Throws on a blank path, a null
		/// protector, or a file that yields no job.
		/// </summary>
		public static LorroroSyncJob Load(string filepath, ProtectedDataProvider protector)
		{
			if (string.IsNullOrWhiteSpace(filepath))
			{
				throw new ArgumentNullException(nameof(filepath));
			}
			if (protector == null)
			{
				throw new ArgumentNullException(nameof(protector));
			}
			LorroroSyncJobDto jobdto;
			// Reads the whole file into memory; File.ReadAllBytes throws if the file is missing or
			// unreadable.
			using (MemoryStream ms = new MemoryStream(File.ReadAllBytes(filepath)))
			{
				using (BsonReader reader = new BsonReader(ms))
				{
					// The root is a single object, because Save opens the document with
					// WriteStartObject, not an array.
					reader.ReadRootValueAsArray = false;
					JsonSerializer deserializer = new JsonSerializer();
					jobdto = deserializer.Deserialize<LorroroSyncJobDto>(reader);
				}
			}
			// A null result becomes a general Exception here instead of reaching the constructor,
			// which would dereference it.
			if (jobdto == null)
			{
				throw new Exception("Failed to load Job information from file.");
			}
			return new LorroroSyncJob(jobdto, protector);
		}

		/// <summary>
		/// Returns the IDs in rule order, or an empty list when the job has no Rules array; any
		/// exception from Load propagates to the caller.
		/// </summary>
		public static List<string> GetRuleIDList(string jobFilePath, ProtectedDataProvider protector)
		{
			var job = Load(jobFilePath, protector);
			var idList = new List<string>();
			if (job != null && job.Rules != null)
			{
				idList.AddRange(job.Rules.Select(dto => { return dto.RuleID; }));
			}
			return idList;
		}

		#endregion

		#endregion
	}

	[Serializable]
	public sealed class LorroroSyncJobDto
	{
		public LorroroSyncJobDto()
		{
		}

		/// <summary>
		/// The reverse of the job's dto constructor: job must not be null, and Rules again shares
		/// the same array.
		/// </summary>
		public LorroroSyncJobDto(LorroroSyncJob job, ProtectedDataProvider protector)
		{
			JobID = job.JobID;
			MeldaRixCreds = new MeldaRixCredentialsDto(job.MeldaRixCreds, protector);
			DomainCreds = new DomainCredentialsDto(job.DomainCreds, protector);
			Rules = job.Rules;
			AllowDisables = job.AllowDisables;
		}

		public string JobID;

		public bool AllowDisables;

		public MeldaRixCredentialsDto MeldaRixCreds;

		public DomainCredentialsDto DomainCreds;

		public RuleDto[] Rules;

		/// <summary>
		/// Writes JobID, AllowDisables, DomainCreds, MeldaRixCreds and Rules in that order. A null
		/// JobID is stored as an empty string, so it loads back as "" rather than null. Null
		/// credentials or Rules are stored as BSON nulls.
		/// </summary>
		public void Save(string filepath)
		{
			if (string.IsNullOrWhiteSpace(filepath))
			{
				throw new ArgumentNullException("filepath");
			}
			using (MemoryStream ms = new MemoryStream())
			{
				using (BsonWriter writer = new BsonWriter(ms))
				{
					writer.WriteStartObject();
					writer.WritePropertyName("JobID");
					writer.WriteValue(JobID ?? string.Empty);
					writer.WritePropertyName("AllowDisables");
					writer.WriteValue(AllowDisables);
					writer.WritePropertyName("DomainCreds");
					if (DomainCreds != null)
					{
						writer.Write(DomainCreds);
					}
					else
					{
						writer.WriteNull();
					}
					writer.WritePropertyName("MeldaRixCreds");
					if (MeldaRixCreds != null)
					{
						writer.Write(MeldaRixCreds);
					}
					else
					{
						writer.WriteNull();
					}
					writer.WritePropertyName("Rules");
					if (Rules != null)
					{
						writer.WriteStartArray();
						foreach (RuleDto rule in Rules)
						{
							writer.Write(rule);
						}
						writer.WriteEndArray();
					}
					else
					{
						writer.WriteNull();
					}
					writer.WriteEndObject();
					// Runs after WriteEndObject closes the root, so the stream holds the complete
					// document before it is copied. Any existing file is overwritten.
					File.WriteAllBytes(filepath, ms.ToArray());
				}
			}
		}
	}
}
