/*
 * Login mode values and a struct of account URL, user name and SecureString password.
 */
using System.Security;
using System.Security.Principal;

namespace MeldaRix.Lorroro
{
    public enum LoginMode
    {
        Login,
        ReAuth,
    }

    public struct LoginParams
    {
        public string AccountUrl;
        public string UserName;
        public SecureString Password;
    }
}
