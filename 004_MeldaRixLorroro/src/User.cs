/*
 * Wraps a directory user entry and copies its account-control flag, mail and, on request, its name
 * and identity attributes into read-only properties. The constructor and Load both go through
 * Fill. The constructor reads only the enabled state and the email from the entry it is given,
 * while Load gets a fresh entry from the base class and reads every detail. Failures are not
 * thrown to callers but kept in LastError, and IsLoaded records whether the last Load succeeded.
 * Unload clears the loaded strings, and equality and hashing use the base ID compared without
 * regard to case.
 */
using System;
using System.DirectoryServices;
using System.Threading.Tasks;

namespace MeldaRix.Lorroro
{
	public sealed class User : ADObject, IUser, IADObject, IDisposable, IEquatable<User>
	{
		/// <summary>
		/// Construction never throws from Fill, because any failure lands in LastError. IsLoaded is
		/// not set here, so even with loadDetails true it stays false until Load runs.
		/// </summary>
		public User(DirectoryEntry de, IDomainCredentialProvider credProvider, IDiagnosticProfiler profiler = null, bool loadDetails = false)
			:base(de, credProvider, profiler)
		{
			LastError = null;

			try
			{
                Fill(de, loadDetails);
            }
			catch (Exception ex)
			{
				LastError = ex;
			}
        }

        public bool IsLoaded { get; private set; }

        /// <summary>
        /// Each attribute is read inside its own try, so one bad value only skips that property and
        /// is reported to the profiler. The only exception that escapes is the null-entry one. With
        /// fillDetails false it stops after IsEnabled and Email.
        /// </summary>
        private void Fill(DirectoryEntry de, bool fillDetails = false)
        {
            try
            {
                if (_hasProfiler) Profiler.AddEvent("User.Fill__Begin: {0}", this.DisplayName);

                if (de == null)
                {
                    throw new Exception("NULL User Directory Entry.");
                }
                // IsEnabled is reset first so that it stays null, meaning unknown, when the flag
                // attribute is missing, empty or unreadable.
                this.IsEnabled = null;

                try
                {
                    var uac = de.Properties[ActiveDirectoryConstants.UacAttribute];
                    if (uac != null)
                    {
                        try { if (_hasProfiler) Profiler.AddEvent("Raw value of [ {0} ] = [ {1} ]", ActiveDirectoryConstants.UacAttribute, uac.Value ?? "<NULL COALESCED>"); }
                        catch { }

                        if (uac.Value != null)
                        {
                            // A value that is not an int makes this cast throw, which the
                            // surrounding catch logs, leaving IsEnabled null.
                            int value = ((int)uac.Value);
                            // The disabled bit is masked out: if value & flag is nonzero,
                            // ToBoolean yields true and IsEnabled becomes false, while a zero
                            // result means enabled.
                            this.IsEnabled = !Convert.ToBoolean(value & ActiveDirectoryConstants.UserDisabledFlag);//http://support.microsoft.com/kb/305144
                        }
                        else if (_hasProfiler)
                        {
                            Profiler.AddEvent(new Exception("Error filling User property IsEnabled:  [ userAccountControl ] value was NULL."));
                        }
                    }
                    else if (_hasProfiler)
                    {
                        Profiler.AddEvent(new Exception("Error filling User property IsEnabled:  [ userAccountControl ] was missing."));
                    }
                }
                catch (Exception ex)
                {
                    if (_hasProfiler)
                        Profiler.AddEvent(new Exception(string.Format("Error filling User property IsEnabled [ Attribute = {0} ]:  {1}", ActiveDirectoryConstants.UacAttribute, ex.Message), ex));
                }

                // The as cast leaves Email null rather than throwing when the value is absent or
                // not a string.
                try { this.Email = de.Properties["mail"].Value as string; }
                catch (Exception ex)
                {
                    if (_hasProfiler)
                        Profiler.AddEvent(new Exception(string.Format("Error filling User property Email [ Attribute = {0} ]:  {1}", "mail", ex.Message), ex));
                }

                if (!fillDetails)
                    return;

                #region Main
                try { this.UserPrincipalName = de.Properties["userPrincipalName"].Value as string; }
                catch (Exception ex)
                {
                    if (_hasProfiler)
                        Profiler.AddEvent(new Exception(string.Format("Error filling User property UserPrincipalName [ Attribute = {0} ]:  {1}", "userPrincipalName", ex.Message), ex));
                }

                try { this.SamAccountName = de.Properties["sAMAccountName"].Value as string; }
                catch (Exception ex)
                {
                    if (_hasProfiler)
                        Profiler.AddEvent(new Exception(string.Format("Error filling User property SamAccountName [ Attribute = {0} ]:  {1}", "sAMAccountName", ex.Message), ex));
                }

                try { this.FirstName = de.Properties["givenName"].Value as string; }
                catch (Exception ex)
                {
                    if (_hasProfiler)
                        Profiler.AddEvent(new Exception(string.Format("Error filling User property FirstName [ Attribute = {0} ]:  {1}", "givenName", ex.Message), ex));
                }

                try { this.LastName = de.Properties["sn"].Value as string; }
                catch (Exception ex)
                {
                    if (_hasProfiler)
                        Profiler.AddEvent(new Exception(string.Format("Error filling User property LastName [ Attribute = {0} ]:  {1}", "sn", ex.Message), ex));
                }

                try { this.Company = de.Properties["company"].Value as string; }
                catch (Exception ex)
                {
                    if (_hasProfiler)
                        Profiler.AddEvent(new Exception(string.Format("Error filling User property Company [ Attribute = {0} ]:  {1}", "company", ex.Message), ex));
                }

                // For example, with both givenName and sn blank, FirstName takes the entry's Name
                // so callers still have something to show.
                if (string.IsNullOrWhiteSpace(FirstName) && string.IsNullOrWhiteSpace(LastName))
                    FirstName = de.Name;
                #endregion
            }
            finally { }
            return;
        }

