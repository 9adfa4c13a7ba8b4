/*
 * Address book sources for analytics, each tagged with a Name attribute string.
 */
namespace MeldaRix.Client.Core.Services.Analytics
{
    public enum AddressBook
    {
        [Name("sf_personal")]
        Personal,

        [Name("sf_shared")]
        Shared,

        [Name("sf_distgroup")]
        DistributionGroup,

        [Name("device")]
        Device
    }
}
