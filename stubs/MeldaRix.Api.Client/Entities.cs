// Stand-in for the MeldaRix API client, written from its callers: the entity collections.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MeldaRix.Api.Client.Enums;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Requests;

namespace MeldaRix.Api.Client.Entities
{
    public class EntityBase
    {
        protected readonly IMeldaRixClient Client;
        public string Entity { get; }
        public EntityBase(IMeldaRixClient client, string entity) { Client = client; Entity = entity; }

        public Uri GetEntityUriFromId(string id) => new Uri(Client.BaseUri.ToString().TrimEnd('/') + "/" + Entity + "(" + id + ")");

        protected Query<T> Q<T>(object id = null, string action = null, string method = "GET", object body = null) where T : class
        {
            var q = new Query<T>(Client).From(Entity).Ids(id).Method(method, body);
            return action == null ? q : q.Action(action);
        }

        protected IQuery Q0(object id = null, string action = null, string method = "GET", object body = null) => Q<object>(id, action, method, body);
    }

    public class ItemsEntity : EntityBase
    {
        public ItemsEntity(IMeldaRixClient client) : base(client, "Items") { }
        public IQuery<Item> Get(Uri url, bool includeDeleted = false) => Q<Item>(url).QueryString("includeDeleted", includeDeleted);
        public IQuery<ODataFeed<Item>> GetChildren(Uri url, bool includeDeleted = false) => Q<ODataFeed<Item>>(url, "Children").QueryString("includeDeleted", includeDeleted);
        public Uri GetAlias(string alias) => GetEntityUriFromId(alias);
        public Uri GetAlias(ItemAlias alias) => GetEntityUriFromId(alias.ToString());
        public IQuery<Item> GetParent(Uri url) => Q<Item>(url, "Parent");
        public IQuery<ItemInfo> GetInfo(Uri url) => Q<ItemInfo>(url, "Info");
        public IQuery<ODataFeed<Item>> Stream(Uri url) => Q<ODataFeed<Item>>(url, "Stream");
        public IQuery<SearchResults> Search(string query, int maxResults = 50) => Q<SearchResults>(null, "Search").QueryString("query", query).QueryString("maxResults", maxResults);
        public IQuery<Item> Update(Uri url, Item item) => Q<Item>(url, null, "PATCH", item);
        public IQuery Delete(Uri url, bool singleversion = false) => new Query<object>(Client).From(Entity).Ids(url).Method("DELETE").QueryString("singleversion", singleversion) as IQuery;
        public IQuery BulkDelete(Uri url, IEnumerable<string> ids) => Q0(url, "DeleteMultiple", "POST", ids);
        public IQuery<Folder> CreateFolder(Uri parentUrl, Folder folder) => Q<Folder>(parentUrl, "Folder", "POST", folder);
        public IQuery<Item> Copy(Uri url, string targetid) => Q<Item>(url, "Copy", "POST").QueryString("targetid", targetid);
        public IStreamQuery Download(Uri url, bool redirect = true, bool includeAllVersions = false, bool includeDeleted = false)
        {
            var q = new StreamQuery(Client);
            q.From(Entity).Ids(url).Action("Download").QueryString("redirect", redirect).QueryString("includeAllVersions", includeAllVersions).QueryString("includeDeleted", includeDeleted);
            return q;
        }
        public IQuery CheckIn(Uri url, string message = null) => Q0(url, "CheckIn", "POST", message == null ? null : new { message });
        public IQuery CheckOut(Uri url) => Q0(url, "CheckOut", "POST");
        public IQuery DiscardCheckOut(Uri url) => Q0(url, "DiscardCheckOut", "POST");
        public IQuery<Redirection> WebAppLink(Uri url) => Q<Redirection>(url, "WebAppLink", "POST");
    }

    public class UsersEntity : EntityBase
    {
        public UsersEntity(IMeldaRixClient client) : base(client, "Users") { }
        public IQuery<User> Get(string id = null) => Q<User>(id);
        public IQuery<User> Create(User user, bool returnExisting = false, bool sendEmailIfUserExists = false, bool isNotifyConfigured = false, bool refererEmailList = false, bool addPersonal = false) =>
            Q<User>(null, null, "POST", user).QueryString("returnExisting", returnExisting).QueryString("sendEmailIfUserExists", sendEmailIfUserExists)
                .QueryString("isNotifyConfigured", isNotifyConfigured).QueryString("refererEmailList", refererEmailList).QueryString("addPersonal", addPersonal);
        public IQuery<AccountUser> CreateAccountUser(AccountUser accountUser, bool pushCreatorDefaultSettings = false, bool addshared = false, bool notify = false, bool canCreateRootFolders = false, bool isAdmin = false) =>
            Q<AccountUser>(null, "AccountUser", "POST", accountUser).QueryString("pushCreatorDefaultSettings", pushCreatorDefaultSettings).QueryString("addshared", addshared)
                .QueryString("notify", notify).QueryString("canCreateRootFolders", canCreateRootFolders).QueryString("isAdmin", isAdmin);
        public IQuery<AccountUser> UpdateAccountUser(string id, AccountUser accountUser) => Q<AccountUser>(id, "AccountUser", "PATCH", accountUser);
    }

