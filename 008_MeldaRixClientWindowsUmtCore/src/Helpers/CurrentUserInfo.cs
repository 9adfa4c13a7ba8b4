/*
 * Exposes the signed-in user's name, account, domain and role checks as static properties, each
 * read from the app service's current user on every access, so they follow a change of user
 * without caching.
 */
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core.Services;
using MeldaRix.Client.Services;
using MeldaRix.Client.ViewModels;

namespace MeldaRix.Client.Windows.Umt.Core.Helpers
{
    public static class CurrentUserInfo
    {
        #region Private Members

        /// <summary>
        /// Resolved once, when the class is first touched; later registrations with the locator are
        /// not picked up.
        /// </summary>
        static readonly IAppService AppService = ServiceLocator.Current.GetInstance<IAppService>();
        #endregion

        #region Public Members

        public static string UserName => AppService.CurrentUser.Username;

        /// <summary>
        /// A null role list counts as not holding the role, so these checks return false rather
        /// than throw.
        /// </summary>
        public static bool IsMasterAdmin => AppService.CurrentUser.Roles?.Contains(UserRole.MasterAdmin) ?? false;

        public static bool IsEmployee => AppService.CurrentUser.Roles?.Contains(UserRole.Employee) ?? false;

        public static bool CanManageUsers => AppService.CurrentUser.Roles?.Contains(UserRole.UserManagement) ?? false;

        public static bool CanManagePolicies => AppService.CurrentUser.Roles?.Contains(UserRole.PolicyManagement) ?? false;

        public static string AccountId => AppService.CurrentUser.Account.Id;

        public static string Subdomain => AppService.CurrentUser.Domain;

        /// <summary>
        /// The only member that copes with no current user; the others dereference CurrentUser
        /// directly.
        /// </summary>
        public static bool HasCurrentUserInfo => AppService.CurrentUser != null;

        #endregion
    }
}
