#region using

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using NullGuardEx;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Exceptions;
using MeldaRix.Api.Client.Extensions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core.Messages;
using File = MeldaRix.Api.Client.Models.File;

#endregion

namespace MeldaRix.Client.Core
{
  /// <summary>
  /// Helpers shared by the client for telling connectors from MeldaRix items, reading ids out of
  /// item links, and checking names against each storage type's rules.
  /// </summary>
  public static class CoreUtils
  {
    /// <summary>
    /// SharePoint rejects a wider set than CIFS, including '~', '#', '%', '&amp;', '{' and '}'.
    /// </summary>
    public static readonly char[] InvalidSharePointCharacters = {'~', '#', '%', '&', '*', '{', '}', '\\', ':', '<', '>', '?', '/', '|', '"'};
    public static readonly char[] InvalidCIFSCharacters = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };
    /// <summary>
    /// Set forms of the arrays, used for per-character lookups when names are rewritten.
    /// </summary>
    public static readonly HashSet<char> InvalidSharePointCharacterSet = new HashSet<char>(InvalidSharePointCharacters);
    public static readonly HashSet<char> InvalidCIFSCharacterSet = new HashSet<char>(InvalidCIFSCharacters);
    private static readonly char[] DomainSlashSplit = {'\\', '/'};
    private static readonly char[] AtSplit = {'@'};

