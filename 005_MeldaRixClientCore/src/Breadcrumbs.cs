using MeldaRix.Api.Client.Exceptions;
using System;
using System.Linq;
using System.Reflection;
using MeldaRix.Client.Core.Exceptions;
using MeldaRix.Client.Core.Services;

namespace MeldaRix.Client.Core
{
    /// <summary>
    /// A diagnostic breadcrumb.
    /// </summary>
    public abstract class BreadcrumbBase
    {
        /// <summary>
        /// A breadcrumb name.
        /// </summary>
        public string Breadcrumb { get; protected set; }

        /// <summary>
        /// Returns the breadcrumb name.
        /// </summary>
        /// <returns>The breadcrumb name.</returns>
        public override string ToString()
        {
            return this.Breadcrumb;
        }

        /// <summary>
        /// Turns a failure into an ActionExecuteException tagged with this breadcrumb. The checks
        /// run in order: a direct OData error, then the first inner of an aggregate, then an OData
        /// or aggregate wrapped one level deep. ZoneUnavailableException is tested last, so one
        /// that wraps an OData error is reported by the OData message instead.
        /// </summary>
        public ActionExecuteException ToException(Exception exception)
        {
            ODataException ode = null;
            if (exception is ODataException)
            {
                ode = (ODataException)exception;
            }
            else if (exception is AggregateException)
            {
                // Only the first inner exception is examined; any others are ignored.
                ode = ((AggregateException)exception).InnerExceptions.FirstOrDefault() as ODataException;
            }
            else if (exception.InnerException is ODataException)
            {
                ode = (ODataException)exception.InnerException;
            }
            else if (exception.InnerException is AggregateException)
            {
                ode = ((AggregateException)exception.InnerException).InnerExceptions.FirstOrDefault() as ODataException;
            }
            else if (exception is ZoneUnavailableException)
                return new ActionExecuteException(CoreAppResources.Current.ZoneUnavailable, exception, this);

            // The server's message is used when present. Otherwise, including when no OData error
            // was found, the generic resource text is used.
            return ode?.ODataExceptionMessage == null ?
                new ActionExecuteException(CoreAppResources.Current.FailedToExecuteAction, exception, this) :
                new ActionExecuteException(ode.ODataExceptionMessage.Message, exception, this);
        }

        /// <summary>
        /// Find all breadcrumbs in the current class and initialize their name.
        /// </summary>
        /// <typeparam name="T">The type of breadcrumb class.</typeparam>
        protected static void InitializeAllToDefault<T>() where T : BreadcrumbBase
        {
            // Names every public static breadcrumb field of T as "{TypeName with Breadcrumb
            // replaced by VM}.{FieldName}". For example, AboutBreadcrumb.SendLogs becomes
            // "AboutVM.SendLogs". Replace affects every occurrence of "Breadcrumb" in the type
            // name.
            var type = typeof(T);

            foreach (var field in type.GetRuntimeFields().Where(i => i.IsStatic && i.IsPublic && typeof(BreadcrumbBase).GetTypeInfo().IsAssignableFrom(i.FieldType.GetTypeInfo())))
            {
                // Fields that already hold a value keep their name, so explicit assignments are
                // not overwritten.
                if (field.GetValue(null) == null)
                {
                    field.SetValue(null, Create<T>(string.Format(BreadcrumbFormat, type.Name.Replace("Breadcrumb", "VM"), field.Name)));
                }
            }
        }

        /// <summary>
        /// Create a breadcrumb instance.
        /// </summary>
        /// <typeparam name="T">The type of breadcrumb class.</typeparam>
        /// <param name="breadcrumb">The name of the breadcrumb.</param>
        /// <returns>The breadcrumb instance.</returns>
        protected static T Create<T>(string breadcrumb) where T : BreadcrumbBase
        {
            // T needs a public parameterless constructor, which each breadcrumb class here has by
            // default.
            var bc = Activator.CreateInstance<T>();
            bc.Breadcrumb = breadcrumb;
            return bc;
        }

        /// <summary>
        /// The format for the breadcrumb name (i.e. <c>{0}.{1}</c>). {0} is the group and {1} is the item name.
        /// </summary>
        protected const string BreadcrumbFormat = "{0}.{1}";
    }

