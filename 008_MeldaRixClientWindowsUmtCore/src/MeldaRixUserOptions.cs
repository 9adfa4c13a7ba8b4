namespace MeldaRix.Client.Windows.Umt.Core
{
	using System;
	using System.DirectoryServices.AccountManagement;
	using System.Threading.Tasks;

	using Lorroro;

	using Api.Client.Models;

	using Services;

	using ViewModels;

	using Windows.Umt.Core.Helpers;

	/// <summary>
	/// Holds per-user defaults for newly created users; the static data service is shared
	/// process-wide.
	/// </summary>
	[Serializable]
	public class MeldaRixUserOptions
	{
		/// <summary>
		/// Default data service used to fetch policies.
		/// </summary>
		[NonSerialized]
		private static IMeldaRixDataService dataService;

		public bool? NotifyOnCreate { get; set; }
		public string CompanyNameDefault { get; set; }
		public string UserAccessPolicy { get; set; }
		public string StoragePolicy { get; set; }
		public string FileAndFolderPolicy { get; set; }

		/// <summary>
		/// Gets or sets default data service used to fetch policies.
		/// </summary>
		public static IMeldaRixDataService DataService
		{
			get
			{
				if (dataService == null)
				{
					// Resolved lazily on first use so tests or callers can assign a service first
					// through the setter.
					dataService = ServiceLocator.Current.GetInstance<IMeldaRixDataService>();
				}

				return dataService;
			}

			set
			{
				dataService = value;
			}
		}

		/// <summary>
		/// Retrieves or instantiates a default instance of user options. 
		/// Values such as company name and policies are initialized with default values (note: policies can not be <code>null</code> in MeldaRix).
		/// </summary>
		/// <param name="refreshPolicy">
		/// True to refresh policy data before creating default option (important!) - pass false if you just did it prior to this call.
		/// </param>
		public static async Task<MeldaRixUserOptions> DefaultUserOptions(bool refreshPolicy = true)
		{
			// NOTE: Refresh policy!!! this method is async to allow us to do this before getting defaults!
			if (refreshPolicy)
			{
				// Policy defaults come from the cached policy data, so skipping the refresh may
				// hand out stale or missing policy ids.
				await DataService.RefreshPoliciesAsync();
			}

			return new MeldaRixUserOptions
			{
				NotifyOnCreate = false,
				CompanyNameDefault = GetDefaultCompanyName(),
				UserAccessPolicy = DataService.DefaultUserAccessPolicy?.Id,
				StoragePolicy = DataService.DefaultStoragePolicy?.Id,
				FileAndFolderPolicy = DataService.DefaultFileAndFolderPolicy?.Id
			};
		}

		/// <summary>
		/// Gets the default company name to be used. 
		/// Company name must meet requirements to pass validation or the sanitized value is returned.
		/// </summary>
		/// <returns>
		/// The default company name.
		/// </returns>
		private static string GetDefaultCompanyName()
		{
			// note that subdomain must be populated FIRST!!
			var name = !string.IsNullOrWhiteSpace(CurrentUserInfo.Subdomain) ? CurrentUserInfo.Subdomain : UserPrincipal.Current.GetCompanyName();
			string sanitized;
			string error = "";
			// When validation fails the sanitized form is returned instead of the raw name.
			if (!Validation.IsCompanyNameValid(name, out sanitized, ref error))
			{
				return sanitized;
			}

			return name;
		}
	}
}