    public class AccountsEntity : EntityBase
    {
        public AccountsEntity(IMeldaRixClient client) : base(client, "Accounts") { }
        public IQuery<Account> Get() => Q<Account>();
        public IQuery<AccountPreferences> GetPreferences() => Q<AccountPreferences>(null, "Preferences");
        public IQuery<ODataFeed<Contact>> GetClients() => Q<ODataFeed<Contact>>(null, "Clients");
        public IQuery<ODataFeed<Contact>> GetAddressBook(string type = "spa", string searchTerm = null) =>
            Q<ODataFeed<Contact>>(null, "AddressBook").QueryString("type", type).QueryString("searchTerm", searchTerm);
    }

    public class ActiveDirectoryEntity : EntityBase
    {
        public ActiveDirectoryEntity(IMeldaRixClient client) : base(client, "ActiveDirectory") { }
        public IQuery<ODataFeed<ActiveDirectoryUser>> GetEmployees() => Q<ODataFeed<ActiveDirectoryUser>>(null, "Employees");
        public IQuery<ODataFeed<ActiveDirectoryGroup>> GetGroups() => Q<ODataFeed<ActiveDirectoryGroup>>(null, "Groups");
        public IQuery<ActiveDirectoryUser> CreateUser(string id, ActiveDirectoryUser user) => Act<ActiveDirectoryUser>("Users", id, "POST", user);
        public IQuery<ActiveDirectoryUser> UpdateUser(string id, ActiveDirectoryUser user) => Act<ActiveDirectoryUser>("Users", id, "PATCH", user);
        public IQuery<ActiveDirectoryGroup> CreateGroup(string id, ActiveDirectoryGroup group) => Act<ActiveDirectoryGroup>("Groups", id, "POST", group);
        public IQuery<ActiveDirectoryGroup> UpdateGroup(string id, ActiveDirectoryGroup group) => Act<ActiveDirectoryGroup>("Groups", id, "PATCH", group);
        private IQuery<T> Act<T>(string action, string id, string method, object body) where T : class => Q<T>(null, null, method, body).Action(action, id);
    }

    public class GroupsEntity : EntityBase
    {
        public GroupsEntity(IMeldaRixClient client) : base(client, "Groups") { }
        public IQuery<Group> Get(Uri url) => Q<Group>(url);
        public IQuery<Group> Create(Group group) => Q<Group>(null, null, "POST", group);
        public IQuery<Group> Update(Uri url, Group group) => Q<Group>(url, null, "PATCH", group);
        public IQuery<ODataFeed<Contact>> GetContacts(Uri url) => Q<ODataFeed<Contact>>(url, "Contacts");
        public IQuery<ODataFeed<Contact>> CreateContacts(Uri url, IEnumerable<Contact> contacts) => Q<ODataFeed<Contact>>(url, "Contacts", "POST", contacts);
        public IQuery DeleteContacts(Uri url, IEnumerable<Contact> contacts) => Q<object>(url, "Contacts", "POST", contacts).SubAction("Remove");
    }

    public class PoliciesEntity : EntityBase
    {
        public PoliciesEntity(IMeldaRixClient client) : base(client, "Policies") { }
        public IQuery<ODataFeed<Policy>> Get() => Q<ODataFeed<Policy>>();
        public IQuery<Policy> Get(Uri url) => Q<Policy>(url);
    }

    public class SessionsEntity : EntityBase
    {
        public SessionsEntity(IMeldaRixClient client) : base(client, "Sessions") { }
        public IQuery<Session> Get() => Q<Session>();
        public IQuery Delete() => Q0(null, null, "DELETE");
    }

    public class AccessControlsEntity : EntityBase
    {
        public AccessControlsEntity(IMeldaRixClient client) : base(client, "AccessControls") { }
        public IQuery<ODataFeed<AccessControl>> GetByItem(Uri url) => ByItem<ODataFeed<AccessControl>>(url, "GET", null);
        public IQuery<AccessControl> CreateByItem(Uri url, AccessControl accessControl, bool recursive = false, bool sendDefaultNotification = false, string message = null) =>
            ByItem<AccessControl>(url, "POST", accessControl).QueryString("recursive", recursive).QueryString("sendDefaultNotification", sendDefaultNotification).QueryString("message", message);
        public IQuery<AccessControl> UpdateByItem(Uri url, AccessControl accessControl, bool recursive = false) =>
            ByItem<AccessControl>(url, "PATCH", accessControl).QueryString("recursive", recursive);
        public IQuery Delete(Uri url) => Q0(url, null, "DELETE");
        public IQuery NotifyUsers(Uri url, NotifyUsersParams parameters) => (IQuery)new Query<object>(Client).From("Items").Ids(url).Action("AccessControls").SubAction("NotifyUsers").Method("POST", parameters);
        private IQuery<T> ByItem<T>(Uri url, string method, object body) where T : class => new Query<T>(Client).From("Items").Ids(url).Action("AccessControls").Method(method, body);
    }

