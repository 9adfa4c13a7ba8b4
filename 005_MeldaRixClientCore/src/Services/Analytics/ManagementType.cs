/*
 * Management types for analytics, each tagged with a Name attribute string.
 */
namespace MeldaRix.Client.Core.Services.Analytics
{
    /// <summary>
    /// Management types.
    /// </summary>
    public enum ManagementType
    {
        [Name("appstore")]
        Appstore,

        [Name("mdx")]
        MDX,

        [Name("mdm")]
        MDM
    }
}
