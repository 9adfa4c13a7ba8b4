/*
 * AddRuleFlowOption selects which pages an add-rule flow visits, and AddRuleFlowPage names those
 * pages.
 */
namespace MeldaRix.Client.Windows.Umt.Ui.AddRule
{
    public enum AddRuleFlowOption
    {
        Both,
        UserOnly,
        GroupOnly
    }

    public enum AddRuleFlowPage
    {
        Start,
        User,
        Group
    }
}
