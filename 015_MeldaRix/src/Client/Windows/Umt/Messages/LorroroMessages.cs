/*
 * Defines the message payloads that parts of the tool exchange through the messenger instead of
 * calling each other. Most are plain property bags. Some take their single value in the
 * constructor and expose it read-only, and a few carry no data at all, so their type alone is the
 * signal.
 */
using MeldaRix.Client.Windows.Umt.Core;
using MeldaRix.Client.Windows.Umt.Enums;
using MeldaRix.Client.Windows.Umt.Ui.AddRule;
using MeldaRix.Lorroro;
using MeldaRix.Lorroro.Controls;

namespace MeldaRix.Client.Windows.Umt.Messages
{
    public class LoadingStartMessage
    {
        public bool ShowLoadingView { get; set; }
        public LoadingStage Stage { get; set; }
        public int TotalItems { get; set; }
    }

    public class LoadingCompleteMessage
    {
        public bool GoToDashboard { get; set; }
    }

    public class LoadingProgressMessage
    {
        public int ProgressIncrement { get; set; }
        public string ProgressText { get; set; }
    }

    /// <summary>
    /// Carries no data; subscribers react to the message type alone.
    /// </summary>
    public class RulesListChangedMessage
    {
    }

    public class ChangeRulesDisplayModeMessage
    {
        public RulesDisplayMode NewMode { get; set; }
    }

    public class LocalADLinkResetModeChangedMessage
    {
        public LocalADLinkResetModeChangedMessage(AdLinkResetMode mode)
        {
            Mode = mode;
        }

        public AdLinkResetMode Mode { get; }
        /// <summary>
        /// Defaults to true, so a sender has to opt out explicitly.
        /// </summary>
        public bool DisplayModal { get; set; } = true;
    }

    public class GlobalLinkResetEnabledMessage
    {
        public GlobalLinkResetEnabledMessage(GlobalLinkResetModeStatus status)
        {
            Status = status;
        }

        public GlobalLinkResetModeStatus Status { get; }
    }

    public class ConnectDomainStartMessage
    {
    }

    public class DomainConnectWndStateChangedMessage
    {
        public DomainConnectWndStateChangedMessage(State state)
        {
            State = state;
        }

        public State State { get; }
    }

    public class AddRuleFlowGoToPageMessage
    {
        /// <summary>
        /// View is the object that AddRuleFlowModal places as the content of its page host.
        /// </summary>
        public AddRuleFlowGoToPageMessage(AddRuleFlowPage page, object view)
        {
            Page = page;
            View = view;
        }

        public AddRuleFlowPage Page { get; }
        public object View { get; }
    }
}

namespace MeldaRix.Lorroro.Messages
{
    /// <summary>
    /// Lives in a separate namespace, so subscribers need to import MeldaRix.Lorroro.Messages.
    /// </summary>
    public class DisplayModalMessage
    {
        public DisplayModalMessage(object view)
        {
            View = view;
        }

        public object View { get; }
    }

    public class CloseModalMessage
    {
    }
}
