using System.Collections.Generic;
using System.Threading.Tasks;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Windows.Umt.Core.Interfaces;

namespace MeldaRix.Client.Windows.Umt.Core.Services
{
	/// <summary>
	/// There are multiple calls to Meldarix endpoints to get the list of users, groups, policies, and other config-related stuff.
	/// We want to cache the responses and only re-call the endpoints periodically, so having this service handle it all
	/// helps us manage that kind of logic centrally.
	/// </summary>
	public interface IMeldaRixDataService
	{
		Task<IEnumerable<IMeldaRixActiveDirectoryUser>> GetEmployeesAsync();

		Task<IEnumerable<IMeldaRixActiveDirectoryUser>> GetClientsAsync();

		Task<IEnumerable<IMeldaRixActiveDirectoryGroup>> GetGroupsAsync();

		/// <summary>
		/// Reloads the cached policies that the synchronous policy getters and defaults read from.
		/// </summary>
		Task RefreshPoliciesAsync();

		IEnumerable<Policy> GetUserAccessPolicies();

		IEnumerable<Policy> GetStoragePolicies();

		IEnumerable<Policy> GetFileAndFolderPolicies();

		Policy DefaultUserAccessPolicy { get; }

		Policy DefaultStoragePolicy { get; }

		Policy DefaultFileAndFolderPolicy { get; }

		/// <summary>
		/// Tells which of the three kinds (user access, storage, file and folder) a policy belongs
		/// to.
		/// </summary>
		PolicyCategory GetCategory(Policy p);

		Policy GetPolicy(string policyId);

		/// <summary>
		/// Looks up a policy by id and returns its display name.
		/// </summary>
		string GetPolicyName(string policyId);

		/// <summary>
		/// Asynchronous, unlike the cached policy getters, so it may need a call to the service.
		/// </summary>
		Task<bool> GetIsPbaEnabledAsync();

		/// <summary>
		/// The largest number of members a group may hold; sync has to respect it.
		/// </summary>
		int GroupMemberLimit { get; }
	}
}
