/*
 * Turns a user-options object into the per-category policy map applied to users, and serializes
 * the same options to JSON or BSON. GetUserPolicies looks up the access policy through the data
 * service resolved from the service locator. Storage and file/folder policies are carried by id
 * only. Both writers emit the same five properties in the same order, so the two formats share one
 * shape. They differ on null options: the JSON writer writes a null value, while the BSON writer
 * throws.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core.Extensions;
using MeldaRix.Client.ViewModels;
using MeldaRix.Client.Windows.Umt.Core.Services;

namespace MeldaRix.Client.Windows.Umt.Core.Extensions
{
    public static class MeldaRixUserOptionsExtensions
    {
        /// <summary>
        /// Resolved from the service locator on each access, so the locator must be set up before
        /// GetUserPolicies meets an access policy id.
        /// </summary>
        static IMeldaRixDataService DataService
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IMeldaRixDataService>();
            }
        }

        /// <summary>
        /// Null options give an empty map, not an error. A category is added only when its id
        /// string is neither null nor empty. The result therefore holds zero to three entries, with
        /// each key at most once.
        /// </summary>
        public static Dictionary<PolicyCategory, UserPolicy> GetUserPolicies(this MeldaRixUserOptions options)
        {
            var dict = new Dictionary<PolicyCategory, UserPolicy>(3);

            if (options == null)
            {
                return dict;
            }

            if (!string.IsNullOrEmpty(options.UserAccessPolicy))
            {
                // Only the access policy is fetched in full. Its Policy object is whatever the
                // data service returns for the id.
                dict.Add(PolicyCategory.Access, new UserPolicy
                {
                    Id = options.UserAccessPolicy,
                    Active = true,
                    Policy = DataService.GetPolicy(options.UserAccessPolicy),
                    UserId = null
                });
            }

            if (!string.IsNullOrEmpty(options.StoragePolicy))
            {
                // Storage and file/folder entries get a bare Policy that holds only the id, and no
                // lookup is made for them.
                dict.Add(PolicyCategory.Storage, new UserPolicy
                {
                    Id = options.StoragePolicy,
                    Active = true,
                    Policy = new Policy
                    {
                        Id = options.StoragePolicy,
                    },
                    UserId = null
                });
            }

            if (!string.IsNullOrEmpty(options.FileAndFolderPolicy))
            {
                dict.Add(PolicyCategory.FileAndFolder, new UserPolicy
                {
                    Id = options.FileAndFolderPolicy,
                    Active = true,
                    Policy = new Policy
                    {
                        Id = options.FileAndFolderPolicy,
                    },
                    UserId = null
                });
            }

            return dict;
        }

        /// <summary>
        /// A null writer is a no-op. Null options become a JSON null, so the value still fills its
        /// property slot.
        /// </summary>
        public static void Write(this JsonWriter jw, MeldaRixUserOptions options)
        {
            if (jw == null) return;

            if (options == null)
            {
                jw.WriteNull();
                return;
            }

            jw.WriteStartObject();
            jw.WritePropertyName("NotifyOnCreate");
            jw.WriteValue(options.NotifyOnCreate);
            jw.WritePropertyName("CompanyNameDefault");
            // A missing default company name is written as an empty string, not null.
            jw.WriteValue(options.CompanyNameDefault ?? string.Empty);
            jw.WritePropertyName("UserAccessPolicy");
            jw.WriteValue(options.UserAccessPolicy);
            jw.WritePropertyName("StoragePolicy");
            jw.WriteValue(options.StoragePolicy);
            jw.WritePropertyName("FileAndFolderPolicy");
            if (options.FileAndFolderPolicy == null) jw.WriteNull();
            else jw.WriteValue(options.FileAndFolderPolicy);
            jw.WriteEndObject();
        }

        /// <summary>
        /// Unlike the JSON overload, null options throw here. That check comes before the writer
        /// check, so it throws even when the writer is null.
        /// </summary>
        public static void Write(this BsonWriter bw, MeldaRixUserOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            if (bw == null) return;

            bw.WriteStartObject();
            bw.WritePropertyName("NotifyOnCreate");
            bw.WriteValue(options.NotifyOnCreate);
            bw.WritePropertyName("CompanyNameDefault");
            bw.WriteValue(options.CompanyNameDefault ?? string.Empty);
            bw.WritePropertyName("UserAccessPolicy");
            bw.WriteValue(options.UserAccessPolicy);
            bw.WritePropertyName("StoragePolicy");
            bw.WriteValue(options.StoragePolicy);
            bw.WritePropertyName("FileAndFolderPolicy");
            if (options.FileAndFolderPolicy == null) bw.WriteNull();
            else bw.WriteValue(options.FileAndFolderPolicy);
            bw.WriteEndObject();
        }
    }
}