    /// <summary>
    /// FolderViewModel diagnostic breadcrumb definitions.
    /// </summary>
    public class FolderBreadcrumb : BreadcrumbBase
    {
        /// <summary>
        /// FolderViewModel.ClearSelection breadcrumb.
        /// </summary>
        public static readonly FolderBreadcrumb ClearSelection;

        /// <summary>
        /// FolderViewModel.Delete breadcrumb.
        /// </summary>
        public static readonly FolderBreadcrumb Delete;

        /// <summary>
        /// FolderViewModel.DeleteSelected breadcrumb.
        /// </summary>
        public static readonly FolderBreadcrumb DeleteSelected;

        /// <summary>
        /// FolderViewModel.NavigateToMoveSelection breadcrumb.
        /// </summary>
        public static readonly FolderBreadcrumb NavigateToMoveSelection;

        /// <summary>
        /// FolderViewModel.NavigateToCopySelection breadcrumb.
        /// </summary>
        public static readonly FolderBreadcrumb NavigateToCopySelection;

        /// <summary>
        /// FolderViewModel.DownloadSelected breadcrumb.
        /// </summary>
        public static readonly FolderBreadcrumb Download;

        /// <summary>
        /// FolderViewModel.Load breadcrumb.
        /// </summary>
        public static readonly FolderBreadcrumb Load;

        /// <summary>
        /// FolderViewModel.Navigate breadcrumb.
        /// </summary>
        public static readonly FolderBreadcrumb Navigate;

        /// <summary>
        /// FolderViewModel.Refresh breadcrumb.
        /// </summary>
        public static readonly FolderBreadcrumb Refresh;

        /// <summary>
        /// FolderViewModel.Send breadcrumb.
        /// </summary>
        public static readonly FolderBreadcrumb Send;

        /// <summary>
        /// FolderViewModel.Sort breadcrumb.
        /// </summary>
        public static readonly FolderBreadcrumb Sort;

        /// <summary>
        /// FolderViewModel.Upload breadcrumb.
        /// </summary>
        public static readonly FolderBreadcrumb Upload;

        /// <summary>
        /// FolderViewModel.CreateFolder breadcrumb.
        /// </summary>
        public static readonly FolderBreadcrumb CreateFolder;

        /// <summary>
        /// FolderViewModel.CheckOut breadcrumb.
        /// </summary>
        public static readonly FolderBreadcrumb CheckOut;

        /// <summary>
        /// FolderViewModel.DiscardCheckout breadcrumb.
        /// </summary>
        public static readonly FolderBreadcrumb DiscardCheckOut;

        /// <summary>
        /// FolderViewModel.CheckIn breadcrumb.
        /// </summary>
        public static readonly FolderBreadcrumb CheckIn;

        /// <summary>
        /// FolderViewModel.Copy breadcrumb.
        /// </summary>
        public static readonly FolderBreadcrumb Copy;

        /// <summary>
        /// FolderViewModel.GetWebAppLink breadcrumb.
        /// </summary>
        public static readonly FolderBreadcrumb GetWebAppLink;

        /// <summary>
        /// FolderViewModel.UnlinkAccount breadcrumb.
        /// </summary>
        public static readonly FolderBreadcrumb UnlinkAccount;

        /// <summary>
        /// FolderViewModel.RequestListLink breadcrumb.
        /// </summary>
        public static readonly FolderBreadcrumb RequestListLink;

        /// <summary>
        /// FolderViewModel.LoadOffline breadcrumb.
        /// </summary>
        public static readonly FolderBreadcrumb LoadOffline;

