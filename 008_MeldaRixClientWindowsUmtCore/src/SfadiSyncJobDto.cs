namespace MeldaRix.Client.Windows.Umt.Core
{
	using Extensions;

	using Rules;

	using Newtonsoft.Json.Bson;

	using System;
	using System.IO;

	/// <summary>
	/// Serializable representation of a SyncJob.
	/// </summary>
	[Serializable]
	public sealed class SfadiSyncJobDto
	{
		/// <summary>
		/// The job identifier.
		/// </summary>
		public string JobID;

		/// <summary>
		/// True to allow disables.
		/// </summary>
		public bool AllowDisables;

		/// <summary>
		/// MeldaRix Credentials.
		/// </summary>
		public MeldaRixCredentialsDto MeldaRixCreds;

		/// <summary>
		/// Domain Credentials.
		/// </summary>
		public DomainCredentialsDto DomainCreds;

		/// <summary>
		/// User/Group Rules.
		/// </summary>
		public RuleDto[] Rules;

		/// <summary>
		/// Initializes a new instance of the <see cref="SfadiSyncJobDto"/> class.
		/// </summary>
		public SfadiSyncJobDto()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SfadiSyncJobDto"/> class.
		/// </summary>
		/// <param name="job">
		/// The job.
		/// </param>
		/// <param name="protector">
		/// The protector.
		/// </param>
		public SfadiSyncJobDto(SfadiSyncJob job, ProtectedDataProvider protector)
		{
			// Credentials are turned into protected DTOs here, so the job file holds only
			// encrypted secrets from the given protector.
			this.JobID = job.JobID;
			this.MeldaRixCreds = new MeldaRixCredentialsDto(job.MeldaRixCreds, protector);
			this.DomainCreds = new DomainCredentialsDto(job.DomainCreds, protector);
			this.Rules = job.Rules;
			this.AllowDisables = job.AllowDisables;
		}

		/// <summary>
		/// Save or overwrite the <see cref="SfadiSyncJob"/> to file.
		/// </summary>
		/// <param name="filepath">
		/// Full Path to file.
		/// </param>
		public void Save(string filepath)
		{
			if (string.IsNullOrWhiteSpace(filepath))
			{
				throw new ArgumentNullException("filepath");
			}

			using (MemoryStream stream = new MemoryStream())
			{
				// Written as BSON rather than text JSON; readers must use a BSON reader.
				BsonWriter jw = new BsonWriter(stream);

				jw.WriteStartObject();

				jw.WritePropertyName("JobID");
				jw.WriteValue(this.JobID ?? string.Empty);

				jw.WritePropertyName("AllowDisables");
				jw.WriteValue(this.AllowDisables);

				jw.WritePropertyName("DomainCreds");
				// Null credentials and rules are written as explicit nulls so every property is
				// always present.
				if (this.DomainCreds == null)
				{
					jw.WriteNull();
				}
				else
				{
					CredentialsExtensions.Write(jw, this.DomainCreds);
				}

				jw.WritePropertyName("MeldaRixCreds");
				if (this.MeldaRixCreds == null)
				{
					jw.WriteNull();
				}
				else
				{
					CredentialsExtensions.Write(jw, this.MeldaRixCreds);
				}

				jw.WritePropertyName("Rules");
				if (this.Rules == null)
				{
					jw.WriteNull();
				}
				else
				{
					jw.WriteStartArray();
					foreach (var ent in this.Rules)
					{
						RuleDtoExtensions.Write(jw, ent);
					}

					jw.WriteEndArray();
				}

				jw.WriteEndObject();
				// The buffer is copied out before the stream is disposed and written at once,
				// overwriting the file.
				File.WriteAllBytes(filepath, stream.ToArray());
			}
		}
	}
}
