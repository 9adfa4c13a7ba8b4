/*
 * Picks an icon identifier for an API object by its runtime type. GetIconId unwraps favorites,
 * fills the two shared lookup tables on first use, then returns fixed icons for notes, links and
 * favorite folders. It looks files up by lowercase extension in FileTypeMap and hands folders to
 * GetIconForFolder. That method tries the bundle type, SpecialIds by folder id, the home-folder
 * flag, ShareConnect drive prefixes and, for symbolic links, a "c-" plus provider key, falling
 * back to the plain folder icon. Anything unmatched, including null, yields Unknown.
 */
using System;
using System.Collections.Generic;

using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Extensions;
using MeldaRix.Client.Core.Extensions;

namespace MeldaRix.Client.Core
{
    /// <summary>
    /// Maps of Item types and extensions to icons
    /// </summary>
    public static class ItemIconMap
    {
        /// <summary>
        /// Map of Folder uris to more specific Icons.
        /// </summary>
        public static Dictionary<string, ItemIconId> SpecialIds { get; private set; }

        /// <summary>
        /// Keyed by extension without the leading dot, in lowercase. The dictionary uses the
        /// default case-sensitive comparer, so GetIconId lowercases before lookup and any new key
        /// must be lowercase too. It stays null until the first GetIconId call with a non-null
        /// object.
        /// </summary>
        public static Dictionary<string, ItemIconId> FileTypeMap { get; private set; }
        
