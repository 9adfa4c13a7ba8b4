/*
 * Represents a directory group whose user membership is loaded on demand and flattened across
 * nested groups into a list of User objects. LoadUsers and LoadUsersAsync both clear the current
 * list and open the group with the stored credentials. They then pass it to the static
 * LoadGroupMembersByDe and wrap each returned entry in a User; the async path also reports each
 * user through an IProgress. LoadGroupMembersByDe reads the member attribute in ranged chunks and
 * recurses into nested groups, using a thread-static set of group GUIDs on the current path to
 * stop cycles. AreUsersLoaded and HasInternalUserLoadError describe the most recent load.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Threading;
using System.Threading.Tasks;


namespace MeldaRix.Lorroro {
	public sealed class Group : ADObject, IGroup, ICanHaveUsers {
		public Group(DirectoryEntry de,
				IDomainCredentialProvider credProvider,
				IDiagnosticProfiler profiler = null)
				: base(de, credProvider, profiler) {
			// Defaults: members are requested 250 at a time, and referrals are chased to all
			// servers.
			MemberLoadRangeSize = 250;
			MemberSearchScope = SearchScope.Subtree;
			ReferralChasing = ReferralChasingOption.All;
		}

		/// <summary>
		/// Filled by the load methods; ClearUsers disposes and empties it.
		/// </summary>
		private readonly List<User> _users = new List<User>();

		// Groups on the current thread's nested load path, used to stop indirect nesting cycles.
		[ThreadStatic]
		private static HashSet<Guid> _groupLoadPath;

		/// <summary>
		/// Exposes the live list, so its contents change while a load runs or a clear happens.
		/// </summary>
		public IEnumerable<IUser> Users { get { return _users; } }

		public bool AreUsersLoaded { get; set; }
		public bool HasInternalUserLoadError { get; private set; }

		public async Task LoadUsersAsync(CancellationToken cancellationToken, IProgress<IUser> progress)
		{
			if (_hasProfiler) Profiler.AddEvent("Group.LoadUsersAsync__Begin:  {0}", DisplayName);
			// Clearing runs before the cancellation check, so even a call that is already
			// cancelled leaves the group with no users and AreUsersLoaded false.
			ClearUsers();
			cancellationToken.ThrowIfCancellationRequested();
			try {
				// The blocking directory calls run on a pool thread; _users is filled from that
				// thread, and each user is reported as soon as it is created.
				await Task.Run(() => {
						using (var gde = _GetDirectoryEntry()) {
							bool internalError;
							var de = LoadGroupMembersByDe(gde, ReferralChasing, MemberLoadRangeSize, _CredProvider, cancellationToken, out internalError, Profiler);
							HasInternalUserLoadError = internalError;
							foreach (var entry in de) {
								// loadDetails is fixed to false on this path, whereas LoadUsers
								// lets the caller choose.
								var user = new User(entry, _CredProvider, Profiler, loadDetails: false);
								_users.Add(user);
								if (progress != null) progress.Report(user);
							}
							de.Clear();
						}
					}, cancellationToken);
				// Set only after every returned member has been wrapped; any exception leaves it
				// false.
				AreUsersLoaded = true;
				if (_hasProfiler) Profiler.AddEvent("Done Processing Results:  {0:N0} Users", _users.Count);
			}
			catch (OperationCanceledException) {
				AreUsersLoaded = false;
				throw;
			}
			catch (Exception ex) {
				AreUsersLoaded = false;
				_ErrorHandler(ex);
				throw;
			}
			finally {
				// Runs on both success and failure; a failed load can leave the users wrapped
				// before the error in the list.
				_users.TrimExcess();
				if (_hasProfiler) Profiler.AddEvent("Group.LoadUsersAsync__End");
			}
		}

		// ReSharper disable MemberCanBePrivate.Global
		public uint MemberLoadRangeSize { get; set; }
		public SearchScope MemberSearchScope { get; set; }
		public ReferralChasingOption ReferralChasing { get; set; }
		// ReSharper restore MemberCanBePrivate.Global

		public void LoadUsers(CancellationToken cancellationToken, bool loadUserDetails = false)
		{
			// Synchronous counterpart of LoadUsersAsync; loadUserDetails is passed to each User
			// and no progress is reported.
			if (_hasProfiler) Profiler.AddEvent("Group.LoadUsers__Begin:  {0}", DisplayName);
			ClearUsers();
			cancellationToken.ThrowIfCancellationRequested();
			try {
				using (var gde = _GetDirectoryEntry()) {
					bool internalError;
					var de = LoadGroupMembersByDe(gde, ReferralChasing, MemberLoadRangeSize, _CredProvider, cancellationToken, out internalError, Profiler);
					HasInternalUserLoadError = internalError;
					foreach (var entry in de) {
						var user = new User(entry, _CredProvider, Profiler, loadDetails: loadUserDetails);
						_users.Add(user);
					}
					de.Clear();
				}
				AreUsersLoaded = true;
				if (_hasProfiler) Profiler.AddEvent("Done Processing Results:  {0:N0} Users", _users.Count);
			}
			catch (OperationCanceledException) {
				AreUsersLoaded = false;
				throw;
			}
			catch (Exception ex) {
				AreUsersLoaded = false;
				_ErrorHandler(ex);
				throw;
			}
			finally {
				_users.TrimExcess();
				if (_hasProfiler) Profiler.AddEvent("Group.LoadUsers__End");
			}
		}

		public void ClearUsers()
		{
			if (_users != null) {
				_users.ForEach((u) => u.Dispose());
				_users.Clear();
			}
			AreUsersLoaded = false;
			HasInternalUserLoadError = false;
		}

		public bool? HasUsers
		{
			// Three states: null until a load succeeds, then true or false by count.
			get { return AreUsersLoaded ? (_users.Count > 0) : (bool?)null; }
		}

		public sealed override void Dispose()
		{
			if (_users != null) _users.Clear();
		}

		/// <summary>
		/// Returns user entries from all nested groups, flattened; a user reachable through two
		/// groups appears once. Errors on individual members are swallowed and reported through
		/// hasInternalLoadError.
		/// </summary>
		public static IList<DirectoryEntry> LoadGroupMembersByDe(DirectoryEntry groupde,
				ReferralChasingOption referralChasing,
				uint rangeSize,
				IDomainCredentialProvider credProvider,
				CancellationToken cancellationToken,
				out bool hasInternalLoadError,
				IDiagnosticProfiler profiler = null)
		{
			if (groupde == null) throw new ArgumentNullException("groupde");
			if (credProvider == null) throw new ArgumentNullException("credProvider");
			bool useProfiler = (profiler != null);
			var result = new List<DirectoryEntry>();
			var resultGuids = new HashSet<Guid>();
			hasInternalLoadError = false;

			// Base scope on the group entry itself makes each FindOne return only this group with
			// just the requested member range.
			using (var ds = new DirectorySearcher(groupde, @"(objectCategory=*)")) {
				ds.DerefAlias = DereferenceAlias.Always;
				ds.CacheResults = false;
				ds.SearchScope = SearchScope.Base;
				ds.ReferralChasing = referralChasing;

				if (useProfiler) {
					profiler.AddEvent("  -  Group DE:  {0}", groupde.Path);
					profiler.AddEvent("  -  Searcher:  {0}", ds.ToString());
					profiler.AddEvent("  -    Filter:  {0}", ds.Filter);
					profiler.AddEvent("  -     Scope:  {0}", ds.SearchScope);
					profiler.AddEvent("  - Referrals:  {0}", ds.ReferralChasing);
				}

				uint n1 = 0;
				// Range bounds are inclusive: with rangeSize 250 the first request is
				// member;range=0-249, then 250-499, and so on. A rangeSize of 0 wraps rangeSize -
				// 1 to uint.MaxValue, so the first request asks for 0-4294967295.
				uint n2 = n1 + (rangeSize - 1);

				bool noRangeResults = false;
				bool done = false;

				while (! done) {
					// When a bounded range name is missing from the result, as happens when the
					// server answers a final, shorter chunk under a different name, one last pass
					// requests n1-*. done is set before that pass so the loop ends after it.
					done = noRangeResults;
					var rangeProp = noRangeResults
						? $"member;range={n1}-*"
						: $"member;range={n1}-{n2}";

					if (useProfiler) {
						profiler.AddEvent("Loading Range:  {0}", rangeProp);
					}
                    
					ds.PropertiesToLoad.Clear();
					ds.PropertiesToLoad.Add(rangeProp);
					var sr = ds.FindOne();
					// A null result ends the loop, keeping whatever was gathered so far.
					if (sr == null) {
						if (useProfiler) {
							profiler.AddEvent("!! NULL Searcher Result!");
						}
						done = true;
						continue;
					}
					if (sr.Properties.Contains(rangeProp) == false) {
						noRangeResults = true;
						// continue skips the range advance, so the open-ended request starts at
						// the same n1 that just failed to match.
						continue;
					}

					foreach (string memberDn in sr.Properties[rangeProp]) {
						if (useProfiler) {
							profiler.AddEvent(memberDn);
						}
						
						string memberPath = "";
						string memberClass = "";
						try {
							// Each member DN becomes a path on the provider's domain and is bound
							// with the same credentials; user entries stay open and are returned
							// to the caller.
							memberPath = memberDn.GetLdapPathFromDn(domain: credProvider.DomainName);
							var de = new DirectoryEntry(memberPath, credProvider.UserName, credProvider.GetInsecurePassword()) { UsePropertyCache = true };
							de.Options.Referral = referralChasing;
							memberClass = de.SchemaClassName.ToLowerInvariant();
							switch (memberClass) {
								case "user":
									if (resultGuids.Add(de.Guid)) result.Add(de);
									break;
								case "group":
									// Some groups will reference themselves in the AD object structure (typically, the Administrators Group);
									// attempting to load the referenced member would cause a stack overflow.
									if (de.Guid.Equals(groupde.Guid) == false && (_groupLoadPath == null || _groupLoadPath.Contains(de.Guid) == false)) {
										if (useProfiler) {
											profiler.AddEvent("* Loading Nested group members ...");
										}
										bool nestedLoadError;
										// The outermost recursive call creates the path set and
										// resets it to null when it unwinds, so a later top-level
										// load on the same thread starts fresh. Each level adds
										// its own GUID only while its nested call runs. Example:
										// if A contains B and B contains A, loading A puts A in
										// the path while B loads, so B skips A.
										bool isOuterGroup = _groupLoadPath == null;
										if (isOuterGroup) _groupLoadPath = new HashSet<Guid>();
										bool addedSelf = _groupLoadPath.Add(groupde.Guid);
										try {
											// Nested results pass through the same GUID set as
											// direct members, so a user found both directly and
											// through a nested group is kept once.
											foreach (var nestedDe in LoadGroupMembersByDe(de, referralChasing, rangeSize, credProvider, cancellationToken, out nestedLoadError, profiler)) {
												if (resultGuids.Add(nestedDe.Guid)) result.Add(nestedDe);
											}
										}
										finally {
											if (addedSelf) _groupLoadPath.Remove(groupde.Guid);
											if (isOuterGroup) _groupLoadPath = null;
										}
										// An error anywhere below this group propagates upward
										// into this group's flag.
										if (nestedLoadError) hasInternalLoadError = true;
									}
									else if (useProfiler) {
										profiler.AddEvent("* Skipping self-referenced member group.");
									}
									break;
								// Containers and any other classes are only noted in the profiler
								// and add nothing to the result.
								case "container":
									if (useProfiler) {
										profiler.AddEvent("Unhandled Member Object Type:  {0}", de.SchemaClassName);
									}
									break;
								default:
									if (useProfiler) {
										profiler.AddEvent("Unhandled Member Object Type:  {0}", de.SchemaClassName);
									}
									break;
							}
						}
						catch (OperationCanceledException) {
							throw;
						}
						catch (Exception ex) {
							hasInternalLoadError = true;
							if (useProfiler) {
								profiler.AddEvent(new Exception($"Error Processing Group Member:  {ex.Message}", ex));
								profiler.AddEvent("  -> Details:");
								profiler.AddEvent("     Path:      {0}", memberPath);
								profiler.AddEvent("     Class:     {0}", string.IsNullOrWhiteSpace(memberClass) ? "<NULL>" : memberClass);
								profiler.AddEvent("     In Range:  {0}", rangeProp);
								profiler.AddEvent("  -> End of Details <-");
							}
						}
						// Cancellation is checked once per member DN, so a range with no members
						// is not checked.
						cancellationToken.ThrowIfCancellationRequested();
					}
					n1 = n2 + 1;
					n2 = n1 + (rangeSize - 1);
				}
			}
			return result;
		}
	}
}
