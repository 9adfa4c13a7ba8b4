/*
 * Holds tuning values for the sync engine, defaulting to one thread, one concurrent transfer,
 * three retries and a 300-second (five-minute) retry cooldown, with automatic queue retry on.
 */
using System;

namespace MeldaRix.Client.Sync
{
    public class SyncConfig
    {
        public int NumberOfThreads { get; set; } = 1;

        public int MaxRetries { get; set; } = 3;

        public int RetryCooldownSeconds { get; set; } = 300;

        public bool AutoRetryQueue { get; set; } = true;

        public SyncConfig(int maxConcurrentTransfers = 1)
        {
            this.MaxConcurrentTransfers = maxConcurrentTransfers;
        }

        public int MaxConcurrentTransfers { get; set; }

        /// <summary>
        /// Alias that reads and writes MaxRetries.
        /// </summary>
        [Obsolete("Use MaxRetries instead")]
        public int MaxUploadRetries
        {
            get => this.MaxRetries;
            set => this.MaxRetries = value;
        }

        public static SyncConfig Default() => new SyncConfig(1);
    }
}