        /// <summary>
        /// Each table is built only while it is still null, so later calls cost two null checks and
        /// reuse the same instances. Only GetIconId calls this. GetIconForFolder reads SpecialIds
        /// without loading it, so it depends on being reached through GetIconId.
        /// </summary>
        private static void LoadExtensionMaps()
        {
            if (SpecialIds == null)
            {
                // Holds two key shapes: bare folder ids such as "favorites", matched against the
                // lowercased folder id, and "c-" plus a provider code, matched for symbolic links.
                // For example, Providers.Box gives "c-box", which is distinct from the "box" id
                // entry. The "c-" keys can also match a folder whose id equals them at the first
                // lookup. A duplicate key in this initializer throws ArgumentException when the
                // table is first built, so every key must stay unique.
                SpecialIds = new Dictionary<string, ItemIconId>
                {
                    {"favorites", ItemIconId.Favorites},
                    {"box", ItemIconId.FileBox},
                    {"allshared", ItemIconId.AllShared},

                    {"c-pcc", ItemIconId.PersonalCloud},
                    {"c-o365", ItemIconId.Office365},
                    {"c-" + Providers.ShareConnect, ItemIconId.ShareConnect},
                    {"c-" + Providers.NetworkShares, ItemIconId.NetworkShares},
                    {"c-" + Providers.SharePoint, ItemIconId.SharePoint},
                    {"c-" + Providers.Dropbox, ItemIconId.Dropbox},
                    {"c-" + Providers.Box, ItemIconId.Box},
                    {"c-" + Providers.GoogleDrive, ItemIconId.GoogleDrive},
                    {"c-" + Providers.OneDrive, ItemIconId.OneDrive},
                    {"c-" + Providers.SharePoint365, ItemIconId.SharePoint365},
                    {"c-" + Providers.OneDriveBusiness365, ItemIconId.OneDriveBusiness365},
                    {"c-" + Providers.Documentum, ItemIconId.Documentum},
                };
            }            
            
            if (FileTypeMap == null)
            {
                // Many extensions share one icon, but each extension has exactly one entry. Moving
                // an extension to another icon means editing that entry, and adding one that
                // already exists throws when the table is built.
                FileTypeMap = new Dictionary<string, ItemIconId>()
                {
                    // Adobe Illustrator
                    { "ai" ,  ItemIconId.AdobeIllustrator },
                    { "acb" , ItemIconId.AdobeIllustrator },
                    { "aia" , ItemIconId.AdobeIllustrator },
                    { "aip" , ItemIconId.AdobeIllustrator },
                    { "ait" , ItemIconId.AdobeIllustrator },
                    { "art" , ItemIconId.AdobeIllustrator },
                    { "cef" , ItemIconId.AdobeIllustrator },
                    { "fmod", ItemIconId.AdobeIllustrator },
                    { "irs" , ItemIconId.AdobeIllustrator },
                    { "psid", ItemIconId.AdobeIllustrator },
                    { "pwl" , ItemIconId.AdobeIllustrator },
                    { "sbx" , ItemIconId.AdobeIllustrator },
                    { "air" , ItemIconId.AdobeAir },

                    // Audio
                    { "aif",  ItemIconId.Audio },
                    { "iff",  ItemIconId.Audio },
                    { "m3u",  ItemIconId.Audio },
                    { "m4a",  ItemIconId.Audio },
                    { "mid",  ItemIconId.Audio },
                    { "mp3",  ItemIconId.Audio },
                    { "mpa",  ItemIconId.Audio },
                    { "ra",   ItemIconId.Audio },
                    { "wav",  ItemIconId.Audio },
                    { "ogg",  ItemIconId.Audio },
                    
                    // Code
                    { "aspx", ItemIconId.Code },
                    { "asp",  ItemIconId.Code },
                    { "htm",  ItemIconId.Code },
                    { "html", ItemIconId.Code },
                    { "css",  ItemIconId.Code },
                    { "java", ItemIconId.Code },
                    { "js",   ItemIconId.Code },
                    { "c",    ItemIconId.Code },
                    { "cpp",  ItemIconId.Code },
                    { "cs",   ItemIconId.Code },
                    { "bat",  ItemIconId.Code },
                    { "xml",  ItemIconId.Code },
                    
                    // Eps
                    { "eps",  ItemIconId.Eps },

                    // Excel
                    { "xls",  ItemIconId.Excel },
                    { "xla",  ItemIconId.Excel },
                    { "xlb",  ItemIconId.Excel },
                    { "xlc",  ItemIconId.Excel },
                    { "xld",  ItemIconId.Excel },
                    { "xlk",  ItemIconId.Excel },
                    { "xll",  ItemIconId.Excel },
                    { "xlm",  ItemIconId.Excel },
                    { "xlt",  ItemIconId.Excel },
                    { "xlv",  ItemIconId.Excel },
                    { "xlw",  ItemIconId.Excel },
                    { "xlsx", ItemIconId.Excel },
                    { "xlsm", ItemIconId.Excel },
                    { "xlsb", ItemIconId.Excel },
                    { "xltm", ItemIconId.Excel },
                    { "xlam", ItemIconId.Excel },
                    
                    // Flash
                    { "fla",  ItemIconId.Flash },
                    { "flv",  ItemIconId.Flash },
                    { "swf",  ItemIconId.Flash },
                    { "actionscript", ItemIconId.Flash },
                    { "as",   ItemIconId.Flash },
                    { "asc",  ItemIconId.Flash },
                    { "aso",  ItemIconId.Flash },
                    { "asr",  ItemIconId.Flash },
                    { "f4a",  ItemIconId.Flash },
                    { "f4b",  ItemIconId.Flash },
                    { "f4p",  ItemIconId.Flash },
                    { "f4v",  ItemIconId.Flash },
                    { "fhs",  ItemIconId.Flash },
                    { "fl",   ItemIconId.Flash },
                    { "flp",  ItemIconId.Flash },
                    { "fls",  ItemIconId.Flash },
                    { "fxg",  ItemIconId.Flash },
                    { "lmv",  ItemIconId.Flash },
                    { "sbl",  ItemIconId.Flash },
                    { "sol",  ItemIconId.Flash },
                    { "spa",  ItemIconId.Flash },
                    { "swc",  ItemIconId.Flash },
                    { "swd",  ItemIconId.Flash },
                    { "swt",  ItemIconId.Flash },
                    { "swz",  ItemIconId.Flash },
                    { "xfl",  ItemIconId.Flash },
                    
                    // InDesign
                    { "ind",  ItemIconId.AdobeIndesign },
                    { "indd", ItemIconId.AdobeIndesign },
                    { "apin", ItemIconId.AdobeIndesign },
                    { "apln", ItemIconId.AdobeIndesign },
                    { "idlk", ItemIconId.AdobeIndesign },
                    { "indb", ItemIconId.AdobeIndesign },
                    { "indesignplugin", ItemIconId.AdobeIndesign },
                    { "indl", ItemIconId.AdobeIndesign },
                    { "indp", ItemIconId.AdobeIndesign },
                    { "indt", ItemIconId.AdobeIndesign },
                    { "inix", ItemIconId.AdobeIndesign },
                    { "inlk", ItemIconId.AdobeIndesign },
                    { "inms", ItemIconId.AdobeIndesign },
                    { "pln",  ItemIconId.AdobeIndesign },
                    { "smwt", ItemIconId.AdobeIndesign },

                    // Key
                    { "key",  ItemIconId.Key },
                    
                    // Mdb
                    { "mdb",  ItemIconId.Mdb },
                    
                    // Movie
                    { "3g2",  ItemIconId.Movie },
                    { "3gp",  ItemIconId.Movie },
                    { "asf",  ItemIconId.Movie },
                    { "asx",  ItemIconId.Movie },
                    { "avi",  ItemIconId.Movie },
                    { "mov",  ItemIconId.Movie },
                    { "m4v",  ItemIconId.Movie },
                    { "mp4",  ItemIconId.Movie },
                    { "mpg",  ItemIconId.Movie },
                    { "rm",   ItemIconId.Movie },
                    { "srt",  ItemIconId.Movie },
                    { "vob",  ItemIconId.Movie },
                    { "wmv",  ItemIconId.Movie },

                    // Mpp
                    { "mpp",  ItemIconId.Mpp },

                    // Numbers
                    { "numbers",  ItemIconId.Numbers },
                    
                    // Nwc
                    { "nwc",  ItemIconId.Nwc },
                    
                    // Nwd
                    { "nwd",  ItemIconId.Nwd },
                    
                    // Nwf
                    { "nwf",  ItemIconId.Nwf },
                    
                    // Pages
                    { "pages",  ItemIconId.Pages },
                    
                    // Pdf
                    { "pdf",  ItemIconId.Pdf },

                    // Picture
                    { "dds",        ItemIconId.Picture },
                    { "pspimage",   ItemIconId.Picture },
                    { "tga",        ItemIconId.Picture },
                    { "thm",        ItemIconId.Picture },
                    { "tif",        ItemIconId.Picture },
                    { "tiff",       ItemIconId.Picture },
                    { "yuv",        ItemIconId.Picture },
                       
                    { "png",        ItemIconId.Picture },
                    { "bmp",        ItemIconId.Picture },
                    { "jpeg",       ItemIconId.Picture },
                    { "jpg",        ItemIconId.Picture },
                    { "gif",        ItemIconId.Picture },
                    { "raw",        ItemIconId.Picture },
                    { "pdn",        ItemIconId.Picture },
                    { "svg",        ItemIconId.Picture },

                    // PowerPoint
                    { "pptx", ItemIconId.PowerPoint },
                    { "pptm", ItemIconId.PowerPoint },
                    { "ppt",  ItemIconId.PowerPoint },
                    { "potx", ItemIconId.PowerPoint },
                    { "potm", ItemIconId.PowerPoint },
                    { "pot",  ItemIconId.PowerPoint },
                    { "pps",  ItemIconId.PowerPoint },
                    { "ppsx", ItemIconId.PowerPoint },
                    { "ppsm", ItemIconId.PowerPoint },
                    { "ppam", ItemIconId.PowerPoint },
                    { "ppa",  ItemIconId.PowerPoint },

                    //Adobe Photoshop
                    { "abr", ItemIconId.AdobePhotoshop },
                    { "csh" , ItemIconId.AdobePhotoshop },
                    { "ps", ItemIconId.AdobePhotoshop },
                    { "psb", ItemIconId.AdobePhotoshop },
                    { "psd", ItemIconId.AdobePhotoshop },
                    { "u3d", ItemIconId.AdobePhotoshop },

                    // Publisher
                    { "pub",  ItemIconId.Publisher },

                    // Qbb
                    { "qbb",  ItemIconId.Qbb },
                    
                    // Qbw
                    { "qdf",  ItemIconId.Qbw },
                    { "qel",  ItemIconId.Qbw },
                    { "qph",  ItemIconId.Qbw },
                    { "idx",  ItemIconId.Qbw },
                    { "qsd",  ItemIconId.Qbw },
                    { "qmd",  ItemIconId.Qbw },
                    { "qmt",  ItemIconId.Qbw },
                    { "qst",  ItemIconId.Qbw },
                    { "qdi",  ItemIconId.Qbw },
                    { "qnx",  ItemIconId.Qbw },
                    { "qch",  ItemIconId.Qbw },
                    { "qix",  ItemIconId.Qbw },
                    { "qml",  ItemIconId.Qbw },

                    // Rvt
                    { "rvt",  ItemIconId.Rvt },

                    // Txt
                    { "txt",  ItemIconId.Txt },

                    // Url
                    { "url",  ItemIconId.Link },
                    
                    // Vsd
                    { "vsd",  ItemIconId.Vsd },
                    { "vsdx", ItemIconId.Vsd },
                    { "vsdm", ItemIconId.Vsd },

                    // Word
                    { "doc",  ItemIconId.Word },
                    { "docm", ItemIconId.Word },
                    { "docx", ItemIconId.Word },
                    { "dot",  ItemIconId.Word },
                    { "dotm", ItemIconId.Word },
                    { "dotx", ItemIconId.Word },

                    // Zip
                    { "zip",  ItemIconId.Zip },
                    { "7z",   ItemIconId.Zip },
                    { "rar",  ItemIconId.Zip },

                    // Drawing
                    { "dwg",  ItemIconId.Dwg },
                };
            }
        }    

