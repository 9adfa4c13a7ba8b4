/*
 * Defines the approvals view model's breadcrumb, whose single Load entry is created once from the
 * key "ApprovalsVM.Load".
 */
namespace MeldaRix.Client.ViewModels
{
    using MeldaRix.Client.Core;

    public class ApprovalsBreadcrumb : BreadcrumbBase
    {
        private const string Base = "ApprovalsVM";
        public static readonly ApprovalsBreadcrumb Load;

        static ApprovalsBreadcrumb()
        {
            Load = Create<ApprovalsBreadcrumb>($"{Base}.{nameof(Load)}");
        }
    }
}
