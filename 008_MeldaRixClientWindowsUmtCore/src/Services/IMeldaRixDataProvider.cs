/*
 * Contract for a provider that exposes linked users, clients, employees and groups, which are
 * cleared or refreshed together and checked with IsValid. It looks up directory users by ID, by ID
 * or email, or by email alone, and loads and saves the UMT config and the link-reset mode status.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MeldaRix.Lorroro;
using MeldaRix.Client.Windows.Umt.Core.Interfaces;
using MeldaRix.Lorroro;

namespace MeldaRix.Client.Windows.Umt.Core.Services
{
	public interface IMeldaRixDataProvider
	{
		bool IsValid { get; }

		void ClearAll();

		Task RefreshAllAsync();

		IEnumerable<IMeldaRixActiveDirectoryUser> LinkedUsers { get; }

		IEnumerable<IMeldaRixActiveDirectoryUser> Clients { get; }

		IEnumerable<IMeldaRixActiveDirectoryUser> Employees { get; }

		IEnumerable<IMeldaRixActiveDirectoryGroup> Groups { get; }

		IMeldaRixActiveDirectoryUser FindUserMatchById(
			string adId,
			bool alreadyNormalized = false);

		IMeldaRixActiveDirectoryUser FindUserMatchByIdOrEmail(IMeldaRixActiveDirectoryUser desired);

		IMeldaRixActiveDirectoryUser FindUserMatchByIdOrEmail(IUser adUser);

		/// <summary>
		/// Follows the Try pattern: the bool tells whether a match was found and the user comes
		/// back through the out parameter.
		/// </summary>
		bool TryFindMatchByEmail(string email, out IMeldaRixActiveDirectoryUser user);

		UmtConfig UmtConfig { get; }

		void RefreshUmtConfig();

		/// <summary>
		/// Takes the config as a JSON string, not as a UmtConfig object.
		/// </summary>
		void SaveUmtConfig(string configjson);

		void UpdateLinkResetModeStatus(bool isInLinkResetMode);

		GlobalLinkResetModeStatus GetLinkResetModeStatus();
	}
}