    /// <summary>
    /// A bare id counts as a connector group when it starts with "c-"; a link counts only when its
    /// provider is "sf" and the id inside Items(...) starts with "c-".
    /// </summary>
    public static bool IsConnectorGroup([CheckNullAttribute] this string id)
    {
      if (id == null) throw new ArgumentNullException("id", "[NullGuardEx] id is null.");

      if (id.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || id.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
      {
        var uri = new Uri(id);
        if ("sf".Equals(MeldaRixClient.GetProvider(uri), StringComparison.OrdinalIgnoreCase))
        {
          var parsedId = ParseIdFromUri(id);
          // A MeldaRix link with no Items(...) segment is not treated as a group.
          if (parsedId == null) return false;
          return parsedId.StartsWith("c-", StringComparison.OrdinalIgnoreCase);
        }
        return false;
      }

      return id.StartsWith("c-", StringComparison.OrdinalIgnoreCase);

    }

    /// <summary>
    /// For a symbolic link the id comes from its link target, not from the link item's own Id, so a
    /// link without Items(...) yields null.
    /// </summary>
    public static string ParseIdFromItem([CheckNullAttribute] this Item item)
    {
      if (item == null) throw new ArgumentNullException("item", "[NullGuardEx] item is null.");

      var id = item.Id;
      var symbolicLink = item as SymbolicLink;
      if (symbolicLink != null)
      {
        id = ParseIdFromUri(symbolicLink.Link.ToString());
      }
      return id;
    }

    public static string ParseIdFromUri([CheckNullAttribute] string uri)
    {
      if (uri == null) throw new ArgumentNullException("uri", "[NullGuardEx] uri is null.");

      if (!uri.StartsWith("https://", StringComparison.OrdinalIgnoreCase) && !uri.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
        return uri;

      var start = uri.IndexOf("Items(", StringComparison.OrdinalIgnoreCase);
      if (start == -1) return null;
      // Skips the six characters of "Items(" so the substring starts at the id itself.
      start += 6;
      var end = uri.IndexOf(')', start);
      if (end == -1) return null;

      return uri.Substring(start, end - start);
    }
   
    /// <summary>
    /// For a symbolic link folder the path is "folderId/targetId", e.g. "fo1/abc", unless the
    /// target id equals the child's id.
    /// </summary>
    internal static string GetPathOfItem(this Folder folder, Item child = null)
    {
      var sl = folder as SymbolicLink;
      if (sl != null)
      {
        string id = ParseIdFromUri(sl.Link.ToString());
        if (id != child?.Id)
        {
          // do not apply a symbolic id when it points at the same folder as it lives in
          // since a transform is being generated here, the child will be null (since it doesn't exist yet)
          return folder.Id + "/" + id;
        }
      }
      // Null folder gives null; a null child never matches a parsed id, so the symbolic path is
      // used then.
      return folder?.Id;
    }

    /// <summary>
    /// Picks the address requests for this item should go to: a redirecting folder with remote
    /// children uses the redirect, a symbolic link uses its link, everything else uses its own
    /// object uri.
    /// </summary>
    public static Uri GetEndpointUri(this ODataObject item)
    {
      if (item == null) return null;

      var folder = item as Folder;
      if (folder != null)
      {
        if (folder.HasRemoteChildren.GetValueOrDefault())
        {
          if (folder.Redirection?.Uri != null)
          {
            return folder.Redirection.Uri;
          }
        }
      }

      var symbolicLink = item as SymbolicLink;
      if (symbolicLink != null)
      {
        return symbolicLink.Link;
      }


      return item.GetObjectUri();
    }

    /// <summary>
    /// Returns true if item is from a connector provider
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    public static bool IsConnectorItem(this Item item)
    {
      var endpointUri = GetEndpointUri(item);
      if (endpointUri == null) return false;

      return IsConnectorItem(endpointUri);
    }

    /// <summary>
    /// Returns true if uri is a connector url
    /// </summary>
    /// <param name="uri"></param>
    /// <returns></returns>
    public static bool IsConnectorItem([CheckNullAttribute] this Uri uri)
    {
      if (uri == null) throw new ArgumentNullException("uri", "[NullGuardEx] uri is null.");
      // Relative uris carry no provider, so they are never connector items.
      if (!uri.IsAbsoluteUri) return false;

      var provider = MeldaRixClient.GetProvider(uri);
      if (provider == null) return false;
      // Any provider other than MeldaRix itself ("sf") or "proxyservice" is a connector.
      return !provider.Equals("sf", StringComparison.OrdinalIgnoreCase) && !provider.Equals("proxyservice", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns true if the uri supports folder sync operations
    /// </summary>
    /// <param name="uri"></param>
    /// <returns></returns>
    public static bool SupportsFolderSync([CheckNullAttribute] Uri uri)
    {
      if (uri == null) throw new ArgumentNullException("uri", "[NullGuardEx] uri is null.");

      // Both checks are needed: a MeldaRix link that points at a connector group has provider
      // "sf" and so passes the first test.
      return !IsConnectorItem(uri) && !IsConnectorGroup(uri.ToString());
    }

    public static bool SupportsFolderSync([CheckNullAttribute] this Folder folder)
    {
      if (folder == null) throw new ArgumentNullException("folder", "[NullGuardEx] folder is null.");

      // Symbolic links and folders without a url never sync.
      if (folder is SymbolicLink || folder.url == null) return false;
      return SupportsFolderSync(folder.url);
    }

    /// <summary>
    /// Returns the unescaped value of the first "root=" in the query, e.g.
    /// "?a=1&amp;root=x%2Fy&amp;b=2" gives "x/y". The match is a plain substring search, so a key
    /// merely ending in "root" also matches.
    /// </summary>
    public static string GetRootParam([CheckNullAttribute] Uri uri)
    {
      if (uri == null) throw new ArgumentNullException("uri", "[NullGuardEx] uri is null.");

      var start = uri.Query.IndexOf("root=", StringComparison.OrdinalIgnoreCase);
      if (start == -1) return null;
      var v = uri.Query.Substring(start + 5);

      var end = v.IndexOf("&", StringComparison.OrdinalIgnoreCase);
      if (end != -1)
      {
        v = v.Substring(0, end);
      }

      return Uri.UnescapeDataString(v);
    }

    public static bool IsMeldaRixProvider(ODataObject item)
    {
        var provider = GetProvider(item);
        return provider != null && provider.Equals("sf", StringComparison.OrdinalIgnoreCase);
    }

    public static bool IsMeldaRixProvider(this Uri uri)
    {
        if (uri == null) return false;
        if (!uri.IsAbsoluteUri) return false;

        var provider = MeldaRixClient.GetProvider(uri);
        if (provider == null) return false;
        return provider.Equals("sf", StringComparison.OrdinalIgnoreCase);
    }

    public static string GetProvider(this ODataObject item)
    {
      var endpointUri = GetEndpointUri(item);
      if (endpointUri == null) return null;

      return MeldaRixClient.GetProvider(endpointUri);
    }

  
    #region validate name
    /// <summary>
    /// Determines if the item name is valid for Name.
    /// </summary>
    /// <param name="itemName"></param>
    /// <returns></returns>
    private static bool IsValidSharePointName(string itemName)
    {
      // Sharepoint
      if (string.IsNullOrWhiteSpace(itemName)) return false;
      if (itemName.IndexOfAny(InvalidSharePointCharacters) > -1) return false;
      // SharePoint names may not start or end with a dot.
      if (itemName.StartsWith(".") || itemName.EndsWith(".")) return false;

      return true;
    }

    private static bool IsValidCIFSName(string itemName, bool isFolder)
    {
      // UNCSMB
      if (string.IsNullOrWhiteSpace(itemName)) return false;
      if (itemName.IndexOfAny(InvalidCIFSCharacters) > -1) return false;

      var nameWithoutExt = isFolder ? itemName : Path.GetFileNameWithoutExtension(itemName);
      // Names that are only dots are rejected: for files only the part before the extension is
      // checked, so ".txt" fails while "a." passes.
      if (nameWithoutExt.Replace(".", string.Empty).Length == 0) return false;

      return true;
    }

    /// <summary>
    /// Providers other than "sp" and "cifs" get the CIFS rules. GetProvider must return non-null
    /// here or ToLowerInvariant throws.
    /// </summary>
    public static bool IsValidName(string itemName, [CheckNullAttribute] Folder parentFolder, bool isFolder)
    {
      if (parentFolder == null) throw new ArgumentNullException("parentFolder", "[NullGuardEx] parentFolder is null.");
      if (parentFolder.url == null) throw new ArgumentNullException("parentFolder.url");


      switch (GetProvider(parentFolder).ToLowerInvariant())
      {
        case "sp":
          return IsValidSharePointName(itemName);
        case "cifs":
          return IsValidCIFSName(itemName, isFolder);
        default:
          // for now, make others match CIFS
          return IsValidCIFSName(itemName, isFolder);
      }
    }

    /// <summary>
    /// Returns the name unchanged when valid, otherwise replaces each invalid character with '_'.
    /// Leading or trailing dots and dot-only names are left as they are, so the result can still
    /// fail IsValidName.
    /// </summary>
    public static string EnsureValidName(string itemName, [CheckNullAttribute] Folder parentFolder)
    {
      if (parentFolder == null) throw new ArgumentNullException("parentFolder", "[NullGuardEx] parentFolder is null.");

      if (IsValidName(itemName, parentFolder, false)) return itemName;

      var chars = (GetProvider(parentFolder).ToLowerInvariant() == "sp") ? InvalidSharePointCharacterSet : InvalidCIFSCharacterSet;

      var results = itemName.ToCharArray();
      for (int i = 0; i < results.Length; i++)
      {
        if (chars.Contains(results[i])) results[i] = '_';
      }
      return new string(results);
    }

    /// <summary>
    /// returns the list of invalid characters for the odataObject
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    public static char[] GetInvalidCharactersForProvider([CheckNullAttribute] Item item)
    {
      if (item == null) throw new ArgumentNullException("item", "[NullGuardEx] item is null.");

      switch (MeldaRixClient.GetProvider(item.url).ToLowerInvariant())
      {
        case "sp":
          return InvalidSharePointCharacters;
        case "cifs":
          return InvalidCIFSCharacters;
        default:
          // for now, make others match CIFS
          return InvalidCIFSCharacters;
      }
    }
    #endregion

    #region CheckedOut
    private static Tuple<string, string> GetDomainUsername([CheckNullAttribute] string username)
    {
      if (username == null) throw new ArgumentNullException("username", "[NullGuardEx] username is null.");

      var result = username.Split(DomainSlashSplit, StringSplitOptions.RemoveEmptyEntries);
      if (result.Length == 2)
      {
        return new Tuple<string, string>(result[0], result[1]);
      }
      
      result = username.Split(AtSplit, StringSplitOptions.RemoveEmptyEntries);
      if (result.Length == 2)
      {
        return new Tuple<string, string>(result[1], result[0]);
      }

      return new Tuple<string, string>(null, username);
    }

    /// <summary>
    /// Determines if a user is checked out based on the url.  This method will inspect the user credentials, including users by the format of "principal user" to see if they match the user credentials
    /// </summary>
    /// <param name="lockedByUser">User to compare. Username must be populated and will use the url property to get the username</param>
    /// <param name="meldaRixClient">Client to compare against that holds the credentials</param>
    /// <returns>true if the user is checked out. Returns null if a CheckedOut by identity can not be determined by the URL</returns>
    public static bool? IsCheckedOutByCurrentUser([CheckNullAttribute] User lockedByUser, [CheckNullAttribute] IMeldaRixClient meldaRixClient)
    {
      if (lockedByUser == null) throw new ArgumentNullException("lockedByUser", "[NullGuardEx] lockedByUser is null.");
      if (meldaRixClient == null) throw new ArgumentNullException("meldaRixClient", "[NullGuardEx] meldaRixClient is null.");

      if (lockedByUser.url == null) return false;
      // Office 365 connectors cannot tell from the url who holds the lock, so the answer is
      // unknown (null).
      if (Providers.IsOffice365Connector(MeldaRixClient.GetProvider(lockedByUser.url))) return null;
      // Without stored credentials for that url the user cannot be matched, so the result is
      // false.
      if (!meldaRixClient.HasCredentials(lockedByUser.url)) return false;
      return IsCheckedOutByUser(lockedByUser, meldaRixClient.GetCredential(lockedByUser.url));
    }

    public static bool? IsCheckedOutByCurrentUser([CheckNullAttribute] File file, [CheckNullAttribute] IMeldaRixClient meldaRixClient, User currentUser)
    {
      if (file == null) throw new ArgumentNullException("file", "[NullGuardEx] file is null.");
      if (meldaRixClient == null) throw new ArgumentNullException("meldaRixClient", "[NullGuardEx] meldaRixClient is null.");

      // Without FileLockInfo only the LockedBy user can be compared, and any answer other than a
      // match is treated as unknown.
      if (file.LockedBy != null && file.FileLockInfo == null)
      {
        if (IsCheckedOutByCurrentUser(file.LockedBy, meldaRixClient) == true) return true;
        return null;
      }
      if (file.FileLockInfo?.Owner != null)
      {
        // currentUser is dereferenced here and must be non-null whenever the lock has an owner.
        return currentUser.Id == file.FileLockInfo.Owner.Id;
      }
      return false;
    }

    /// <summary>
    /// Determines if given a username and password, if they match the user credentials
    /// </summary>
    /// <param name="lockedByUser">User to compare. Username must be populated and will use the url property to get the username</param>
    /// <param name="credentials">User credentials to check</param>
    /// <returns></returns>
    public static bool IsCheckedOutByUser(User lockedByUser, NetworkCredential credentials)
    {
      if (lockedByUser?.url == null) return false;
      if (credentials == null) return false;

      Constraint.NotNull(() => lockedByUser.Username);
      Constraint.NotNull(() => credentials.UserName);

      var lockedby = GetDomainUsername(lockedByUser.Username);
      var check = GetDomainUsername(credentials.UserName);
      // A credential user name without a domain part takes the credential's Domain, so "bob" with
      // domain "CORP" matches a lock by "CORP\bob" or "bob@CORP".
      if (string.IsNullOrWhiteSpace(check.Item1))
      {
        check = new Tuple<string, string>(credentials.Domain, check.Item2);
      }

      // Domain and user must both match, ignoring case; two null domains count as equal.
      return string.Equals(lockedby.Item1, check.Item1, StringComparison.OrdinalIgnoreCase) && string.Equals(lockedby.Item2, check.Item2, StringComparison.OrdinalIgnoreCase);
    }
    #endregion

    #region Misc
    public static CredentialStatusMessage CreateCredentialStatusMessage(IMeldaRixClient client, User user, [CheckNullAttribute] Uri resourceUri, CredentialStatus status, Exception ex, string itemId = null)
    {
      if (resourceUri == null) throw new ArgumentNullException("resourceUri", "[NullGuardEx] resourceUri is null.");

      // Authenticate headers are copied only when the failure was a WebAuthenticationException;
      // otherwise the list is null.
      var webauth = ex as WebAuthenticationException;
      var headers = webauth?.WwwAuthenticateHeaders;
      var authHeaders = headers == null ? null : new ReadOnlyCollection<AuthenticationHeader>(headers.Select(i => new AuthenticationHeader(i.Scheme, i.Parameter)).ToList());
      var networkCredentials = client.GetCredential(resourceUri); 
      return new CredentialStatusMessage(resourceUri) { Credential = networkCredentials, Status = status, User = user, WwwAuthenticateHeaders = authHeaders, ItemId  = itemId };
    }
    #endregion
  }
}
