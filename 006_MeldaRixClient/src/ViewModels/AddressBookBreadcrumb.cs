/*
 * Defines named breadcrumb constants for address-book actions. Each name is built as
 * "AddressBookVM." plus the action, through the Create factory of the base class.
 */
using MeldaRix.Client.Core;

namespace MeldaRix.Client.ViewModels
{
    public class AddressBookBreadcrumb : BreadcrumbBase
    {
        /// <summary>
        /// The shared prefix for every name below; for example, ClearSelection becomes
        /// "AddressBookVM.ClearSelection".
        /// </summary>
        const string Base = "AddressBookVM";
        public static readonly AddressBookBreadcrumb ClearSelection = Create<AddressBookBreadcrumb>(string.Format("{0}.{1}", Base, "ClearSelection"));
        public static readonly AddressBookBreadcrumb CreateContact = Create<AddressBookBreadcrumb>(string.Format("{0}.{1}", Base, "CreateContact"));
        /// <summary>
        /// The name's suffix differs from the field name, so this field's value is
        /// "AddressBookVM.LoadSFShared".
        /// </summary>
        public static readonly AddressBookBreadcrumb LoadShared = Create<AddressBookBreadcrumb>(string.Format("{0}.{1}", Base, "LoadSFShared"));
        public static readonly AddressBookBreadcrumb LoadPersonal = Create<AddressBookBreadcrumb>(string.Format("{0}.{1}", Base, "LoadSFPersonal"));
        public static readonly AddressBookBreadcrumb LoadDistributionGroup = Create<AddressBookBreadcrumb>(string.Format("{0}.{1}", Base, "LoadSFDistributionGroup"));
        public static readonly AddressBookBreadcrumb LoadDevice = Create<AddressBookBreadcrumb>(string.Format("{0}.{1}", Base, "LoadDevice"));
        public static readonly AddressBookBreadcrumb LoadDefault = Create<AddressBookBreadcrumb>(string.Format("{0}.{1}", Base, "LoadDefault"));
    }
}