        /// <summary>
        /// Names are given explicitly, not derived from field names. This is why the Download field
        /// is named "FolderVM.DownloadSelected".
        /// </summary>
        static FolderBreadcrumb()
        {
            ClearSelection = Create<FolderBreadcrumb>(string.Format(BreadcrumbFormat, Base, "ClearSelection"));
            Delete = Create<FolderBreadcrumb>(string.Format(BreadcrumbFormat, Base, "Delete"));
            DeleteSelected = Create<FolderBreadcrumb>(string.Format(BreadcrumbFormat, Base, "DeleteSelected"));
            NavigateToMoveSelection = Create<FolderBreadcrumb>(string.Format(BreadcrumbFormat, Base, "NavigateToMoveSelection"));
            NavigateToCopySelection = Create<FolderBreadcrumb>(string.Format(BreadcrumbFormat, Base, "NavigateToCopySelection"));
            Download = Create<FolderBreadcrumb>(string.Format(BreadcrumbFormat, Base, "DownloadSelected"));
            Load = Create<FolderBreadcrumb>(string.Format(BreadcrumbFormat, Base, "Load"));
            Navigate = Create<FolderBreadcrumb>(string.Format(BreadcrumbFormat, Base, "Navigate"));
            Refresh = Create<FolderBreadcrumb>(string.Format(BreadcrumbFormat, Base, "Refresh"));
            Send = Create<FolderBreadcrumb>(string.Format(BreadcrumbFormat, Base, "Send"));
            Sort = Create<FolderBreadcrumb>(string.Format(BreadcrumbFormat, Base, "Sort"));
            Upload = Create<FolderBreadcrumb>(string.Format(BreadcrumbFormat, Base, "Upload"));
            CreateFolder = Create<FolderBreadcrumb>(string.Format(BreadcrumbFormat, Base, "CreateFolder"));
            CheckOut = Create<FolderBreadcrumb>(string.Format(BreadcrumbFormat, Base, "CheckOut"));
            DiscardCheckOut = Create<FolderBreadcrumb>(string.Format(BreadcrumbFormat, Base, "DiscardCheckOut"));
            CheckIn = Create<FolderBreadcrumb>(string.Format(BreadcrumbFormat, Base, "CheckIn"));
            Copy = Create<FolderBreadcrumb>(string.Format(BreadcrumbFormat, Base, "Copy"));
            GetWebAppLink = Create<FolderBreadcrumb>(string.Format(BreadcrumbFormat, Base, "GetWebAppLink"));
            UnlinkAccount = Create<FolderBreadcrumb>(string.Format(BreadcrumbFormat, Base, "UnlinkAccount"));
            RequestListLink = Create<FolderBreadcrumb>(string.Format(BreadcrumbFormat, Base, "RequestListLink"));
            LoadOffline = Create<FolderBreadcrumb>(string.Format(BreadcrumbFormat, Base, "LoadOffline"));
        }

        /// <summary>
        /// Prefix for every FolderBreadcrumb name, e.g. "FolderVM.Load".
        /// </summary>
        private const string Base = "FolderVM";
    }

    /// <summary>
    /// ItemViewModel diagnostic breadcrumb definitions.
    /// </summary>
    public class ItemBreadcrumb : BreadcrumbBase
    {
        /// <summary>
        /// ItemViewModel.Upload breadcrumb.
        /// </summary>
        public static readonly ItemBreadcrumb Upload;

        /// <summary>
        /// ItemViewModel.DeferredParent breadcrumb.
        /// </summary>
        public static readonly ItemBreadcrumb DeferredParent;

        /// <summary>
        /// ItemViewModel.Download breadcrumb.
        /// </summary>
        public static readonly ItemBreadcrumb Download;

        /// <summary>
        /// ItemViewModel.TempDownload breadcrumb.
        /// </summary>
        public static readonly ItemBreadcrumb TempDownload;

        /// <summary>
        /// ItemViewModel.Delete breadcrumb.
        /// </summary>
        public static readonly ItemBreadcrumb Delete;

        /// <summary>
        /// ItemViewModel.Send breadcrumb.
        /// </summary>
        public static readonly ItemBreadcrumb Send;

        /// <summary>
        /// ItemViewModel.Load breadcrumb.
        /// </summary>
        public static readonly ItemBreadcrumb Load;

        /// <summary>
        /// ItemViewModel.UnFavorite breadcrumb.
        /// </summary>
        public static readonly ItemBreadcrumb UnFavorite;

        /// <summary>
        /// ItemViewModel.Favorite breadcrumb.
        /// </summary>
        public static readonly ItemBreadcrumb Favorite;

        /// <summary>
        /// ItemViewModel.Rename breadcrumb.
        /// </summary>
        public static readonly ItemBreadcrumb Rename;

