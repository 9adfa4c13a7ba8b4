using System;
using System.Linq;

namespace MeldaRix
  {
  /// <summary>
  /// Names of service pages, operations, parameters and JSON keys used to build API calls and read
  /// their replies.
  /// </summary>
  public static class ApiConstants
    {
    public const string HtmlDocPrefix = "<!DOCTYPE HTML";

    public const string ErrorPrefix = "ERROR:";

    public const string UsersPage = "users.aspx";

    public const string GroupPage = "group.aspx";

    public const string SfadiPage = "sfadi.aspx";

    public const string CreateOp = "create";

    public const string GetOp = "list";

    public const string GetEmployeesOp = "liste";

    public const string GetSfadiUsersOp = "list-u";

    public const string GetSfadiGroupsOp = "list-g";

    public const string SetOp = "set";

    public const string UpdateEditOp = "edit";

    public const string SfadiSetOp = "sfadiset";

    public const string ResendWelcomeOp = "resendwelcome";
    
    /// <summary>
    /// MeldaRix Login Token
    /// </summary>
    public const string AuthIdParam = "authid";

    public const string IdParam = "id";

    public const string EmailParam = "email";

    public const string NameParam = "name";

    public const string AccountIdKey = "accountid";

    public const string OpParam = "op";

    public const string ToolParam = "tool";

    public const string AppVersionParam = "appversion";

    public const string UserNameParam = "username";

    public const string PasswordParam = "password";
    
    public const string SortByParam = "sortby";

    /// <summary>
    ///  This parameter is used to indicate that the request is being made because the administrator has authorized the registration of a new user. It tells the  code which modifies the "accepted" field of the indicated user's account from 0 to 1. When this parameter is supplied, all other settings provided in the call will be ignored. Pass 1 for approval, 0 for disapproval. The caller must be an admin. This flag may not be used in conjunction with the create or edit operation types.
    /// </summary>
    public const string ConfirmUserParam = "confirm";

    /// <summary>
    /// This parameter is used to promote a user of type "client" to an employee. This functionality is typically used to promote a newly-registered MeldaRix user to the status of "employee" so that they can use or be granted the same capabilities accorded normal MeldaRix employees.
    /// Note that the "isemployee" parameter may be used when creating or modifying a user record, although the use of this parameter is rather specialized. Using it will allow for a client account to be promoted to an employee account as well as demoting an employee to a client.This flag may not be used in conjunction with the create or edit operation type.
    /// </summary>
    public const string PromoteClientParam = "promote";

    /// <summary>
    /// This flag is used to grant the user limited administrative rights over the shared address book. Specifically this flag may be used to add, remove, edit or reset the passwords of any shared user. Whether this parameter is set to 0 (false) or 1 (true) the shared user will have the ability to create shared folders, manage shared folder contacts via the Web interface page (users.aspx), manage the contents/permissions of shared folders they have admin rights over and access the share reports via the Web interface (shareauditreport.aspx).
    /// </summary>
    public const string AddToSharedAddressBookParam = "addshared";
    
    public const string CanAdminSharedAddressBookParam = "canadminshared";

    public const string NotifyOnCreateParam = "notify";

    public const string IsSharedGroupKey = "isshared";

    public const string OwnerIdKey = "ownerid";

    public const string AddContactsParam = "addContacts";

    public const string RemoveContactsParam = "removeContacts";

    public const string InvalidContactsKey = "invalid";

    public const string PreExistingContactsKey = "preexisting";

    public const string AddedContactsKey = "added";

    public const string RemovedContactsKey = "removed";

    public const string FormatParam = "fmt";

    public const string JsonFormat = "json";

    public const string XmlFormat = "xml";
    
    public const string IdKey = "id";

    public const string PrimaryEmailKey = "primaryemail";

    public const string DisableKey = "disable";

    public const string AdGuidKey = "adguid";

    public const string FirstNameKey = "firstname";

    public const string LastNameKey = "lastname";

    public const string CompanyKey = "company";

    public const string UpnKey = "upn";

    public const string SamNameKey = "samname";

    public const string AltNameKey = "altname";

    public const string IsEmployeeKey = "isemployee";

    public const string IsAdminKey = "isadmin";
    
    public const string CanUseFileBoxKey = "usefilebox";

    public const string CanResetPasswordKey = "canresetpassword";

    public const string CanCreateRootFoldersKey = "createfolders";

    public const string CanManageUsersKey = "manageusers";

    public const string CanViewMySettingsKey = "canviewmysettings";

    public const string ConfigNameParam = "config";

    public const string ConfigAccountLevelParam = "accountlevel";

    /// <summary>
    /// Config name sent to config.aspx by the reset-mode get and update calls.
    /// </summary>
    public const string ConfigAdLinkResetModeKey = "umt-resetmode";

    /// <summary>
    /// Extension on a key name, compared without regard to case; null or blank names are never
    /// sensitive.
    /// </summary>
    public static bool IsSensitive(this string keyname)
      {
      if (string.IsNullOrWhiteSpace(keyname))
        {
        return false;
        }

      return SensitiveFields.Contains(keyname, StringComparer.OrdinalIgnoreCase);
      }

    /// <summary>
    /// Keys whose values are masked in log output, such as GetLogEntry and the request header dump.
    /// </summary>
    public static System.Collections.ObjectModel.ReadOnlyCollection<string> SensitiveFields = new System.Collections.ObjectModel.ReadOnlyCollection<string>(
      new string[] { UserNameParam, PasswordParam, AuthIdParam, AdGuidKey, UpnKey, SamNameKey, AltNameKey }
      );
    }
  }
