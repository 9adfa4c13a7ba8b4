/*
 * Sequences the add-rule pages once a flow option is chosen. SetFlow must be called first; until
 * then IsAtEnd is false and GetNextPage returns Start. For Both the path is Start, User, Group.
 * UserOnly ends at User and GroupOnly skips straight to Group. RequestPageView builds the view for
 * a page and publishes it through the messenger.
 */
using System;
using MeldaRix.Client.ViewModels;
using MeldaRix.Client.Windows.Umt.Messages;
using MeldaRix.Client.Windows.Umt.Ui.Views;
namespace MeldaRix.Client.Windows.Umt.Ui.AddRule
{
    public class AddRuleFlowController : IAddRuleFlowController
    {
        public AddRuleFlowOption? Flow { get; private set; }

        public void SetFlow(AddRuleFlowOption flow)
        {
            Flow = flow;
        }

        /// <summary>
        /// The final page is Group for Both and GroupOnly, and User for UserOnly. An enum value
        /// outside the named members falls through to the exception.
        /// </summary>
        public bool IsAtEnd(AddRuleFlowPage currentPage)
        {
            if (!Flow.HasValue)
            {
                return false;
            }

            switch (Flow.Value)
            {
                    case AddRuleFlowOption.Both:
                        return (currentPage == AddRuleFlowPage.Group);
                    case AddRuleFlowOption.UserOnly:
                        return (currentPage == AddRuleFlowPage.User);
                    case AddRuleFlowOption.GroupOnly:
                        return (currentPage == AddRuleFlowPage.Group);
            }
            throw new ArgumentOutOfRangeException("currentPage");
        }

        public AddRuleFlowPage GetNextPage(AddRuleFlowPage currentPage)
        {
            if (!Flow.HasValue)
            {
                return AddRuleFlowPage.Start;
            }

            // A final page maps to itself, so calling this again at the end does not move further.
            // For example, UserOnly at User returns User.
            switch (currentPage)
            {
                case AddRuleFlowPage.Start:
                    return (Flow == AddRuleFlowOption.GroupOnly) ? AddRuleFlowPage.Group : AddRuleFlowPage.User;
                case AddRuleFlowPage.User:
                    return (Flow == AddRuleFlowOption.UserOnly) ? AddRuleFlowPage.User : AddRuleFlowPage.Group;
                case AddRuleFlowPage.Group:
                    return AddRuleFlowPage.Group;
            }
            throw new ArgumentOutOfRangeException("currentPage");
        }

        public void RequestPageView(AddRuleFlowPage page, SFViewModelBase vm)
        {
            object view;
            switch (page)
            {
                case AddRuleFlowPage.Start:
                    view = new AddRuleStartView() {DataContext = vm};
                    break;
                case AddRuleFlowPage.User:
                    view = new AddRuleUserView() { DataContext = vm };
                    break;
                case AddRuleFlowPage.Group:
                    view = new AddRuleGroupView() { DataContext = vm };
                    break;
                default:
                    throw new ArgumentException("page");
            }

            // The vm becomes the view's DataContext, and the view is delivered only through this
            // message.
            Messenger.Current.Send(new AddRuleFlowGoToPageMessage(page, view));

        }
    }
}
