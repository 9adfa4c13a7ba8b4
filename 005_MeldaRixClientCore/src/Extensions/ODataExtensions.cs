using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net.Http;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Client;
using MeldaRix.Api.Client.Converters;
using MeldaRix.Api.Client.Services;
using Linq = System.Linq;
using MeldaRix.Api.Client.Exceptions;
using MeldaRix.Client.Core.AppModel;
using MeldaRix.Api.Client.Extensions;
using NullGuardEx;

namespace MeldaRix.Client.Core.Extensions
{
    using Models = MeldaRix.Api.Client.Models;
    /// <summary>
    /// A collection of helpful extension methods for MeldaRix OData objects.
    /// </summary>
    public static class ODataExtensions
    {
        #region MeldaRix Specific Model Extensions

        /// <summary>
        /// Converts the principal to a MeldaRix.Api.Client.Models.Contact.
        /// </summary>        
        /// <param name="principal">The Principal object.</param>
        /// <returns>A MeldaRix.Api.Client.Models.Contact.</returns>
        public static Models.Contact ToContact(this Models.Principal principal)
        {
            // Only groups and users are converted; any other Principal subtype, or a null
            // principal, yields null at the end.
            var group = principal as Models.Group;
            if (group != null)
            {
                // A group has no first or last name, so its Name is also put in FirstName, which
                // GetDisplayName then shows.
                return new Models.Contact()
                {
                    Domain = group.Domain,
                    Name = group.Name,
                    FirstName = group.Name,
                    Id = group.Id,
                    url = group.url,
                };
            }

            var user = principal as Models.User;
            if (user != null)
            {
                // Name falls back to FullName when the user has no Name.
                return new Models.Contact()
                {
                    Domain = user.Domain,
                    Email = user.Email,
                    FirstName = user.FirstName,
                    LastName = user.LastName,
                    Company = user.Company,
                    Name = user.Name ?? user.FullName,
                    Id = user.Id,
                    url = user.url,
                    IsConfirmed = user.IsConfirmed
                };
            }

            return null;
        }

        /// <summary>
        /// Copy from contact
        /// </summary>
        public static void CopyFromContact(this Models.Principal principal, Models.Contact contact)
        {
            // Both blocks run independently, and a principal that is neither Group nor User is
            // left unchanged. contact must not be null when the principal is a Group or User.
            var group = principal as Models.Group;
            if (group != null)
            {
                group.Domain = contact.Domain;
                group.Name = contact.Name;
                group.Id = contact.Id;
                group.url = contact.url;
            }

            var user = principal as Models.User;
            if (user != null)
            {
                user.Company = contact.Company;
                user.Domain = contact.Domain;
                user.Email = contact.Email;
                user.FirstName = contact.FirstName;
                user.LastName = contact.LastName;
                user.Name = contact.Name;
                user.Id = contact.Id;
                user.url = contact.url;
                user.IsConfirmed = contact.IsConfirmed;
            }
        }

        /// <summary>
        /// Converts a MeldaRix.Api.Client.Models.Contact to a MeldaRix.Api.Client.Models.User.
        /// </summary>
        /// <param name="contact">The MeldaRix.Api.Client.Models.Contact.</param>
        /// <returns>A MeldaRix.Api.Client.Models.User.</returns>
        public static Models.User ToUser(this Models.Contact contact)
        {
            // Only url, Id, Email, names and Company are carried over; Domain, Name and
            // IsConfirmed are not copied to the new User.
            if (contact == null) return null;

            return new Models.User()
            {
                url = contact.url,
                Id = contact.Id,
                Email = contact.Email,
                FirstName = contact.FirstName,
                LastName = contact.LastName,
                Company = contact.Company
            };
        }

        private static Type fileType;
        private static Type FileType
        {
            get
            {
                // The cache is refreshed while it still holds the base model type, so a derived
                // type the factory reports after the first lookup is still picked up. Once a
                // derived type is returned it is kept.
                if (fileType == null || fileType == typeof(Models.File))
                {
                    fileType = ODataFactory.GetInstance().FindModelType(typeof(Models.File));
                }
                return fileType;
            }
        }

        private static Type folderType;
        private static Type FolderType
        {
            get
            {
                // Same caching rule as FileType.
                if (folderType == null || folderType == typeof(Models.Folder))
                {
                    folderType = ODataFactory.GetInstance().FindModelType(typeof(Models.Folder));
                }
                return folderType;
            }
        }

