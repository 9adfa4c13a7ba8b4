/*
 * Collects the outcome of one sync run (counts per action type, errors, and descriptions of
 * successful actions) and saves it as JSON. RecordSuccessfulAction both stores an action in the
 * user or group list and increments the matching counter, while AddError pushes errors onto a
 * stack. Write emits the JSON by hand, including the action descriptions. LoadJson reads a file
 * back through Json.NET, which fills the public properties; the action lists are not properties,
 * so they are not restored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.IO;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MeldaRix.Lorroro
{
    /// <summary>
    ///     This is the new JSON-based result store.
    /// </summary>
    [Serializable]
    public sealed class UmtSyncRunResult
    {
        /// <summary>
        /// Errors are kept as a stack, so the Errors getter returns the most recent error first.
        /// </summary>
        private readonly Stack<ExceptionDto> _errors = new Stack<ExceptionDto>(0);

        private readonly List<SfadiSyncAction> _userActions = new List<SfadiSyncAction>();
        private readonly List<SfadiSyncAction> _groupActions = new List<SfadiSyncAction>();


        /// <summary>
        /// JobName can only be set here, including when Json.NET calls this constructor during
        /// LoadJson.
        /// </summary>
        public UmtSyncRunResult(string jobName)
        {
            this.JobName = jobName;
        }

        public string ID { get; set; }
        public string JobName { get; private set; }
        public string Mode { get; set; }
        public bool Success { get; set; }
        public string DomainName { get; set; }
        public string MeldaRixSubdomain { get; set; }
        [JsonProperty("ShareUserName")]
        public string MeldaRixUserName { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public TimeSpan RunningTime { get; set; }
        public int UsersCreated { get; set; }
        public int UsersLinked { get; set; }
        public int UsersUpdated { get; set; }
        public int UsersEnabled { get; set; }
        public int UsersDisabled { get; set; }
        public int GroupsCreated { get; set; }
        public int GroupsUpdated { get; set; }
        public int GroupsDeleted { get; set; }
        /// <summary>
        /// The setter pushes in array order, so a set followed by a get reverses the order: setting
        /// [A, B] leaves B on top, and the getter returns [B, A].
        /// </summary>
        public ExceptionDto[] Errors
        {
            get
            {
                return _errors.ToArray();
            }
            set
            {
                _errors.Clear();

                if (value != null)
                {
                    foreach (ExceptionDto ed in value)
                    {
                        _errors.Push(ed);
                    }
                }
            }
        }



        /// <summary>
        /// Each call pushes a new DTO, so the same exception added twice appears twice.
        /// </summary>
        public void AddError(Exception ex)
        {
            _errors.Push(new ExceptionDto(ex));
        }

        /// <summary>
        /// Combines the job name, the start time formatted as yyyy-MM-dd_HH-mm-ss, and the
        /// configured results extension. Dashes and underscores stand in for the colons and spaces
        /// a time would normally contain.
        /// </summary>
        public string ResultsFileName => $"{this.JobName}_{this.StartTime:yyyy-MM-dd_HH-mm-ss}{Configuration.ResultsFileExtension}";

        public void RecordSuccessfulAction(SfadiSyncAction action)
        {
            this.AddAction(action);

            // DeleteUser is counted as a disable, and no case increments UsersLinked; action types
            // not listed here change no counter.
            switch (action.Type)
            {
                case SfadiSyncActionType.CreateUser:
                    this.UsersCreated++;
                    break;
                case SfadiSyncActionType.EnableUser:
                    this.UsersEnabled++;
                    break;
                case SfadiSyncActionType.DisableUser:
                case SfadiSyncActionType.DeleteUser:
                    this.UsersDisabled++;
                    break;
                case SfadiSyncActionType.UpdateUser:
                    this.UsersUpdated++;
                    break;
                case SfadiSyncActionType.CreateGroup:
                    this.GroupsCreated++;
                    break;
                case SfadiSyncActionType.DeleteGroup:
                    this.GroupsDeleted++;
                    break;
                // For the purposes of accounting -- user additions/removals count as group updates.
                case SfadiSyncActionType.UpdateGroup:
                case SfadiSyncActionType.AddUsersToGroup:
                case SfadiSyncActionType.RemoveUsersFromGroup:
                    this.GroupsUpdated++;
                    break;
            }
        }

        private void AddAction(SfadiSyncAction a)
        {
            if (a == null)
            {
                return;
            }

            // Actions flagged as neither user nor group actions are not kept for the output.
            if (a.IsUserAction)
            {
                _userActions.Add(a);
            }
            else if (a.IsGroupAction)
            {
                _groupActions.Add(a);
            }
        }

        public void Write(JsonWriter jw)
        {
            if (jw == null)
            {
                throw new ArgumentNullException("jw");
            }


            jw.WriteStartObject();

            // Null strings are written as empty strings, so the file never holds null for these
            // fields.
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
            // Written as "ShareUserName", not "MeldaRixUserName"; the JsonProperty attribute on the
            // property maps it back when LoadJson reads the file.
            jw.WritePropertyName("ShareUserName");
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
            // Written through the getter, so errors appear newest first.
            foreach (var ex in this.Errors)
            {
                JsonWriters.Write(jw, ex);
            }
            jw.WriteEndArray();

            jw.WritePropertyName("UserActions");
            jw.WriteStartArray();
            // Only each action's SafeDesc text is written, not the action objects. LoadJson has no
            // matching property, so these arrays are dropped when the file is read back.
            foreach (var ua in this._userActions)
            {
                jw.WriteValue(ua.SafeDesc);
            }
            jw.WriteEndArray();

            jw.WritePropertyName("GroupActions");
            jw.WriteStartArray();
            foreach (var ga in this._groupActions)
            {
                jw.WriteValue(ga.SafeDesc);
            }
            jw.WriteEndArray();

            jw.WriteEndObject();
        }


        public void SaveJson(string filepath)
        {
            if (string.IsNullOrWhiteSpace(filepath))
            {
                throw new ArgumentNullException(nameof(filepath));
            }

            
            // The whole document is built in memory and written in one call, replacing any
            // existing file.
            using (var sw = new StringWriter())
            {
                JsonWriter jw = new JsonTextWriter(sw);

                this.Write(jw);

                File.WriteAllText(filepath, sw.ToString());

                jw.Close();
            }
        }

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

            string ser = File.ReadAllText(filepath);
            // Ignore lets the UserActions and GroupActions arrays, which have no matching
            // property, be read without raising an error.
            JsonSerializerSettings settings = new JsonSerializerSettings()
            {
                MissingMemberHandling = MissingMemberHandling.Ignore,
                NullValueHandling = NullValueHandling.Include,
                
            };

            // Json.NET uses the only constructor, matching its jobName parameter by name to the
            // JobName value, since JobName has a private setter.
            return JsonConvert.DeserializeObject<UmtSyncRunResult>(ser, settings);
        }
    }

    [Serializable()]
    public sealed class ExceptionDto
    {
        public ExceptionDto()
        {
            // deserialization only
        }

        public ExceptionDto(Exception ex)
        {
            // A null exception leaves every property null.
            if (ex != null)
            {
                Message = ex.Message;
                Source = ex.Source;
                // The method name and stack trace are URL-encoded, while Message and Source are
                // stored as they are.
                Method = ex.TargetSite == null ? string.Empty : HttpUtility.UrlEncode(ex.TargetSite.Name);
                StackTrace = HttpUtility.UrlEncode(ex.StackTrace);
                MessageTrace = ex.GetMessageTrace();
            }
        }

        public string Message { get; set; }
        public string Source { get; set; }
        public string Method { get; set; }
        public string StackTrace { get; set; }
        public string MessageTrace { get; set; }
    }
}
