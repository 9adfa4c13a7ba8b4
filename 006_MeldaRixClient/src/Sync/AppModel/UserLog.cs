/*
 * Holds one log entry about a file: the action taken, the file's id and name, whether it
 * succeeded, and when.
 */
using System;
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.Sync.AppModel
{
    public class UserLog
    {
        public DeviceLogEntryAction Action { get; set; }

        public string FileId { get; set; }

        public string FileName { get; set; }

        public bool Success { get; set; }

        public DateTimeOffset Timestamp { get; set; }
    }
}