        /// <summary>
        /// Fetches the entry afresh and fills every detail. IsLoaded becomes true only if Fill
        /// returns without throwing, and on failure the exception is kept in LastError instead of
        /// propagating.
        /// </summary>
        public void Load()
        {
            if (_hasProfiler) Profiler.AddEvent("User.Load__Begin: {0}", this.DisplayName);

            DirectoryEntry de = null;

            try
            {
                using (var deToLoad = _GetDirectoryEntry())
                {
                    if (_hasProfiler)
                    {
                        Profiler.AddEvent("DirectoryEntry:  {0}", deToLoad.Path);
                        // de is kept only when profiling, since its sole use is the error dump in
                        // the catch.
                        de = deToLoad;
                    }
                    Fill(deToLoad, true);
                    this.IsLoaded = true;
                }
                return;
            }
            catch (Exception ex)
            {
                this.LastError = ex;
                this.IsLoaded = false;

                if (_hasProfiler)
                {
                    Profiler.AddEvent(ex);

                    if (_hasProfiler)
                    {
                        Profiler.AddEvent("* ERROR STATE DUMP:");
                        Profiler.AddEvent("  ParentDN:  {0}", ParentDN);

                        if (de == null)
                        {
                            Profiler.AddEvent("* Directory Entry is NULL");
                        }
                        else
                        {
                            Profiler.WriteErrorDump(de);
                        }
                    }
                }
                return;
            }
            finally
            {
                // Runs on both the success and the failure path, so every Begin event gets a
                // matching End.
                if (_hasProfiler) Profiler.AddEvent("User.Load__End");
            }
        }

        public Exception LastError { get; private set; }

        public async Task LoadAsync()
        {
            if (_hasProfiler) Profiler.AddEvent("User.LoadAsync: {0}", this.DisplayName);
            // Because Load catches its own exceptions, the returned task completes normally even
            // on failure, so check LastError or IsLoaded after awaiting.
            await Task.Run(() => Load());
        }

        public void Unload()
        {
            if (_hasProfiler) Profiler.AddEvent("User.Unload: {0}", this.DisplayName);

            // Unload resets the strings to empty rather than null and does not touch IsEnabled,
            // which keeps its last value.
            IsLoaded = false;
            LastError = null;


            this.UserPrincipalName = string.Empty;
            this.SamAccountName    = string.Empty;
            this.Email             = string.Empty;
            this.FirstName         = string.Empty;
            this.LastName          = string.Empty;
            this.Company = string.Empty;
        }

        public async Task UnloadAsync()
        {
            await Task.Run(() => Unload());
        }

        #region User details
        public string UserPrincipalName { get; private set; }
        public string FirstName { get; private set; }
        public string LastName { get; private set; }
        public string Email { get; private set; }
        public string SamAccountName { get; private set; }
        public string Company { get; private set; }
        public bool? IsEnabled { get; private set; }
        #endregion

        /// <summary>
        /// Dispose does nothing here, and the entry used by Load is already disposed by its using
        /// block.
        /// </summary>
        public override
        void Dispose()
        {
        }

        public
        bool Equals(User other)
        {
            // IDs are compared ordinally and without regard to case, matching GetHashCode so that
            // equal users hash alike in sets and dictionaries.
            return other != null && this.ID.Equals(other.ID, StringComparison.OrdinalIgnoreCase);
        }

        public override
        bool Equals(object obj)
        {
            // Any object that is not a User, including null, compares unequal.
            return (obj is User) && Equals(obj as User);
        }

        public override
        int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(this.ID);
        }

        public override
        string ToString()
        {
            return DisplayName;
        }
    }
}
