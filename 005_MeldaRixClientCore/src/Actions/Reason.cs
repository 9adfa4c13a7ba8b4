/*
 * Flags enum of reasons an action is refused; each member above Allowed is a single bit, so
 * reasons combine, for example NoPermission | NoConnection = 4 | 8 = 12.
 */
using System;

namespace MeldaRix.Client.Core.Actions
{
    [Flags]
    public enum Reason
    {
        /// <summary>
        /// Being zero, Allowed means no bit is set; HasFlag(Allowed) returns true for any value.
        /// </summary>
        Allowed = 0,

        Unspecified = 1 << 0,

        NotLoaded = 1 << 1,

        NoPermission = 1 << 2,

        NoConnection = 1 << 3,

        NoCapability = 1 << 4,

        IsFileBox = 1 << 5,

        NoSelection = 1 << 6,

        SameSourceAndDestination = 1 << 7,

        DlpRestricted = 1 << 8,

        Virus = 1 << 9,

        RecursiveMove = 1 << 10,

        IsConnector = 1 << 11,

        IsCheckedOut = 1 << 12,

        Missing = 1 << 13,

        Parameters = 1 << 14,

        DenyItem = 1 << 15,

        DenyLocal = 1 << 16,

        DenyType = 1 << 17,

        Favorite = 1 << 18,

        CarefullyConsider = 1 << 19,
    }
}
