/*
 * Exposes a .NET download stream to COM callers through IStream and reports transfer progress
 * through events. Read pulls bytes from the inner stream and keeps a running total. It raises a
 * started event on the first call, a progress event for each non-empty read and a completion event
 * when a read returns zero bytes. If a read throws, it raises a failure event and rethrows. Stat
 * reports the size from the File model, Seek only reports the running total, and the other IStream
 * members throw NotSupportedException.
 */
using NullGuardEx;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Sync;
using File = MeldaRix.Api.Client.Models.File;

namespace MeldaRix.Client.Windows.WPF.DragDrop
{
    [ComVisible(true)]
    public class ItemStreamWrapper : IItemStreamWrapper, IStream, IDisposable
    {
        #region Constants

        /// <summary>
        /// When this bit is set in grfStatFlag, Stat leaves pwcsName unset.
        /// </summary>
        private const uint STATFLAG_NONAME = 0x1;

        #endregion

        #region Fields

        /// <summary>
        /// Set by the first Read so that OnDownloadStarted fires once per instance; nothing resets
        /// it.
        /// </summary>
        private bool downloadStarted;

        #endregion


        #region Events

        public event EventHandler<ExternalDownloadFailedEventArgs> DownloadFailed;
        public event EventHandler<ExternalDownloadStatusEventArgs> DownloadStatusChanged;
        #endregion


        #region Constructors

        public ItemStreamWrapper([CheckNullAttribute]Stream streamIn, File fileIn)
        {
            // Only the stream is checked here; Stat and GetFileSize read members of File.
            if (streamIn == null)
            {
                throw new ArgumentNullException(nameof(streamIn), "[NullGuardEx] " + nameof(streamIn) + " is null.");
            }

            InnerStream = streamIn;
            File = fileIn;
        }

        /// <summary>
        /// Calls Dispose(false), which touches no managed object, so the inner stream is released
        /// only through an explicit Dispose.
        /// </summary>
        ~ItemStreamWrapper()
        {
            Dispose(false);
        }

        #endregion

        #region Properties

        protected Stream InnerStream { get; }

        public File File { get; }

        /// <summary>
        /// Sum of the byte counts returned by Read. Seek reports it as the position, and the
        /// progress and completion events report it as the bytes transferred.
        /// </summary>
        protected long TotalBytesRead { get; set; }

        #endregion

        #region IStream

        /// <summary>
        /// Fills pv from offset 0 with up to cb bytes. pcbRead may be a null pointer, in which case
        /// the count is not written back.
        /// </summary>
        public virtual void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            if (!InnerStream.CanRead)
            {
                throw new NotSupportedException("Read not supported by download stream.");
            }

            // Only fire the download started event once
            if (!downloadStarted)
            {
                downloadStarted = true;

                // Fire start event
                OnDownloadStarted();
            }

            // Read failures are raised through DownloadFailed and then thrown back to the
            // COM caller.
            try
            {
                // Read from the stream instance
                int bytesRead = InnerStream.Read(pv, 0, cb);

                // A null pointer means the caller does not want the count.
                if (pcbRead != IntPtr.Zero)
                {
                    // Indicate number of bytes read from the stream
                    Marshal.WriteInt32(pcbRead, bytesRead);
                }

                // Update total count
                TotalBytesRead += bytesRead;

                // A zero-byte read counts as end of stream. For a 10-byte file read in chunks of
                // 8, the calls report progress at 8, progress at 10, then completion at 10. Each
                // further zero-byte read fires completion again.
                if (bytesRead == 0)
                {
                    // Fire download end event
                    OnDownloadComplete();
                }
                else
                {
                    // Fire progress event
                    OnDownloadProgress();
                }
            }
            catch (Exception ex)
            {
                // Fire download failed event
                OnDownloadFailed(ex);
                // Rethrowing keeps the original stack trace, and COM interop turns the exception
                // into a failing HRESULT for the caller.
                throw;
            }
        }

        /// <summary>
        /// dlibMove and dwOrigin have no effect: the position never moves, and only TotalBytesRead
        /// is written back.
        /// </summary>
        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
        {
            if (plibNewPosition != IntPtr.Zero)
            {
                // Write the current position to the position pointer
                Marshal.WriteInt64(plibNewPosition, TotalBytesRead);
            }
        }

        public void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            throw new NotSupportedException("Write not supported by download stream.");
        }

        public void SetSize(long libNewSize)
        {
            throw new NotSupportedException("SetSize not supported by download stream.");
        }

        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
        {
            throw new NotSupportedException("CopyTo not supported by download stream.");
        }

        public void Commit(int grfCommitFlags)
        {
            throw new NotSupportedException("Commit not supported by download stream.");
        }

        public void Revert()
        {
            throw new NotSupportedException("Revert not supported by download stream.");
        }

        public void LockRegion(long libOffset, long cb, int dwLockType)
        {
            throw new NotSupportedException("LockRegion not supported by download stream.");
        }

        public void UnlockRegion(long libOffset, long cb, int dwLockType)
        {
            throw new NotSupportedException("UnlockRegion not supported by download stream.");
        }

        public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag)
        {
            // Create the status object with the specified content length
            pstatstg = new System.Runtime.InteropServices.ComTypes.STATSTG
            {
                cbSize = GetFileSize()
            };

            // Flag bits are tested with a mask, so other flags in grfStatFlag do not affect the
            // name.
            if ((grfStatFlag & STATFLAG_NONAME) == 0)
            {
                // Set the name of the file
                pstatstg.pwcsName = File.FileName; 

            }

            // If the specified file has no size, we can call the download complete event now
            if (pstatstg.cbSize == 0)
            {
                // A file whose size is zero or unknown reaches this point, because GetFileSize
                // maps null to 0. Completion can then be signalled here before any Read has run.
                OnDownloadComplete();
            }
        }

        public void Clone(out IStream ppstm)
        {
            throw new NotSupportedException("Clone not supported by download stream.");
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        /// <summary>
        /// Only the disposing path releases InnerStream; the finalizer path leaves managed objects
        /// alone.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                InnerStream?.Dispose();
            }
        }

        /// <summary>
        /// A null FileSizeBytes becomes 0, which Stat treats as an empty file.
        /// </summary>
        protected long GetFileSize() => File.FileSizeBytes ?? 0;

        #region Events
        protected void OnDownloadStarted()
        {
            // The start event always reports 0 bytes, because it fires before the first read is
            // counted.
            DownloadStatusChanged?.Invoke(this, new ExternalDownloadStatusEventArgs(File, TransferStatus.TransferStarted, 0));
        }

        protected void OnDownloadProgress()
        {
            DownloadStatusChanged?.Invoke(this, new ExternalDownloadStatusEventArgs(File, TransferStatus.Active, TotalBytesRead));
        }

        protected void OnDownloadComplete()
        {
            DownloadStatusChanged?.Invoke(this, new ExternalDownloadStatusEventArgs(File, TransferStatus.Complete, TotalBytesRead));
        }

        protected void OnDownloadFailed(Exception ex)
        {
            DownloadFailed?.Invoke(this, new ExternalDownloadFailedEventArgs(File, ex));
        }
        #endregion
    }
}