        /// <summary>
        /// ItemViewModel.ViewOnline breadcrumb.
        /// </summary>
        public static readonly ItemBreadcrumb ViewOnline;

        /// <summary>
        /// ItemViewModel.ViewVersions breadcrumb.
        /// </summary>
        public static readonly ItemBreadcrumb ViewVersions;

        /// <summary>
        /// ItemViewModel.EditNote breadcrumb.
        /// </summary>
        public static readonly ItemBreadcrumb EditNote;

        /// <summary>
        /// ItemViewModel.CheckOut breadcrumb.
        /// </summary>
        public static readonly ItemBreadcrumb CheckOut;

        /// <summary>
        /// ItemViewModel.DiscardCheckout breadcrumb.
        /// </summary>
        public static readonly ItemBreadcrumb DiscardCheckOut;

        /// <summary>
        /// ItemViewModel.CheckOutStatus breadcrumb.
        /// </summary>
        public static readonly ItemBreadcrumb CheckOutStatus;

        /// <summary>
        /// ItemViewModel.GetWebAppLink breadcrumb.
        /// </summary>
        public static readonly ItemBreadcrumb GetWebAppLink;

        /// <summary>
        /// ItemViewModel.GetStreamLink breadcrumb.
        /// </summary>
        public static readonly ItemBreadcrumb GetStreamLink;

        /// <summary>
        /// Each name is "ItemVM." plus the given item, e.g. "ItemVM.TempDownload".
        /// </summary>
        static ItemBreadcrumb()
        {
            Upload = Create<ItemBreadcrumb>(string.Format(BreadcrumbFormat, Base, "Upload"));
            DeferredParent = Create<ItemBreadcrumb>(string.Format(BreadcrumbFormat, Base, "DeferredParent"));
            Download = Create<ItemBreadcrumb>(string.Format(BreadcrumbFormat, Base, "Download"));
            TempDownload = Create<ItemBreadcrumb>(string.Format(BreadcrumbFormat, Base, "TempDownload"));
            Delete = Create<ItemBreadcrumb>(string.Format(BreadcrumbFormat, Base, "Delete"));
            Send = Create<ItemBreadcrumb>(string.Format(BreadcrumbFormat, Base, "Send"));
            Load = Create<ItemBreadcrumb>(string.Format(BreadcrumbFormat, Base, "Load"));
            UnFavorite = Create<ItemBreadcrumb>(string.Format(BreadcrumbFormat, Base, "UnFavorite"));
            Favorite = Create<ItemBreadcrumb>(string.Format(BreadcrumbFormat, Base, "Favorite"));
            Rename = Create<ItemBreadcrumb>(string.Format(BreadcrumbFormat, Base, "Rename"));
            ViewOnline = Create<ItemBreadcrumb>(string.Format(BreadcrumbFormat, Base, "ViewOnline"));
            ViewVersions = Create<ItemBreadcrumb>(string.Format(BreadcrumbFormat, Base, "ViewVersions"));
            EditNote = Create<ItemBreadcrumb>(string.Format(BreadcrumbFormat, Base, "EditNote"));
            CheckOut = Create<ItemBreadcrumb>(string.Format(BreadcrumbFormat, Base, "CheckOut"));
            DiscardCheckOut = Create<ItemBreadcrumb>(string.Format(BreadcrumbFormat, Base, "DiscardCheckOut"));
            CheckOutStatus = Create<ItemBreadcrumb>(string.Format(BreadcrumbFormat, Base, "CheckOutStatus"));
            GetWebAppLink = Create<ItemBreadcrumb>(string.Format(BreadcrumbFormat, Base, "GetWebAppLink"));
            GetStreamLink = Create<ItemBreadcrumb>(string.Format(BreadcrumbFormat, Base, "GetStreamLink"));
        }

        private const string Base = "ItemVM";
    }

    /// <summary>
    /// CreateFolderViewModel diagnostic breadcrumb definitions.
    /// </summary>
    public class CreateFolderBreadcrumb : BreadcrumbBase
    {
        /// <summary>
        /// CreateFolderViewModel.Create breadcrumb.
        /// </summary>
        public static readonly CreateFolderBreadcrumb Create;

