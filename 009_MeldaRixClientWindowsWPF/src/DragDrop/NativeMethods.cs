/*
 * Interop pieces for shell drag and drop of remote items. It holds clipboard format ids registered
 * by name, the ole32 DoDragDrop import and HRESULT and size constants. It also has the shell file
 * descriptor struct, with helpers that fill it from an item and turn it into raw bytes. Event
 * argument types carry external download progress and failures.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using MeldaRix.Api.Client.Models;
using File = MeldaRix.Api.Client.Models.File;

namespace MeldaRix.Client.Windows.WPF.DragDrop
{
    internal static class NativeMethods
    {
        /// <summary>
        /// GetDataFormat registers the format name with the system if needed and returns its id.
        /// The id is cast to short because a FORMATETC clipboard format is a short.
        /// </summary>
        public static readonly short FILEGROUPDESCRIPTORW = (short)DataFormats.GetDataFormat("FileGroupDescriptorW").Id;
        public static readonly short FILECONTENTS = (short)DataFormats.GetDataFormat("FileContents").Id;
        public static readonly short PERFORMEDDROPEFFECT = (short)DataFormats.GetDataFormat("Performed DropEffect").Id;
        public static readonly short LOGICALPERFORMEDDROPEFFECT = (short)DataFormats.GetDataFormat("Logical Performed DropEffect").Id;

        /// <summary>
        /// pdwEffect is a one-element array that the call fills with the drop effect performed; the
        /// return value is an HRESULT such as DRAGDROP_S_DROP or DRAGDROP_S_CANCEL.
        /// </summary>
        [DllImport("ole32.dll")]
        public static extern int DoDragDrop(System.Runtime.InteropServices.ComTypes.IDataObject pDataObj, IDropSource pDropSource, int dwOKEffects, int[] pdwEffect);
    }

    public static class DragDropConstants
    {
        public const int S_OK = 0, S_FALSE = 1;
        public const int DRAGDROP_S_DROP = 0x40100, DRAGDROP_S_CANCEL = 0x40101, DRAGDROP_S_USEDEFAULTCURSORS = 0x40102;
        public const int E_FORMATETC = unchecked((int)0x80040064), OLE_E_ADVISENOTSUPPORTED = unchecked((int)0x80040003);
        /// <summary>
        /// MAX_PATH sets the fixed length of the descriptor's file name buffer.
        /// </summary>
        public const int MAX_PATH = 260, MAX_FILENAME = 255;
    }

    public static class VariantBool
    {
        /// <summary>
        /// A VARIANT_BOOL true is -1, not 1.
        /// </summary>
        public const int TRUE = -1, FALSE = 0;
    }

    /// <summary>
    /// The shell's FILEDESCRIPTORW.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct FILEDESCRIPTOR
    {
        public uint dwFlags;
        public Guid clsid;
        public int sizelcx, sizelcy, pointlx, pointly;
        public uint dwFileAttributes;
        public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime, ftLastAccessTime, ftLastWriteTime;
        public uint nFileSizeHigh, nFileSizeLow;
        /// <summary>
        /// A fixed inline buffer of MAX_PATH characters, which gives the struct a constant
        /// marshalled size.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DragDropConstants.MAX_PATH)]
        public string cFileName;
    }

    public static class DragDropExtensions
    {
        /// <summary>
        /// FD_ATTRIBUTES and FD_FILESIZE tell the shell that the attribute and size fields are
        /// filled. FD_PROGRESSUI asks for a progress dialog. 0x10 is the directory attribute.
        /// </summary>
        private const uint FD_ATTRIBUTES = 0x4, FD_FILESIZE = 0x40, FD_PROGRESSUI = 0x4000, FILE_ATTRIBUTE_DIRECTORY = 0x10;

        public static byte[] GetStructBytes<T>(this T value) where T : struct
        {
            // The size comes from the marshalled layout, not the managed one. The unmanaged buffer
            // is freed even if copying throws.
            var bytes = new byte[Marshal.SizeOf(typeof(T))];
            var ptr = Marshal.AllocHGlobal(bytes.Length);
            try
            {
                // fDeleteOld is false because the buffer is freshly allocated and holds no earlier
                // structure.
                Marshal.StructureToPtr(value, ptr, false);
                Marshal.Copy(ptr, bytes, 0, bytes.Length);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
            return bytes;
        }

        /// <summary>
        /// The shell descriptor of an item at relativePath inside the drop: a folder entry or a file with its size.
        /// </summary>
        public static FILEDESCRIPTOR CreateFileDescriptor(this Item item, string relativePath)
        {
            // A missing size counts as 0. The 64-bit size is split into two halves: 5 GiB
            // (0x140000000) gives High 1 and Low 0x40000000.
            var size = (ulong)(item.FileSizeBytes ?? 0);
            // Folders get the directory attribute. A relative path is prefixed to the name, so
            // "Docs" and "a.txt" give Docs\a.txt, placing the file under that folder in the drop.
            return new FILEDESCRIPTOR
            {
                dwFlags = FD_ATTRIBUTES | FD_FILESIZE | FD_PROGRESSUI,
                dwFileAttributes = item is Folder ? FILE_ATTRIBUTE_DIRECTORY : 0,
                nFileSizeHigh = (uint)(size >> 32),
                nFileSizeLow = (uint)size,
                cFileName = string.IsNullOrEmpty(relativePath) ? item.FileName : Path.Combine(relativePath, item.FileName)
            };
        }
    }

    public class ExternalDownloadStatusEventArgs : EventArgs
    {
        public ExternalDownloadStatusEventArgs(File item, Sync.TransferStatus status, long totalBytesRead)
        {
            Item = item;
            Status = status;
            TotalBytesRead = totalBytesRead;
        }

        public File Item { get; }
        public Sync.TransferStatus Status { get; }
        public long TotalBytesRead { get; }
    }

    public class ExternalDownloadFailedEventArgs : EventArgs
    {
        public ExternalDownloadFailedEventArgs(File item, Exception exception)
        {
            Item = item;
            Exception = exception;
        }

        public File Item { get; }
        public Exception Exception { get; }
    }

    /// <summary>
    /// The download stream given to the Windows 7 shell; it behaves as ItemStreamWrapper.
    /// </summary>
    [ComVisible(true)]
    public class ItemStreamWrapperWin7 : ItemStreamWrapper
    {
        /// <summary>
        /// Passes the stream and file straight to ItemStreamWrapper.
        /// </summary>
        public ItemStreamWrapperWin7(Stream streamIn, File fileIn) : base(streamIn, fileIn) { }
    }
}
