namespace MeldaRix.Client.Windows.Umt.Core
{
	using System.Collections.Generic;

	using Extensions;

	using Interfaces;

	using Newtonsoft.Json;

	using System;
	using System.IO;

	/// <summary>
	/// Results of a SyncJob run.
	/// </summary>
	[Serializable]
	public sealed class UmtSyncRunResult
	{
		/// <summary>
		/// Stack that holds all errors that occurred in a run.
		/// </summary>
		private readonly Stack<ExceptionDto> errors = new Stack<ExceptionDto>(capacity: 0);

		/// <summary>
		/// Holds a list of user actions created during a run.
		/// </summary>
		private readonly List<IUserManagementAction> userActions = new List<IUserManagementAction>();

		/// <summary>
		/// Holds a list of group actions created during a run.
		/// </summary>
		private readonly List<IUserManagementAction> groupActions = new List<IUserManagementAction>();

		/// <summary>
		/// Initializes a new instance of the <see cref="UmtSyncRunResult"/> class.
		/// </summary>
		/// <param name="jobName">Job Name.</param>
		public UmtSyncRunResult(string jobName)
		{
			this.JobName = jobName;
		}

		/// <summary>
		/// Gets or sets the UMT Job ID of the job that this result belongs to.
		/// </summary>
		public string ID { get; set; }

		/// <summary>
		/// Gets the JobName of this result.
		/// </summary>
		public string JobName { get; private set; }