        static CreateFolderBreadcrumb()
        {
            // The class name is needed here because the field Create hides the inherited method.
            // Result: "CreateFolderVM.Create".
            Create = BreadcrumbBase.Create<CreateFolderBreadcrumb>(string.Format(BreadcrumbFormat, Base, "Create"));
        }

        /// <summary>
        /// The base breadcrumb name.
        /// </summary>
        public const string Base = "CreateFolderVM";
    }

    /// <summary>
    /// FavoriteFolderViewModel diagnostic breadcrumb definitions.
    /// </summary>
    public class FavoriteFolderBreadcrumb : BreadcrumbBase
    {
        /// <summary>
        /// FavoriteFolderViewModel.Load breadcrumb.
        /// </summary>
        public static readonly FavoriteFolderBreadcrumb Load;

        static FavoriteFolderBreadcrumb()
        {
            // Result: "FavoriteFolderVM.Load".
            Load = BreadcrumbBase.Create<FavoriteFolderBreadcrumb>(string.Format(BreadcrumbFormat, Base, "Load"));
        }

        /// <summary>
        /// The base breadcrumb name.
        /// </summary>
        public const string Base = "FavoriteFolderVM";
    }

    /// <summary>
    /// RequestItemsViewModel diagnostic breadcrumb definitions.
    /// </summary>
    public class RequestItemsBreadcrumb : BreadcrumbBase
    {
        /// <summary>
        /// RequestItemsViewModel.ViaMeldaRix breadcrumb.
        /// </summary>
        public static readonly RequestItemsBreadcrumb ViaMeldaRix;

        /// <summary>
        /// RequestItemsViewModel.GenerateLink breadcrumb.
        /// </summary>
        public static readonly RequestItemsBreadcrumb GenerateLink;

        static RequestItemsBreadcrumb()
        {
            // Results: "RequestItemsVM.ViaMeldaRix" and "RequestItemsVM.GenerateLink".
            ViaMeldaRix = BreadcrumbBase.Create<RequestItemsBreadcrumb>(string.Format(BreadcrumbFormat, Base, "ViaMeldaRix"));
            GenerateLink = BreadcrumbBase.Create<RequestItemsBreadcrumb>(string.Format(BreadcrumbFormat, Base, "GenerateLink"));
        }

        /// <summary>
        /// The base breadcrumb name.
        /// </summary>
        public const string Base = "RequestItemsVM";
    }

    /// <summary>
    /// SendItemsViewModel diagnostic breadcrumb definitions.
    /// </summary>
    public class SendItemsBreadcrumb : BreadcrumbBase
    {
        /// <summary>
        /// SendItemsViewModel.Load breadcrumb.
        /// </summary>
        public static readonly SendItemsBreadcrumb Load;

        /// <summary>
        /// SendItemsViewModel.LoadIrm breadcrumb.
        /// </summary>
        public static readonly SendItemsBreadcrumb LoadIrm;

        /// <summary>
        /// SendItemsViewModel.ViaMeldaRix breadcrumb.
        /// </summary>
        public static readonly SendItemsBreadcrumb ViaMeldaRix;

        /// <summary>
        /// SendItemsViewModel.GenerateLink breadcrumb.
        /// </summary>
        public static readonly SendItemsBreadcrumb GenerateLink;

        /// <summary>
        /// SendItemsViewModel.EncryptedEmail breadcrumb.
        /// </summary>
        public static readonly SendItemsBreadcrumb EncryptedEmail;

        static SendItemsBreadcrumb()
        {
            // Each name starts with "SendItemsVM.", e.g. "SendItemsVM.LoadIrm".
            Load = BreadcrumbBase.Create<SendItemsBreadcrumb>(string.Format(BreadcrumbFormat, Base, "Load"));
            LoadIrm = BreadcrumbBase.Create<SendItemsBreadcrumb>(string.Format(BreadcrumbFormat, Base, "LoadIrm"));
            ViaMeldaRix = BreadcrumbBase.Create<SendItemsBreadcrumb>(string.Format(BreadcrumbFormat, Base, "ViaMeldaRix"));
            GenerateLink = BreadcrumbBase.Create<SendItemsBreadcrumb>(string.Format(BreadcrumbFormat, Base, "GenerateLink"));
            EncryptedEmail = BreadcrumbBase.Create<SendItemsBreadcrumb>(string.Format(BreadcrumbFormat, Base, "EncryptedEmail"));
        }

