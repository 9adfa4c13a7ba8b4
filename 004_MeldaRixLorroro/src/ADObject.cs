/*
 * Captures an identifier, display name, LDAP path and parent DN for a directory object, either
 * from a live DirectoryEntry or from supplied values. It also keeps the credential provider and an
 * optional profiler for derived classes to use. Derived classes reopen the object through
 * _GetDirectoryEntry, which relies on LdapPath. They report failures through _ErrorHandler, which
 * writes to Trace and also to the profiler when one is set.
 */
using System;
using System.DirectoryServices;
using System.Diagnostics;


namespace MeldaRix.Lorroro {
	public abstract class ADObject : IADObject, IDisposable {
		protected IDomainCredentialProvider _CredProvider;
		protected bool _hasProfiler;
		private IDiagnosticProfiler _profiler;

		protected ADObject(DirectoryEntry de, IDomainCredentialProvider credProvider, IDiagnosticProfiler profiler = null)
		{
			if (de == null) throw new ArgumentNullException("de");
			if (credProvider == null) throw new ArgumentNullException("credProvider");
			ID = de.Guid.ToString();
			var dispNameProp = de.Properties["displayName"];
			// The displayName attribute is preferred; when it is absent or blank, the entry's
			// relative name is used instead, so "CN=Sales" becomes "Sales".
			if (dispNameProp != null && dispNameProp.Value != null) {
				DisplayName = (string)dispNameProp.Value;
			}
			if (string.IsNullOrWhiteSpace(DisplayName)) {
				DisplayName = de.Name.GetDisplayNameFromCN();
			}
			LdapPath = de.Path;
			_CredProvider = credProvider;
			Profiler = profiler;
			using (var parent = de.Parent) {
				ParentDN = (string.IsNullOrWhiteSpace(parent.Path) ? LdapPath.GetDnFromLdapPath().GetParentDnFromDn() : parent.Path.GetDnFromLdapPath());
			}
		}

		/// <summary>
		/// This overload leaves LdapPath unset and reads no directory entry.
		/// </summary>
		protected ADObject(string id, string displayname, string parentDn, IDomainCredentialProvider credProvider, IDiagnosticProfiler profiler = null)
		{
			if (credProvider == null) throw new ArgumentNullException("credProvider");
			ID = id;
			ParentDN = parentDn;
			DisplayName = displayname;
			_CredProvider = credProvider;
			Profiler = profiler;
		}

		public string ID { get; protected set; }
		public string LdapPath { get; protected set; }
		public string ParentDN { get; protected set; }
		public string DisplayName { get; protected set; }

		public IDiagnosticProfiler Profiler
		{
			get { return _profiler; }
			set {
				if (_profiler != value) {
					_profiler = value;
				}
				// _hasProfiler is recomputed on each set, so callers can test a bool instead of
				// the reference.
				_hasProfiler = (_profiler != null);
			}
		}

		// ReSharper disable once MemberCanBeProtected.Global
		protected void _ErrorHandler(Exception ex)
		{
			Trace.TraceError(ex.Message);
			Trace.Indent();
			Trace.WriteLine(ex.ToString());
			Trace.Unindent();
			if (_hasProfiler) _profiler.AddEvent(ex);
		}

		// ReSharper disable once MemberCanBeProtected.Global
		protected DirectoryEntry _GetDirectoryEntry()
		{
			// Each call builds a new entry bound with the provider's credentials; the caller owns
			// and disposes it.
			return new DirectoryEntry(LdapPath, _CredProvider.UserName, _CredProvider.GetInsecurePassword());
		}

		public abstract void Dispose();
	}
}