		/// <summary>
		/// Gets or sets the mode in which the job ran (Simulate or Synchronize).
		/// </summary>
		public string Mode { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the job completed without any errors.
		/// </summary>
		public bool Success { get; set; }

		/// <summary>
		/// Gets or sets the domain name for which the job was run.
		/// </summary>
		public string DomainName { get; set; }

		/// <summary>
		/// Gets or sets the MeldaRix subdomain of the account for which the job ran.
		/// </summary>
		public string MeldaRixSubdomain { get; set; }

		/// <summary>
		/// Gets or sets the user name used to authenticate to MeldaRix.
		/// </summary>
		public string MeldaRixUserName { get; set; }

		/// <summary>
		/// Gets or sets the start time of the job.
		/// </summary>
		public DateTime StartTime { get; set; }

		/// <summary>
		/// Gets or sets the end/stop time of the job.
		/// </summary>
		public DateTime EndTime { get; set; }

		/// <summary>
		/// Gets or sets the total time taken for the job to run.
		/// </summary>
		public TimeSpan RunningTime { get; set; }

		/// <summary>
		/// Gets or sets the number of users created within MeldaRix..
		/// </summary>
		public int UsersCreated { get; set; }

		/// <summary>
		/// Gets or sets number of users linked (AD GUID populated).
		/// </summary>
		public int UsersLinked { get; set; }

		/// <summary>
		/// Gets or sets number of users that had their profiles updated (Name/Email).
		/// </summary>
		public int UsersUpdated { get; set; }

		/// <summary>
		/// Gets or sets the number of users that were enabled after having been disabled at an earlier time.
		/// </summary>
		public int UsersEnabled { get; set; }

		/// <summary>
		/// Gets or sets the number of users that were disabled (no longer present in the user set).
		/// </summary>
		public int UsersDisabled { get; set; }

		/// <summary>
		/// Gets or sets the number of groups that were created.
		/// </summary>
		public int GroupsCreated { get; set; }

		/// <summary>
		/// Gets or sets the number of AD group memberships that were modified..
		/// </summary>
		public int GroupsUpdated { get; set; }

		/// <summary>
		/// Gets or sets the number of AD groups that were previously mapped to MeldaRix groups but were no longer found in AD..
		/// </summary>
		public int GroupsDeleted { get; set; }

		/// <summary>
		/// Gets or sets the errors that occurred in the job run.
		/// </summary>
		public ExceptionDto[] Errors
		{
			get
			{
				// Stack order means the array lists the newest error first; the setter pushes in
				// array order, so a load followed by a read comes back reversed.
				return this.errors.ToArray();
			}

			set
			{
				// Clears before pushing so assigning replaces the list; assigning null leaves it
				// empty.
				this.errors.Clear();
				if (value != null)
				{
					foreach (var e in value)
					{
						this.errors.Push(e);
					}
				}
			}
		}

		/// <summary>
		/// Adds an error to this result.
		/// </summary>
		/// <param name="ex">
		/// Exception to add.
		/// </param>
		public void AddError(Exception ex)
		{
			this.errors.Push(new ExceptionDto(ex));
		}

		/// <summary>
		/// Gets the standard file name for storing results.
		/// </summary>
		public string ResultsFileName
		{
			get
			{
				// Example: job "Nightly" started 2024-01-05 14:03:09 gives
				// "Nightly_2024-01-05_14-03-09" plus the results extension; two runs starting in
				// the same second share a name.
				return string.Format("{0}_{1:yyyy-MM-dd_HH-mm-ss}{2}", this.JobName, this.StartTime, Configuration.ResultsFileExtension);
			}
		}

		/// <summary>
		/// Updates counts based on the User Action received.
		/// </summary>
		/// <param name="action">
		/// Action that succeeded.
		/// </param>
		public void RecordSuccessfulAction(IUserManagementAction action)
		{
			// A null action returns early here but then throws on action.Type below.
			this.AddAction(action);

			switch (action.Type)
			{
				case UserManagementActionType.AddUsersToGroup:
					++this.GroupsUpdated;
					break;
				case UserManagementActionType.CreateGroup:
					++this.GroupsCreated;
					break;
				case UserManagementActionType.CreateUser:
					++this.UsersCreated;
					break;
				case UserManagementActionType.DeleteGroup:
					++this.GroupsDeleted;
					break;
				// Deletes and disables both count towards UsersDisabled.
				case UserManagementActionType.DeleteUser:
					++this.UsersDisabled;
					break;
				case UserManagementActionType.DisableUser:
					++this.UsersDisabled;
					break;
				case UserManagementActionType.EnableUser:
					++this.UsersEnabled;
					break;
				// Adding members, removing members and group updates all count as one
				// GroupsUpdated each.
				case UserManagementActionType.RemoveUsersFromGroup:
					++this.GroupsUpdated;
					break;
				case UserManagementActionType.UpdateGroup:
					++this.GroupsUpdated;
					break;
				case UserManagementActionType.UpdateUser:
					++this.UsersUpdated;
					break;
			}
		}

		/// <summary>
		/// Adds an action to the list of user/group actions.
		/// </summary>
		/// <param name="action">
		/// Action to add.
		/// </param>
		private void AddAction(IUserManagementAction action)
		{
			if (action == null)
			{
				return;
			}

			// An action marked as both user and group is kept only in the user list; one marked as
			// neither is counted but not listed.
			if (action.IsUserAction)
			{
				this.userActions.Add(action);
			}
			else if (action.IsGroupAction)
			{
				this.groupActions.Add(action);
			}
		}

		/// <summary>
		/// Writes this class to a <see cref="JsonWriter"/>.
		/// </summary>
		/// <param name="jw">
		/// The jw.
		/// </param>
		public void Write(JsonWriter jw)
		{
			if (jw == null)
			{
				throw new ArgumentNullException("jw");
			}

			jw.WriteStartObject();

			jw.WritePropertyName("ID");
			jw.WriteValue(this.ID ?? string.Empty);

			jw.WritePropertyName("JobName");
			jw.WriteValue(this.JobName ?? string.Empty);

			jw.WritePropertyName("Mode");
			jw.WriteValue(this.Mode ?? string.Empty);

			jw.WritePropertyName("Success");
			jw.WriteValue(this.Success);

			jw.WritePropertyName("DomainName");
			jw.WriteValue(this.DomainName ?? string.Empty);

			jw.WritePropertyName("MeldaRixSubdomain");
			jw.WriteValue(this.MeldaRixSubdomain ?? string.Empty);

			jw.WritePropertyName("MeldaRixUserName");
			jw.WriteValue(this.MeldaRixUserName ?? string.Empty);

			jw.WritePropertyName("StartTime");
			jw.WriteValue(this.StartTime);

			jw.WritePropertyName("EndTime");
			jw.WriteValue(this.EndTime);

			jw.WritePropertyName("RunningTime");
			jw.WriteValue(this.RunningTime);

			jw.WritePropertyName("UsersCreated");
			jw.WriteValue(this.UsersCreated);

			jw.WritePropertyName("UsersLinked");
			jw.WriteValue(this.UsersLinked);

			jw.WritePropertyName("UsersUpdated");
			jw.WriteValue(this.UsersUpdated);

			jw.WritePropertyName("UsersEnabled");
			jw.WriteValue(this.UsersEnabled);

			jw.WritePropertyName("UsersDisabled");
			jw.WriteValue(this.UsersDisabled);

			jw.WritePropertyName("GroupsCreated");
			jw.WriteValue(this.GroupsCreated);

			jw.WritePropertyName("GroupsUpdated");
			jw.WriteValue(this.GroupsUpdated);

			jw.WritePropertyName("GroupsDeleted");
			jw.WriteValue(this.GroupsDeleted);

			jw.WritePropertyName("Errors");
			jw.WriteStartArray();
			// Errors is read through the property, which copies the stack into a new array each
			// time.
			foreach (var e in this.Errors)
			{
				JsonWriters.Write(jw, e);
			}
			jw.WriteEndArray();

			jw.WritePropertyName("UserActions");
			jw.WriteStartArray();
			foreach (var i in this.userActions)
			{
				// Only SafeDescription is written; the action objects themselves are not stored,
				// so LoadJson cannot rebuild these lists.
				jw.WriteValue(i.SafeDescription);
			}

			jw.WriteEndArray();

			jw.WritePropertyName("GroupActions");
			jw.WriteStartArray();
			foreach (var p in this.groupActions)
			{
				jw.WriteValue(p.SafeDescription);
			}

			jw.WriteEndArray();

			jw.WriteEndObject();
		}

		/// <summary>
		/// Save or overwrite this result to file.
		/// </summary>
		/// <param name="filepath">
		/// Full Path to file.
		/// </param>
		public void SaveJson(string filepath)
		{
			if (string.IsNullOrWhiteSpace(filepath))
			{
				throw new ArgumentNullException("filepath");
			}

			using (var stringWriter = new StringWriter())
			{
				JsonWriter jw = new JsonTextWriter(stringWriter);
				this.Write(jw);
				// The whole document is built in memory and written at once, overwriting any
				// existing file.
				File.WriteAllText(filepath, stringWriter.ToString());
				jw.Close();
			}
		}

		/// <summary>
		/// Read back a JSON serialized result file back into an object form.
		/// </summary>
		/// <param name="filepath">
		/// Full path of the file.
		/// </param>
		/// <returns>
		/// Results associated with a UmtSyncJob.
		/// </returns>
		public static UmtSyncRunResult LoadJson(string filepath)
		{
			if (string.IsNullOrWhiteSpace(filepath))
			{
				throw new ArgumentNullException("filepath");
			}

			if (!File.Exists(filepath))
			{
				throw new FileNotFoundException("Request result file not found.", filepath);
			}

			var text = File.ReadAllText(filepath);
			JsonSerializerSettings settings = new JsonSerializerSettings
			{
				MissingMemberHandling = MissingMemberHandling.Ignore,
				NullValueHandling = NullValueHandling.Include
			};
			return JsonConvert.DeserializeObject<UmtSyncRunResult>(text, settings);
		}
	}
}