        /// <summary>
        /// The base breadcrumb name.
        /// </summary>
        public const string Base = "SendItemsVM";
    }

    /// <summary>
    /// SearchViewModel diagnostic breadcrumb definitions.
    /// </summary>
    public class SearchBreadcrumb : BreadcrumbBase
    {
        /// <summary>
        /// SearchViewModel.Query breadcrumb.
        /// </summary>
        public static readonly SearchBreadcrumb Query;
        /// <summary>
        /// SearchViewModel.Sort breadcrumb.
        /// </summary>
        public static readonly SearchBreadcrumb Sort;
        /// <summary>
        /// SearchViewModel.NavigateToResult breadcrumb.
        /// </summary>
        public static readonly SearchBreadcrumb NavigateToResult;
        static SearchBreadcrumb()
        {
            // Base is a static readonly field, not a const, so it must be assigned before the
            // formats below read it. Moved later, names would come out as ".Query".
            Base = "SearchVM";
            Query = BreadcrumbBase.Create<SearchBreadcrumb>(string.Format(BreadcrumbFormat, Base, "Query"));
            Sort = BreadcrumbBase.Create<SearchBreadcrumb>(string.Format(BreadcrumbFormat, Base, "Sort"));
            NavigateToResult = BreadcrumbBase.Create<SearchBreadcrumb>(string.Format(BreadcrumbFormat, Base, "NavigateToResult"));
        }
        /// <summary>
        /// The base breadcrumb name.
        /// </summary>
        public static readonly string Base;
    }

    /// <summary>
    /// MoveItemsViewModel diagnostic breadcrumb definitions.
    /// </summary>	
    public class MoveItemsBreadcrumb : BreadcrumbBase
    {
        /// <summary>
        /// MoveItemsViewModel.Navigate breadcrumb.
        /// </summary>
        public static readonly SearchBreadcrumb Navigate;
        /// <summary>
        /// MoveItemsViewModel.MoveSelected breadcrumb.
        /// </summary>
        public static readonly SearchBreadcrumb MoveSelected;

        static MoveItemsBreadcrumb()
        {
            // Assigned before use for the same reason as in SearchBreadcrumb. Results:
            // "MoveItemsVM.Navigate" and "MoveItemsVM.MoveSelected".
            Base = "MoveItemsVM";
            Navigate = BreadcrumbBase.Create<SearchBreadcrumb>(string.Format(BreadcrumbFormat, Base, "Navigate"));
            MoveSelected = BreadcrumbBase.Create<SearchBreadcrumb>(string.Format(BreadcrumbFormat, Base, "MoveSelected"));
        }
        /// <summary>
        /// The base breadcrumb name.
        /// </summary>
        public static readonly string Base;
    }

    /// <summary>
    /// AboutViewModel diagnostic breadcrumb definitions.
    /// </summary>
    public class AboutBreadcrumb : BreadcrumbBase
    {
        /// <summary>
        /// AboutViewModel.SendLogs breadcrumb.
        /// </summary>
        public static readonly AboutBreadcrumb SendLogs;

        static AboutBreadcrumb()
        {
            // Derives names from field names, e.g. "AboutVM.SendLogs". Renaming a field changes
            // its breadcrumb.
            BreadcrumbBase.InitializeAllToDefault<AboutBreadcrumb>();
        }
    }

    /// <summary>
    /// AccessControlViewModel diagnostic breadcrumb definitions.
    /// </summary>
    public class AccessControlBreadcrumb : BreadcrumbBase
    {
        /// <summary>
        /// AccessControlViewModel.UpdateFolderOptions breadcrumb.
        /// </summary>
        public static readonly AccessControlBreadcrumb UpdateFolderOptions;

        /// <summary>
        /// AccessControlViewModel.AddToFolders breadcrumb.
        /// </summary>
        public static readonly AccessControlBreadcrumb AddToFolders;

        /// <summary>
        /// AccessControlViewModel.Delete breadcrumb.
        /// </summary>
        public static readonly AccessControlBreadcrumb Delete;