        private static Type linkType;
        private static Type LinkType
        {
            get
            {
                // Same caching rule as FileType.
                if (linkType == null || linkType == typeof(Models.Link))
                {
                    linkType = ODataFactory.GetInstance().FindModelType(typeof(Models.Link));
                }
                return linkType;
            }
        }

        private static Type noteType;
        private static Type NoteType
        {
            get
            {
                // Same caching rule as FileType.
                if (noteType == null || noteType == typeof(Models.Note))
                {
                    noteType = ODataFactory.GetInstance().FindModelType(typeof(Models.Note));
                }
                return noteType;
            }
        }


        private static Type symbolicLinkType;
        private static Type SymbolicLinkType
        {
            get
            {
                // Same caching rule as FileType.
                if (symbolicLinkType == null || symbolicLinkType == typeof(Models.SymbolicLink))
                {
                    symbolicLinkType = ODataFactory.GetInstance().FindModelType(typeof(Models.SymbolicLink));
                }
                return symbolicLinkType;
            }
        }

        /// <summary>
        /// Gets the item that represents the search result.
        /// </summary>
        /// <param name="searchResult">The search result.</param>
        /// <returns>The models.Item that represents the search result.</returns>
        public static Models.Item GetItem([NotNull] this Models.SearchResult searchResult)
        {
            Models.Item item;
            // An ItemID starting with "fo" together with a non-empty Url yields a symbolic link.
            // ItemID must not be null, since StartsWith runs first.
            if (searchResult.ItemID.StartsWith("fo") && !String.IsNullOrEmpty(searchResult.Url))
            {
                item = (Models.SymbolicLink)Activator.CreateInstance(SymbolicLinkType);
                Uri uri;
                // A Url that is not absolute leaves uri null, which sets HasRemoteChildren to
                // false instead of throwing.
                Uri.TryCreate(searchResult.Url, UriKind.Absolute, out uri);
                ((Models.SymbolicLink)item).Link = uri;
                ((Models.SymbolicLink)item).HasRemoteChildren = uri != null;
            }
            else
            {
                // The factory is asked by the type's full name, e.g.
                // "MeldaRix.Api.Client.Models.Note" for an ItemType of "NOTE".
                item = (Models.Item)ODataFactory.GetInstance().Create(GetItemType(searchResult).ToString());
            }

            // The is-check also matches types derived from File.
            if (item is Models.File)
            {
                ((Models.File)item).Hash = searchResult.MD5;
                ((Models.File)item).VirusStatus = (Models.FileVirusStatus)searchResult.VirusStatus;
            }
            
            // Unlike TryCreate above, the Uri constructor throws UriFormatException when Url is
            // not a well-formed absolute URI.
            if (item is Models.Link && searchResult.Url != null)
            {
                ((Models.Link)item).Uri = new Uri(searchResult.Url);
            }

            item.Id = searchResult.ItemID;
            item.Name = searchResult.DisplayName;
            // Account and Creator are stubs carrying only an Id; their other fields stay default.
            item.Account = new Models.Account() { Id = searchResult.AccountID };
            item.Creator = new Models.User() { Id = searchResult.CreatorID };
            item.CreationDate = searchResult.CreationDate;
            item.CreatorFirstName = searchResult.CreatorFirstName;
            item.CreatorLastName = searchResult.CreatorLastName;
            item.CreatorNameShort = searchResult.CreatorName;
            
            

            // The parent is always created as a folder stub holding only Id and Name, whatever the
            // real parent type.
            item.Parent = (Models.Item)Activator.CreateInstance(FolderType);
            item.Parent.Id = searchResult.ParentID;
            item.Parent.Name = searchResult.ParentName;
            
            item.PreviewStatus = ((Models.PreviewStatus)searchResult.PreviewStatus).ToSafeEnum<Models.PreviewStatus>();
            
            item.FileName = searchResult.FileName;
            item.Description = searchResult.Details;
            item.StreamID = searchResult.StreamID;
            item.FileSizeBytes = searchResult.Size;

            return item;
        }

