/*
 * Defines two sets of nullable role and option flags and writes the user options as one object
 * through either a Json.NET JSON writer or a BSON writer. Both Write overloads emit the same
 * eleven properties in the same order: unset booleans are written as null and missing strings as
 * empty text. They differ on null input. The JSON overload skips a null writer and writes a JSON
 * null for null options, while the BSON overload throws for null options before it checks the
 * writer.
 */
using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Bson;

namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Each nullable flag has three states: true, false and unset (null).
    /// </summary>
    public sealed class OperatorRoles
    {
        public bool? Employee { get; set; }
        public bool? Admin { get; set; }
        public bool? AdminSSO { get; set; }
        public bool? CanSelectFolderZone { get; set; }
    }

    [Serializable]
    public sealed class MeldaRixUserOptions
    {
        public bool? AutoConfirm { get; set; }
        public bool? CanUseFileBox { get; set; }
        public bool? CanAdminSharedAddressBook { get; set; }
        public bool? AddToSharedAddressBook { get; set; }
        public bool? NotifyOnCreate { get; set; }
        public bool? CanCreateRootFolders { get; set; }
        public bool? CanManageUsers { get; set; }
        public bool? CanSeeMySettings { get; set; }
        public bool? CanSendDocsForESig { get; set; }
        public string CompanyNameDefault { get; set; }
        public string ZoneID { get; set; }
    }

    public static class UserOptionsExtensions
    {
        public static void Write(this JsonWriter jw, MeldaRixUserOptions options)
        {
            // A null writer makes this a silent no-op; nothing is written and no error is raised.
            if (jw == null)
            {
                return;
            }
            if (options == null)
            {
                // Null options become a single null value, so a property name written just before
                // this call still gets a value.
                jw.WriteNull();
                return;
            }

            jw.WriteStartObject();
            // WriteValue on a nullable bool writes null when the flag is unset, e.g. AutoConfirm =
            // null gives "AutoConfirm":null.
            jw.WritePropertyName("AutoConfirm");           jw.WriteValue(options.AutoConfirm);
            jw.WritePropertyName("CanUseFileBox");         jw.WriteValue(options.CanUseFileBox);
            jw.WritePropertyName("CanAdminSharedAddressBook"); jw.WriteValue(options.CanAdminSharedAddressBook);
            jw.WritePropertyName("AddToSharedAddressBook");    jw.WriteValue(options.AddToSharedAddressBook);
            jw.WritePropertyName("NotifyOnCreate");            jw.WriteValue(options.NotifyOnCreate);
            jw.WritePropertyName("CanCreateRootFolders");      jw.WriteValue(options.CanCreateRootFolders);
            jw.WritePropertyName("CanManageUsers");            jw.WriteValue(options.CanManageUsers);
            jw.WritePropertyName("CanSeeMySettings");          jw.WriteValue(options.CanSeeMySettings);
            jw.WritePropertyName("CanSendDocsForESig");        jw.WriteValue(options.CanSendDocsForESig);
            // Null strings are written as "", so a reader never sees null for these two
            // properties, unlike the boolean flags.
            jw.WritePropertyName("CompanyNameDefault");        jw.WriteValue(options.CompanyNameDefault ?? string.Empty);
            jw.WritePropertyName("ZoneID");                    jw.WriteValue(options.ZoneID ?? string.Empty);
            jw.WriteEndObject();
        }

        public static void Write(this BsonWriter bw, MeldaRixUserOptions options)
        {
            // This check runs before the writer check, so null options throw even when bw is null.
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }
            if (bw == null)
            {
                return;
            }

            // Property names and order mirror the JSON overload; keep both lists in step when
            // adding or renaming an option.
            bw.WriteStartObject();
            bw.WritePropertyName("AutoConfirm");           bw.WriteValue(options.AutoConfirm);
            bw.WritePropertyName("CanUseFileBox");         bw.WriteValue(options.CanUseFileBox);
            bw.WritePropertyName("CanAdminSharedAddressBook"); bw.WriteValue(options.CanAdminSharedAddressBook);
            bw.WritePropertyName("AddToSharedAddressBook");    bw.WriteValue(options.AddToSharedAddressBook);
            bw.WritePropertyName("NotifyOnCreate");            bw.WriteValue(options.NotifyOnCreate);
            bw.WritePropertyName("CanCreateRootFolders");      bw.WriteValue(options.CanCreateRootFolders);
            bw.WritePropertyName("CanManageUsers");            bw.WriteValue(options.CanManageUsers);
            bw.WritePropertyName("CanSeeMySettings");          bw.WriteValue(options.CanSeeMySettings);
            bw.WritePropertyName("CanSendDocsForESig");        bw.WriteValue(options.CanSendDocsForESig);
            bw.WritePropertyName("CompanyNameDefault");        bw.WriteValue(options.CompanyNameDefault ?? string.Empty);
            bw.WritePropertyName("ZoneID");                    bw.WriteValue(options.ZoneID ?? string.Empty);
            bw.WriteEndObject();
        }
    }
}
