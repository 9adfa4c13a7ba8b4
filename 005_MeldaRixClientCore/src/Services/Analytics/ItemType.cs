/*
 * Flags of item kinds that combine, e.g. File | Folder = 3.
 */
using System;

namespace MeldaRix.Client.Core.Services.Analytics
{
    [Flags]
    public enum ItemType
    {
        None = 0,
        File = 1,
        Folder = 2,
        Note = 4,
        Link = 8
    }
}