        /// <summary>
        /// Gets the item type that represents the search result.
        /// </summary>
        /// <param name="searchResult">The search result.</param>
        /// <returns></returns>
        public static Type GetItemType([CheckNull]this Models.SearchResult searchResult)
        {
            // A null search result throws ArgumentNullException; a null or unknown ItemType maps
            // to Models.Item rather than failing.
            if (searchResult == null) throw new ArgumentNullException("searchResult", "[NullGuardEx] searchResult is null.");

            if (searchResult.ItemType == null) return typeof(Models.Item);

            // Matching ignores case, e.g. "Folder" and "FOLDER" both map to Models.Folder.
            switch (searchResult.ItemType.ToLower())
            {
                case "note": return typeof(Models.Note);
                case "link": return typeof(Models.Link);
                case "file": return typeof(Models.File);
                case "folder": return typeof(Models.Folder);
                default: return typeof(Models.Item);
            }
        }

        /// <summary>
        /// Get the item info, file or folder.
        /// </summary>
        /// <param name="item">The item on which to grab the info.</param>
        /// <returns>The item info.</returns>
        public static Models.ItemInfo GetItemInfo(this Models.Item item)
        {
            // Only folders and files carry Info; links, notes, other items and a null item give
            // null.
            var folder = item as Models.Folder;
            if (folder != null)
                return folder.Info;
            
            var file = item as Models.File;
            if (file != null)
                return file.Info;

            return null;
        }

