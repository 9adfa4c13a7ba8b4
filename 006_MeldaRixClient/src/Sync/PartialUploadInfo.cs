/*
 * Holds an active upload's state together with a last-modified time as one immutable pair; the
 * constructor throws ArgumentNullException for a null state, so UploadState is never null once
 * built.
 */
namespace MeldaRix.Client.Sync
{
    using NullGuardEx;
    using MeldaRix.Api.Client.Transfers;
    using System;


    internal class PartialUploadInfo
    {
        public readonly ActiveUploadState UploadState;

        public readonly DateTime LastModified;

        public PartialUploadInfo([CheckNull] ActiveUploadState uploadState, DateTime lastModified)
        {
            if (uploadState == null)
            {
                throw new ArgumentNullException("uploadState", "[NullGuardEx] uploadState is null.");
            }

            this.UploadState = uploadState;
            this.LastModified = lastModified;
        }
    }
}
