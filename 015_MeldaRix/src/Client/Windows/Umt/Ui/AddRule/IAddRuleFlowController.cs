/*
 * Contract for the add-rule page sequencer. The only shown implementation, AddRuleFlowController,
 * needs SetFlow before navigation is meaningful.
 */
using MeldaRix.Client.ViewModels;

namespace MeldaRix.Client.Windows.Umt.Ui.AddRule
{
    public interface IAddRuleFlowController
    {
        AddRuleFlowOption? Flow { get; }

        void SetFlow(AddRuleFlowOption flow);

        bool IsAtEnd(AddRuleFlowPage currentPage);

        AddRuleFlowPage GetNextPage(AddRuleFlowPage currentPage);
     
        void RequestPageView (AddRuleFlowPage page, SFViewModelBase vm);
    }
}
