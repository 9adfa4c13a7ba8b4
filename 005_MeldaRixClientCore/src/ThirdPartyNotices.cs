/*
 * Builds a single text of third-party notices from an embedded ThirdParty.txt resource in this
 * assembly and in two other client assemblies when they can be loaded. The list of types is built
 * once and cached. AggregateAll then writes each type's namespace and a separator, followed by
 * that type's notice text and another separator.
 */
#region using

using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

#endregion

namespace MeldaRix.Client.Core
{
  public static class ThirdPartyNotices
  {
    public const string Separator = "\n********************\n";
    private static List<System.Type> typeCache;

    private static IEnumerable<System.Type> GetIncludedTypes()
    {
      if (typeCache != null) return typeCache;

      typeCache = new List<System.Type>();
      typeCache.Add(typeof(ThirdPartyNotices));

		// With throwOnError set to false, an assembly that cannot be found yields null, and that
		// type is left out of the list.
		var servicesType = System.Type.GetType("MeldaRix.Client.Services.ThirdPartyNotices, MeldaRix.Client.Services", throwOnError: false);
      if (servicesType != null)
      {
        typeCache.Add(servicesType);
      }
      var uiType = System.Type.GetType("MeldaRix.Client.ThirdPartyNotices, MeldaRix.Client", throwOnError: false);
      if (uiType != null)
      {
        typeCache.Add(uiType);
      }
      return typeCache;
    }

    private static string GetResourceAsString(System.Type rootType, string name = "ThirdParty.txt")
    {
      try
      {
        // The resource name is the type's namespace plus the file name. If no such resource
        // exists, the stream is null, StreamReader throws, and the catch returns an empty string.
        using (var reader = new StreamReader(rootType.GetTypeInfo().Assembly.GetManifestResourceStream(rootType.Namespace + "." + name)))
        {
          return reader.ReadToEnd();
        }
      }
      catch
      {
        return "";
      }
    }

    public static StringBuilder AggregateAll()
    {
      var results = new StringBuilder();
      foreach (System.Type type in GetIncludedTypes())
      {
        results.Append(type.Namespace);
        results.Append(Separator);

        if (!string.IsNullOrEmpty(GetResourceAsString(type)))
        {
          results.Append(GetResourceAsString(type));
          results.Append(Separator);
        }

      }
      return results;
    }
  }
}
