/*
 * Defines an open-or-close State and one-step up or down rule reordering directions.
 */
using MeldaRix.Client.Windows.Umt.Core;
using MeldaRix.Client.Windows.Umt.Enums;

namespace MeldaRix.Client.Windows.Umt.Messages
{

    public enum State
    {
        Open,
        Close
    }

    public enum RuleOrderChangeType
    {
        UpOne,
        DownOne
    }

    
}