    public class SharesEntity : EntityBase
    {
        public SharesEntity(IMeldaRixClient client) : base(client, "Shares") { }
        public IQuery<Share> Create(Share share, bool notify = false, bool direct = false) => Q<Share>(null, null, "POST", share).QueryString("notify", notify).QueryString("direct", direct);
        public IQuery<Share> CreateRequest(ShareRequestParams parameters) => Q<Share>(null, "Request", "POST", parameters);
        public IQuery<Share> CreateSend(ShareSendParams parameters) => Q<Share>(null, "Send", "POST", parameters);
        public IQuery<ODataFeed<ShareAccessRight>> GetAccessRights(ShareActionType actionType) => Q<ODataFeed<ShareAccessRight>>(null, "AccessRights").QueryString("actionType", actionType);
    }

    public class FavoritesEntity : EntityBase
    {
        public FavoritesEntity(IMeldaRixClient client) : base(client, "Favorites") { }
        public IQuery<Favorite> CreateByUser(Uri userUrl, Favorite favorite) => new Query<Favorite>(Client).From("Users").Ids(userUrl).Action("Favorites").Method("POST", favorite);
        public IQuery Delete(Uri url) => Q0(url, null, "DELETE");
    }

    public class CapabilitiesEntity : EntityBase
    {
        public CapabilitiesEntity(IMeldaRixClient client) : base(client, "Capabilities") { }
        public IQuery<ODataFeed<Capability>> Get() => Q<ODataFeed<Capability>>();
    }

    public class EncryptedEmailsEntity : EntityBase
    {
        public EncryptedEmailsEntity(IMeldaRixClient client) : base(client, "EncryptedEmails") { }
        public IQuery<EncryptedEmail> Create(EncryptedEmailCreateParams parameters) => Q<EncryptedEmail>(null, null, "POST", parameters);
        public IQuery Send(Uri url, EncryptedEmailSendParams parameters) => Q0(url, "Send", "POST", parameters);
    }

    public class WorkflowsEntity : EntityBase
    {
        public WorkflowsEntity(IMeldaRixClient client) : base(client, "Workflows") { }
        public IQuery<Workflow> CreateApproval(Uri url, CreateWorkflowParams parameters) => Q<Workflow>(url, "Approval", "POST", parameters);
        public IQuery<Workflow> CreateFeedback(Uri url, CreateWorkflowParams parameters) => Q<Workflow>(url, "Feedback", "POST", parameters);
        public IQuery<ItemProtocolLink> GetLink(Uri url) => Q<ItemProtocolLink>(url, "Link");
        public IQuery<ODataFeed<Workflow>> GetInitiated() => Q<ODataFeed<Workflow>>(null, "Initiated");
        public IQuery<ODataFeed<Workflow>> GetShared() => Q<ODataFeed<Workflow>>(null, "Shared");
    }

    public class FileLockEntity : EntityBase
    {
        public FileLockEntity(IMeldaRixClient client) : base(client, "FileLock") { }
        public IQuery<FileLock> CreateByItem(Uri url, FileLock fileLock) => ByItem<FileLock>(url, null, "POST", fileLock);
        public IQuery DeleteByItem(Uri url, string lockId) => (IQuery)ByItem<object>(url, lockId, "DELETE", null);
        public IQuery Discard(Uri url, string lockId) => (IQuery)ByItem<object>(url, lockId, "POST", null).SubAction("Discard");
        private Query<T> ByItem<T>(Uri url, string lockId, string method, object body) where T : class =>
            new Query<T>(Client).From("Items").Ids(url).Action("FileLock", lockId).Method(method, body);
    }

    public class IntegrationsEntity : EntityBase
    {
        public IntegrationsEntity(IMeldaRixClient client) : base(client, "Integrations") { }
        public IQuery<ItemProtocolLink> Link(Uri url, string action, string streamId, string type) =>
            Q<ItemProtocolLink>(url, "Link").QueryString("action", action).QueryString("streamId", streamId).QueryString("type", type);
    }

    public class BelbeTixEntity : EntityBase
    {
        public BelbeTixEntity(IMeldaRixClient client) : base(client, "BelbeTix") { }
        public IQuery<ItemProtocolLink> SendForSignature(IEnumerable<string> ids) => Q<ItemProtocolLink>(null, "SendForSignature", "POST", ids);
    }
}
