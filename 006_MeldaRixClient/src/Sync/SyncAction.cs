/*
 * A flag set of sync steps. The values are distinct powers of two, so they combine bitwise; for
 * example, Move | Download is 4 + 16 = 20.
 */
namespace MeldaRix.Client.Sync
{
    using System;

    [Flags]
    public enum SyncAction
    {
        None = 0,

        InvalidState = 1,

        UpdateMetaData = 2,

        Move = 4,

        Delete = 8,

        Download = 16,

        CheckChildren = 32
    }
}
