/*
 * Two named loading stages: one for users and groups, one for rules.
 */
namespace MeldaRix.Client.Windows.Umt.Enums
{
    public enum LoadingStage
    {
        UsersAndGroups,
        Rules,
    };


}