        /// <summary>
        /// AccessControlViewModel.CreateUser breadcrumb.
        /// </summary>
        public static readonly AccessControlBreadcrumb CreateUser;

        /// <summary>
        /// AccessControlViewModel.NotifyUser breadcrumb.
        /// </summary>
        public static readonly AccessControlBreadcrumb NotifyUser;

        static AccessControlBreadcrumb()
        {
            // Gives names such as "AccessControlVM.CreateUser" and "AccessControlVM.NotifyUser".
            BreadcrumbBase.InitializeAllToDefault<AccessControlBreadcrumb>();
        }
    }

    /// <summary>
    /// ContactsViewModel diagnostic breadcrumb definitions.
    /// </summary>
    public class ContactsBreadcrumb : BreadcrumbBase
    {
        /// <summary>
        /// ContactsViewModel.Load breadcrumb.
        /// </summary>
        public static readonly ContactsBreadcrumb Load;

        static ContactsBreadcrumb()
        {
            // Gives "ContactsVM.Load".
            BreadcrumbBase.InitializeAllToDefault<ContactsBreadcrumb>();
        }
    }

    /// <summary>
    /// ShareBaseViewModel diagnostic breadcrumb definitions.
    /// </summary>
    public class ShareBaseBreadcrumb : BreadcrumbBase
    {
        /// <summary>
        /// ShareBaseViewModel.FilterContacts breadcrumb.
        /// </summary>
        public static readonly ShareBaseBreadcrumb FilterContacts;

        static ShareBaseBreadcrumb()
        {
            // Gives "ShareBaseVM.FilterContacts".
            BreadcrumbBase.InitializeAllToDefault<ShareBaseBreadcrumb>();
        }
    }

    /// <summary>
    /// CheckInViewModel diagnostic breadcrumb definitions.
    /// </summary>
    public class CheckInBreadcrumb : BreadcrumbBase
    {
        /// <summary>
        /// CheckInViewModel.Load breadcrumb.
        /// </summary>
        public static readonly CheckInBreadcrumb Load;

        /// <summary>
        /// CheckInViewModel.CheckIn breadcrumb.
        /// </summary>
        public static readonly CheckInBreadcrumb CheckIn;

        /// <summary>
        /// CheckInViewModel.CheckInWithNote breadcrumb.
        /// </summary>
        public static readonly CheckInBreadcrumb CheckInWithNote;

        /// <summary>
        /// CheckInViewModel.DiscardCheckOut breadcrumb.
        /// </summary>
        public static readonly CheckInBreadcrumb DiscardCheckOut;

        static CheckInBreadcrumb()
        {
            // Gives names such as "CheckInVM.CheckInWithNote".
            InitializeAllToDefault<CheckInBreadcrumb>();
        }
    }

    /// <summary>
    /// FileLockViewModel diagnostic breadcrumb definitions.
    /// </summary>
    public class FileLockBreadcrumb : BreadcrumbBase
    {
        /// <summary>
        /// FileLockViewModel.Load breadcrumb.
        /// </summary>
        public static readonly FileLockBreadcrumb Load;

        /// <summary>
        ///  FileLockViewModel.CheckIn breadcrumb.
        /// </summary>
        public static readonly FileLockBreadcrumb CheckIn;

        /// <summary>
        /// FileLockViewModel.DiscardCheckOut breadcrumb.
        /// </summary>
        public static readonly FileLockBreadcrumb DiscardCheckOut;

        static FileLockBreadcrumb()
        {
            // Gives names such as "FileLockVM.DiscardCheckOut".
            InitializeAllToDefault<FileLockBreadcrumb>();
        }
    }

    /// <summary>
    /// UserAuthenticationViewModel diagnostic breadcrumb definitions.
    /// </summary>
    public class UserAuthenticationBreadcrumb : BreadcrumbBase
    {
        /// <summary>
        /// UserAuthenticationViewModel.CompleteFormsAuth breadcrumb.
        /// </summary>
        public static readonly UserAuthenticationBreadcrumb CompleteFormsAuth;

        static UserAuthenticationBreadcrumb()
        {
            // Gives "UserAuthenticationVM.CompleteFormsAuth".
            BreadcrumbBase.InitializeAllToDefault<UserAuthenticationBreadcrumb>();
        }
    }
}
