/*
 * Lists a single action, opening the item with a plugin.
 */
namespace MeldaRix.Client.ViewModels
{
    public enum Image32Action
    {
        OpenWithPlugin
    }
}