        /// <summary>
        /// Type tests run in the order below and the first match wins, so an object matching
        /// several of them gets the earliest icon.
        /// </summary>
        public static ItemIconId GetIconId(ODataObject obj)
        {
            // A favorite is shown with its target's icon, so it is swapped for its Item before any
            // other test. A favorite with no Item then falls into the null case.
            if (obj is Favorite)
            {
                obj = ((Favorite)obj).Item;
            }

            if (obj == null)
            {
                return ItemIconId.Unknown;
            }

            // Loaded after the null check, so a null object returns without building the tables.
            LoadExtensionMaps();

            if (obj is Note)
            {
                return ItemIconId.Note;
            }

            if (obj is Link)
            {
                return ItemIconId.Link;
            }

            if (obj is FavoriteFolder)
            {
                return ItemIconId.Folder;
            }            
            
            if (obj is File)
            {
                var file = (File)obj;
                // For "Report.PDF" the extension is ".PDF", trimmed to "PDF" and lowered to "pdf",
                // giving Pdf. A name with no extension gives "", and "a.tar.gz" gives only "gz".
                // Neither is in the table, so both end as Unknown.
                var ext = System.IO.Path.GetExtension(file.FileName).Trim('.').ToLower();
                
                ItemIconId id;

                // Unlisted extensions return Unknown, the same value as an unrecognised object
                // type.
                if (!FileTypeMap.TryGetValue(ext, out id))
                {
                    return ItemIconId.Unknown;
                }

                return id;
            }            
            
            if (obj is Folder)
            {
                return GetIconForFolder((Folder)obj);
            }

            return ItemIconId.Unknown;
        }
        
