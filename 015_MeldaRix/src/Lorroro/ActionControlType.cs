/*
 * Kinds of control an action entry can be shown as, such as a text button.
 */
namespace MeldaRix.Lorroro
{
    public enum ActionControlType
    {
        Link,

        TextButton,

        ImageButton,

        Separator,
    }
}
