/*
 * Plain settable data shapes for a login response: the user's flags, the session's auth id and the
 * account's plan and plan track.
 */
namespace MeldaRix.Lorroro
{
    public class LoginUser
    {
        public bool AccountEmployee { get; set; }
        public bool AdminSso { get; set; }
        public bool CanSelectZone { get; set; }
    }

    public class Session
    {
        public string AuthId { get; set; }
    }

    public class AccountInfo
    {
        public string Plan { get; set; }
        public string PlanTrack { get; set; }
    }

    /// <summary>
    /// Top-level object tying the user, session and account parts together.
    /// </summary>
    public class LoginResponseModel
    {
        public LoginUser User { get; set; }

        public Session Session { get; set; }

        public AccountInfo AccountInfo { get; set; }
    }

}
