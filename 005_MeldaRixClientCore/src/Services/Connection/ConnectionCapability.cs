/*
 * Flags of what a connection permits; no member is zero, so an empty set has no name, e.g. reads
 * plus downloads give 2 | 8 = 10.
 */
using System;

namespace MeldaRix.Client.Core.Services.Connection
{
    [Flags]
    public enum ConnectionCapability
    {
        ExecuteBackgroundRequests = (1 << 0),
        ExecuteReadRequests = (1 << 1),
        ExecuteModifyRequests = (1 << 2),
        FileDownloadRequests = (1 << 3),
        FileUploadRequests = (1 << 4),
        Transfers = (1 << 5),
        Offline = (1 << 6),
        SendEncryptedEmail = (1 << 7)
    }
}