        /// <summary>
        /// Checks if the folder is the special allshared folder.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <returns>True if the folder is named allshared, otherwise false.</returns>
        public static bool IsAllShared(this Models.Item folder)
        {
            if (folder?.Id == null) return false;

            return folder.Id.Equals("allshared", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Checks if the item is the special file box folder.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>True if the folder is named box, otherwise false.</returns>
        public static bool IsFileBox(this Models.Item item)
        {
            // Unlike the other special-folder checks, this one also requires the item to be a
            // Folder.
            return item is Models.Folder &&
                item.Id != null && item.Id.Equals("box", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Checks if the item is the special favorites folder.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>True if the folder is named favorites, otherwise false.</returns>
        public static bool IsFavorites(this Models.Item item)
        {
            // The Id alone decides, whatever the item type.
            if (item?.Id == null) return false;

            return item.Id.Equals("favorites", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Checks if the item is the special share connect folder.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>True if the folder is named c-shareconnect, otherwise false.</returns>
        public static bool IsShareConnectGroup(this Models.Item item)
        {
            if (item?.Id == null) return false;

            return item.Id.Equals("c-shareconnect", StringComparison.OrdinalIgnoreCase);            
        }

        /// <summary>
        /// Creates a display name for contact.
        /// </summary>
        public static string GetDisplayName(this Models.Contact contact)
        {
            // This method can write FirstName and LastName back into the contact passed in.
            if (contact == null) return null;

            var displayName = (string)null;
                
            // Splitting happens only when Name is present and both first and last names are empty.
            if (contact.Name != null && String.IsNullOrEmpty(contact.FirstName) && String.IsNullOrEmpty(contact.LastName))
            {
                // add some names if first and last as empty, the contact passed in is a person with just Name

                // groups have id that start with g; there is no email for those, so just pass back the name
                if (contact.Id != null && contact.Id.StartsWith("g"))
                {
                    // The "g" prefix is matched case-sensitively, and the name is returned as is.
                    return contact.Name;
                }

                // Comma form: "Smith, John" gives LastName "Smith" and FirstName "John", shown as
                // "John Smith".
                if (contact.Name.IndexOf(',') > -1)
                {
                    // if comma found in the name, the last name comes before the comma
                    var names = contact.Name.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if(names.Length > 0)
                    {
                        // there is a last name, set it.
                        contact.LastName = names[0].Trim();
                        if (names.Length > 1)
                        {
                            // there is a first name, set it
                            contact.FirstName = names[1].Trim();
                        }
                    }
                }
                else if (contact.Name.IndexOf(' ') > -1)
                {
                    // no comma found, so the first name comes before the space
                    var names = contact.Name.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    // Space form: "John Smith" gives FirstName "John" and LastName "Smith". Only
                    // the first two tokens are used, so "Mary Ann Smith" gives LastName "Ann".
                    if (names.Length > 0)
                    {
                        // there is a first name, set it.
                        contact.FirstName = names[0].Trim();
                        if (names.Length > 1)
                        {
                            // there is a last name, set it
                            contact.LastName = names[1].Trim();
                        }
                    }
                }                    
            }

            // these names are taken from the contact passed in as api will populate them now            
            if (!String.IsNullOrWhiteSpace(contact.FirstName))
            {
                displayName = contact.FirstName;
            }

            if (!string.IsNullOrWhiteSpace(contact.LastName))
            {
                // displayName is still null when FirstName was blank, so LastName is used alone
                // without a leading space.
                displayName += string.IsNullOrWhiteSpace(displayName) ? contact.LastName : $" {contact.LastName}";
            }

            // A single-word Name with no comma or space sets neither field, so the result is the
            // Email, or null when Email is blank too.
            if (string.IsNullOrWhiteSpace(displayName) && !string.IsNullOrWhiteSpace(contact.Email))
            {
                displayName = contact.Email;
            }            

            return displayName;
        }

        /// <summary>
        /// Checks if two Models.FileLock objects are equivalent.
        /// </summary>
        /// <param name="val">First object to check</param>
        /// <param name="other">Second object to check; can be null</param>
        /// <returns>Returns true if equivalent, otherwise false.</returns>
        public static bool IsEqual(this Models.FileLock val, Models.FileLock other)
        {
            // Two nulls are equal through ReferenceEquals; a null on only one side is not.
            if (object.ReferenceEquals(val, other)) return true;

            if (val == null || other == null) return false;

            if (val.Equals(other)) return true;

            // Otherwise the lock ids must match ignoring case and the owners must match by the
            // Principal rules below; two null owners count as equal.
            if (val.LockId != null && other.LockId != null &&
                val.LockId.Equals(other.LockId, StringComparison.OrdinalIgnoreCase) &&
                IsEqual(val.Owner, other.Owner))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Checks if two Models.Principal objects are equivalent.
        /// </summary>
        /// <param name="val">First object to check</param>
        /// <param name="other">Second object to check; can be null</param>
        /// <returns>Returns true if equivalent, otherwise false.</returns>
        public static bool IsEqual(this Models.Principal val, Models.Principal other)
        {
            if (object.ReferenceEquals(val, other)) return true;

            if (val == null || other == null) return false;

            // Any one of the following is enough: Id ignoring case, Email with exact case, or
            // Domain and Username together ignoring case.
            if (val.Equals(other)) return true;
                        
            if (val.Id != null && other.Id != null && String.Equals(val.Id, other.Id, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (val.Email != null && other.Email != null && String.Equals(val.Email, other.Email))
            {
                return true;
            }

            if (val.Domain != null && other.Domain != null && val.Username != null && other.Username != null && 
                String.Equals(val.Domain, other.Domain, StringComparison.OrdinalIgnoreCase) && 
                String.Equals(val.Username, other.Username, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes all data that would indicate the file has been checked out.
        /// </summary>        
        public static void ClearCheckOutInfo(this Models.File file)
        {
            // Both fields are cleared; on an AppFile the flag is also reset, and its setter raises
            // PropertyChanged. A null file throws.
            file.LockedBy = null;
            file.FileLockInfo = null;
            var appFile = file as AppFile;
            if (appFile != null)
            {
                appFile.IsCheckedOutByCurrentUser = false;
            }
        }

        internal static bool IsEqualTo(this Models.ItemInfo a, Models.ItemInfo b)
        {
            // Each permission is read with null as false, so an unset flag equals an explicit
            // false. Two null infos are equal.
            if (a == null && b == null) return true;

            if (a == null || b == null) return false;

            if (a.CanAddFolder.GetValueOrDefault() == b.CanAddFolder.GetValueOrDefault() &&
                a.CanAddNode.GetValueOrDefault() == b.CanAddNode.GetValueOrDefault() &&
                a.CanView.GetValueOrDefault() == b.CanView.GetValueOrDefault() &&
                a.CanDownload.GetValueOrDefault() == b.CanDownload.GetValueOrDefault() &&
                a.CanUpload.GetValueOrDefault() == b.CanUpload.GetValueOrDefault() &&
                a.CanSend.GetValueOrDefault() == b.CanSend.GetValueOrDefault() &&
                a.CanDeleteCurrentItem.GetValueOrDefault() == b.CanDeleteCurrentItem.GetValueOrDefault() &&
                a.CanDeleteChildItems.GetValueOrDefault() == b.CanDeleteChildItems.GetValueOrDefault() &&
                a.CanManagePermissions.GetValueOrDefault() == b.CanManagePermissions.GetValueOrDefault() &&
                a.CanEditFolderOpts.GetValueOrDefault() == b.CanEditFolderOpts.GetValueOrDefault())
            {
                return true;
            }
            return false;
        }
        #endregion MeldaRix Specific Model Extensions
    }
}
