namespace MeldaRix.Lorroro.ViewModels
{
    /// <summary>
    /// How a user signs in: through the directory or with the MeldaRix account.
    /// </summary>
    public enum AuthenticationMethod
    {
        AD,
        MeldaRix,
    }
}
