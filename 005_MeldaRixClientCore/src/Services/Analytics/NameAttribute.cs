/*
 * Turns an enum value into analytics text. Each set flag is replaced by the name in its field's
 * NameAttribute, or else by the matching piece of the default string. The pieces are joined with
 * "+", and values that are not enums return the default unchanged.
 */
using System;
using System.Linq;
using System.Reflection;

namespace MeldaRix.Client.Core.Services.Analytics
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class NameAttribute : Attribute
    {
        private readonly string name;
        public NameAttribute(string name)
        {
            this.name = name;
        }

        public static string ReadName(object value, string def)
        {
            var info = value.GetType().GetTypeInfo();
            if (info == null)
                return def;
            
            if (info.IsEnum)
            { // support for flags
                string ret = "";
                // enum value can have multiple flags, for each we have to obtain an attribute separetly
                var flags = value.ToString().Split(',').ToList();
                var defaults = def.Split(',');
                foreach (var x in info.DeclaredMembers)
                {
                    var member = x;
                    // The position found in the flag list also indexes defaults, so def must list
                    // names in the same order as value.ToString(), as NewSession does by passing
                    // connectionMode.ToString().
                    var index = flags.FindIndex(i => i.Trim() == member.Name);
                    if (index != -1)
                    {
                        var nameAttr = (NameAttribute)x.GetCustomAttributes(typeof(NameAttribute), false).FirstOrDefault();
                        var flagName = nameAttr == null ? defaults[index].Trim() : nameAttr.name;
                        // Output follows the order of DeclaredMembers, not the order in the enum
                        // text.
                        if (string.IsNullOrEmpty(ret))
                            ret = flagName;
                        else
                            ret += "+" + flagName;
                    }
                }
                // An empty string comes back when no member name matches, for example a value with
                // no named field whose text is just a number.
                return ret;
            }
            return def;
        }
    }
}
