namespace MeldaRix.Client.Windows.Umt.Core
{
	/// <summary>
	/// Marked Serializable so it can be saved together with its rule array.
	/// </summary>
	[System.Serializable]
	public sealed class DomainConfig // Yes, it's sealed.  We don't need inheritance and we don't want it.
    {
        public string DomainName { get; set; }
        public string UserName { get; set; }
        public Rules.RuleDto[] Rules { get; set; }
    }
}