        /// <summary>
        /// Each check returns on its first hit, so a document bundle wins over a special id, and a
        /// ShareConnect drive wins over the symbolic-link lookup. Reordering the checks changes
        /// which icon such folders get.
        /// </summary>
        static ItemIconId GetIconForFolder(Folder folder)
        {            
            // The null-conditional makes a folder with no Bundle compare null against
            // DocumentBundle. That comparison is false, so the folder moves on to the next check.
            if (folder.Bundle?.BundleType == BundleType.DocumentBundle)
            {
                return ItemIconId.RequestList;
            }
            
            ItemIconId id;

            // Ids are lowered before lookup, so "Favorites" and "favorites" both map to Favorites.
            // folder.Id must not be null here, since ToLower is called on it directly.
            if (SpecialIds.TryGetValue(folder.Id.ToLower(), out id))
            {
                return id;
            }

            // A missing ItemInfo is replaced by a new default one, so the flag can be read without
            // a null check. Comparing with true means only an explicit true selects the home icon.
            if ((folder.GetItemInfo() ?? new ItemInfo()).IsMyHomeFolder == true)
            {
                return ItemIconId.MyFilesAndFolders;
            }


            // Get Provider
            var provider = (CoreUtils.GetProvider(folder) ?? "").ToLower();

            // Only ShareConnect folders whose id starts with "fohPC" or "fohMAC", in any case, get
            // drive icons. Other ShareConnect folders continue to the later checks.
            if (string.Equals(provider, Providers.ShareConnect, StringComparison.OrdinalIgnoreCase))
            {
                if (folder.Id.StartsWith("fohPC", StringComparison.OrdinalIgnoreCase))
                {
                    return ItemIconId.WindowsDrive;
                }

                if (folder.Id.StartsWith("fohMAC", StringComparison.OrdinalIgnoreCase))
                {
                    return ItemIconId.MacDrive;
                }
            }

            // Symbolic Links
            if (folder is SymbolicLink)
            {
                // For a link whose provider is "dropbox", the key is "c-dropbox" and the icon is
                // Dropbox. Provider "sf" gives "c-sf", which is absent, so the link falls back to
                // the folder icon. Folders that are not symbolic links skip this provider lookup.
                var specialIdKey = "c-" + provider;

                if (SpecialIds.TryGetValue(specialIdKey, out id))
                {
                    return id;
                }
            }

            return ItemIconId.Folder;
        }
    }
}
