/*
 * Offers a set of cloud items to OLE drag and drop so they can be dropped into the shell as files,
 * pulling each file's content only when it is asked for and reporting progress to the external
 * transfer service. The constructor decides which formats to advertise. The shell then calls
 * StartOperation, asks GetData for the file group descriptor and then for each file's contents by
 * index, and at the end calls SetData with the performed drop effect and then EndOperation.
 * Descriptors come from one recursive walk of the folder tree and are cached. Failures found
 * during the walk are queued and shown together when the drop effect is set.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Permissions;
using System.Text;
using GalaSoft.MvvmLight.Threading;
using MeldaRix.Api.Client.Extensions;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Actions;
using MeldaRix.Client.Core.Extensions;
using MeldaRix.Client.Core.Messages;
using MeldaRix.Client.Core.Services;
using MeldaRix.Client.Services;
using MeldaRix.Client.Sync.AppModel;
using MeldaRix.Client.Sync;
using MeldaRix.Client.Windows.WPF.Helpers;
using MeldaRix.Client.Windows.WPF.Services;
using MeldaRix.Client.ViewModels;
using Constraint = MeldaRix.Client.Core.Constraint;
using Exceptions = MeldaRix.Client.Core.Exceptions;
using Messages = MeldaRix.Client.Windows.WPF.Messages;
using Resources = MeldaRix.Client.Windows.WPF.Resources;
using NullGuardEx;

namespace MeldaRix.Client.Windows.WPF.DragDrop
{
	using Api = MeldaRix.Api.Client;
	// https://msdn.microsoft.com/en-us/library/windows/desktop/cc838098.aspx#Asynchronous_Data_Transfers
	// https://msdn.microsoft.com/en-us/library/windows/desktop/cc819812.aspx
	// https://msdn.microsoft.com/en-us/library/windows/desktop/cc819808.aspx#clipboardformats
	[ComVisible(true)]
	public class BetterComDataObject : IDataObject, IAsyncOperation
	{
		private readonly Api.IMeldaRixClient meldarixClient;
		private readonly IAppService appService;
		private readonly IExternalTransferService transferService;

		/// <summary>
		/// Snapshot of the dragged top-level items; folders among them are expanded only when
		/// descriptors are built.
		/// </summary>
		private readonly ReadOnlyCollection<Api.Models.Item> items;
		/// <summary>
		/// One entry per file or empty folder in the dropped tree, keyed by the item; its
		/// enumeration order is the position used as lindex in file contents requests.
		/// </summary>
		private readonly ConcurrentDictionary<Api.Models.Item, FILEDESCRIPTOR> itemDescriptors;
		private readonly List<FORMATETC> formats;
		/// <summary>
		/// Messages gathered during the folder walk and drained by SetData.
		/// </summary>
		private readonly ConcurrentQueue<string> failureMessages;
		/// <summary>
		/// Every stream wrapper handed to the shell, kept so EndOperation can detach the event
		/// handlers.
		/// </summary>
		private readonly List<IItemStreamWrapper> streams;

		public event EventHandler GetDataStarted;
		/// <summary>
		/// Makes GetDataStarted fire at most once for the whole drag.
		/// </summary>
		private bool getDataStarted;

		/// <summary>
		/// Cached descriptor block; it is rebuilt only while it is null or empty.
		/// </summary>
		private byte[] descriptorBytes;
		/// <summary>
		/// Set inside the lock before the walk starts, so later calls return without walking again.
		/// </summary>
		private bool descriptorsPopulated;
		private bool inOp;

		public bool IsAsync { get; private set; }

		public BetterComDataObject([CheckNull] IAppService appSvc, [CheckNull] IEnumerable<Api.Models.Item> items)
		{
			if (appSvc == null)
			{
				throw new ArgumentNullException(nameof(appSvc), "[NullGuardEx] appSvc is null.");
			}
			if (items == null)
			{
				throw new ArgumentNullException(nameof(items), "[NullGuardEx] items is null.");
			}
			this.itemDescriptors = new ConcurrentDictionary<Api.Models.Item, FILEDESCRIPTOR>();
			this.failureMessages = new ConcurrentQueue<string>();
			this.streams = new List<IItemStreamWrapper>();
			this.appService = appSvc;
			this.meldarixClient = appSvc.MeldaRixClient;
			this.items = new ReadOnlyCollection<Api.Models.Item>(items.ToList());
			this.transferService = ServiceLocator.Current.GetInstance<IExternalTransferService>();
			((IAsyncOperation)this).SetAsyncMode(unchecked((int)0xffffffff));

			this.formats = new List<FORMATETC>();
			this.formats.Add(new FORMATETC
			{
				ptd = IntPtr.Zero,
				lindex = -1,
				cfFormat = Globals.InternalDragDropFormatId,
				dwAspect = DVASPECT.DVASPECT_CONTENT,
				tymed = TYMED.TYMED_HGLOBAL
			});

			// The file group descriptor is offered only when every item is a file or folder, and
			// then only if the parent folder allows download or every item already has local data;
			// otherwise only the internal format is advertised.
			if (this.items.All(i => i is Api.Models.File || i is Api.Models.Folder))
			{
				// This check if the containing folder of the items can download is a load time fetch,
				//   but people won't change folders w/o requeueing the drag drop so that should be
				//   less of an issue.
				var canDownload = ServiceLocator.Current.GetInstance<IActionService>().FolderActions.CanDownload((Api.Models.Folder) this.items.First().Parent, this.items);
				if (canDownload || this.items.All(i => i is ILocalItem && ((ILocalItem) i).HasLocalData))
				{
					this.formats.Add(new FORMATETC
					{
						ptd = IntPtr.Zero,
						lindex = -1,
						cfFormat = NativeMethods.FILEGROUPDESCRIPTORW,
						dwAspect = DVASPECT.DVASPECT_CONTENT,
						tymed = TYMED.TYMED_HGLOBAL
					});
				}
			}
		}

		void IDataObject.SetData(ref FORMATETC formatIn, ref STGMEDIUM medium, bool release)
		{
			// it would probably be better to track which operations failed rather than inferring this,
			// but this accomplishes the intended purpose: to display an error message if something going wrong
			if (formatIn.cfFormat == NativeMethods.PERFORMEDDROPEFFECT || formatIn.cfFormat == NativeMethods.LOGICALPERFORMEDDROPEFFECT)
			{
				// The queue is drained fully and its messages are joined with newlines into one
				// error, so two failures produce one two-line message; SetData ignores any other
				// format.
				var errorMessages = new List<string>();
				while (!this.failureMessages.IsEmpty)
				{
					string msg;
					if (this.failureMessages.TryDequeue(out msg))
					{
						errorMessages.Add(msg);
					}
				}

				if (errorMessages.Count > 0)
				{
					Messenger.Current.Send(new ErrorMessage(new Exceptions.UserDisplayableException(string.Join(Environment.NewLine, errorMessages)), "Drag & Drop Download"));
				}
			}
		}

		IEnumFORMATETC IDataObject.EnumFormatEtc(DATADIR direction)
		{
			if (direction == DATADIR.DATADIR_GET)
			{
				// Each call returns a fresh enumerator over a copy of the formats, starting at the
				// first entry.
				return new EnumFORMATETC(this.formats);
			}

			// Only reading is supported; asking for settable formats throws.
			throw new NotImplementedException("OLE_S_USEREG");
		}

		[SecurityPermission(System.Security.Permissions.SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		void IDataObject.GetData(ref FORMATETC format, out STGMEDIUM medium)
		{
			// Unrecognized formats, and content requests whose index falls outside the descriptor
			// count, leave this empty medium in place.
			medium = new STGMEDIUM {tymed = TYMED.TYMED_NULL};
			if (format.cfFormat == Globals.InternalDragDropFormatId)
			{
				medium = this.GetItemUriData();
			}
				else if (format.cfFormat == NativeMethods.FILEGROUPDESCRIPTORW)
			{
				medium = this.GetFileGroupDescriptorData();
			}
			else if (format.cfFormat == NativeMethods.FILECONTENTS && format.lindex >= 0 && format.lindex < this.itemDescriptors.Count)
			{
				// lindex selects the descriptor at that position, so lindex 2 is the third
				// descriptor written into the group block.
				medium = this.GetFileContentData(format.lindex);
			}
		}

		int IDataObject.QueryGetData(ref FORMATETC format)
		{
			var copyFormat = format;
			// A copy is needed because a ref parameter cannot be captured by the lambda.
			if (!this.formats.Any(f => this.AreEqual(f, copyFormat)))
			{
				return DragDropConstants.E_FORMATETC;
			}

			return DragDropConstants.S_OK;
		}

		void IDataObject.GetDataHere(ref FORMATETC format, ref STGMEDIUM medium)
		{
			throw new NotImplementedException();
		}

		int IDataObject.GetCanonicalFormatEtc(ref FORMATETC formatIn, out FORMATETC formatOut)
		{
			// No canonical form is offered; the input is echoed back with a format error.
			formatOut = formatIn;
			return DragDropConstants.E_FORMATETC;
		}

		int IDataObject.DAdvise(ref FORMATETC pFormatetc, ADVF advf, IAdviseSink adviseSink, out int connection)
		{
			// Advisory connections are not supported, and all three advise methods throw this
			// result.
			throw Marshal.GetExceptionForHR(DragDropConstants.OLE_E_ADVISENOTSUPPORTED);
		}

		void IDataObject.DUnadvise(int connection)
		{
			throw Marshal.GetExceptionForHR(DragDropConstants.OLE_E_ADVISENOTSUPPORTED);
		}

		int IDataObject.EnumDAdvise(out IEnumSTATDATA enumAdvise)
		{
			throw Marshal.GetExceptionForHR(DragDropConstants.OLE_E_ADVISENOTSUPPORTED);
		}

		void IAsyncOperation.SetAsyncMode([In] int fDoOpAsync)
		{
			// Any nonzero value turns async mode on; the constructor switches it on for every
			// instance.
			IsAsync = fDoOpAsync != 0;
		}

		void IAsyncOperation.GetAsyncMode(out int pfIsOpAsync)
		{
			pfIsOpAsync = IsAsync ? VariantBool.TRUE : VariantBool.FALSE;
		}

		void IAsyncOperation.StartOperation([In] IBindCtx pbcReserved)
		{
			this.inOp = true;

			// Descriptors are built once, here or on the first file group descriptor request,
			// whichever comes first.
			this.EnsureFileDescriptors();

			DispatcherHelper.CheckBeginInvokeOnUI(() =>
			{
				// The count sent is the number of top-level items dragged, not the number of files
				// found inside folders.
				Messenger.Current.Send(new Messages.ItemsAddedToQueueMessage(TransferType.Download, this.items.Count()));
			});
		}

		void IAsyncOperation.InOperation(out int pfInAsyncOp)
		{
			pfInAsyncOp = this.inOp ? VariantBool.TRUE : VariantBool.FALSE;
		}

		void IAsyncOperation.EndOperation([In] int hResult, [In] IBindCtx pbcReserved, [In] uint dwEffects)
		{
			this.inOp = false;

			// The key list is copied before looping, and only files are settled, so empty-folder
			// entries are skipped. Success completes each download, S_FALSE removes it, the one
			// other code checked here cancels it, and any other result leaves the transfers as
			// they are.
			foreach (var item in this.itemDescriptors.Keys.OfType<Api.Models.File>().ToList())
			{
				if (hResult == DragDropConstants.S_OK)
				{
					this.transferService.CompleteDownload(item);
				}
				else if (hResult == DragDropConstants.S_FALSE)
				{
					this.transferService.RemoveDownload(item);
				}
				else if (hResult == unchecked((int)0x800704C7))
				{
					this.transferService.CancelDownload(item);
				}
			}

			// Detaching the handlers and clearing the list stops the wrappers from calling back
			// into this object after the operation ends.
			foreach (var stream in this.streams)
			{
				stream.DownloadStatusChanged -= this.StreamDownloadStatusChanged;
				stream.DownloadFailed -= this.StreamDownloadFailed;
			}

			this.streams.Clear();
		}

		private static string GetCannotAccessMessage([CheckNull] Api.Models.Item item)
		{
			if (item == null)
			{
				throw new ArgumentNullException(nameof(item), "[NullGuardEx] item is null.");
			}
			return string.Format(Resources.AppResources.Download_CannotAccessFolder, item.FileName);
		}

		private bool AreEqual(FORMATETC f1, FORMATETC f2)
		{
			// Formats match when index, format id and aspect are equal and the storage media share
			// at least one bit, so a request for HGLOBAL or ISTREAM matches an entry that offers
			// HGLOBAL.
			return f1.lindex == f2.lindex &&
				   f1.cfFormat == f2.cfFormat &&
				   f1.dwAspect == f2.dwAspect &&
				   (f1.tymed & f2.tymed) != 0;
		}

		private STGMEDIUM GetItemUriData()
		{
			// Each URI is encoded with the system default code page and appended with no separator
			// or terminator, so two items give one continuous run of bytes.
			var uris = this.items.Select(i => i.GetObjectUri(true).ToString()).ToArray();
			var buff = new List<byte>();
			foreach (var uri in uris)
			{
				buff.AddRange(Encoding.Default.GetBytes(uri));
			}

			// The block is allocated here and passed out in the medium; this class does not free
			// it.
			IntPtr memHandle = Marshal.AllocHGlobal(buff.Count);
			Marshal.Copy(buff.ToArray(), 0, memHandle, buff.Count);

			return new STGMEDIUM { tymed = TYMED.TYMED_HGLOBAL, unionmember = memHandle };
		}

		private STGMEDIUM GetFileGroupDescriptorData()
		{
			// The walk and serialization run only on the first request; every request copies the
			// cached bytes into a new block.
			if (this.descriptorBytes.IsNullOrEmpty())
			{
				this.EnsureFileDescriptors();
				this.descriptorBytes = this.GetFileGroupDescriptorBytes();
			}

			IntPtr memHandle = Marshal.AllocHGlobal(this.descriptorBytes.Length);
			Marshal.Copy(this.descriptorBytes, 0, memHandle, this.descriptorBytes.Length);
			
			return new STGMEDIUM { tymed = TYMED.TYMED_HGLOBAL, unionmember = memHandle };
		}

		private void EnsureFileDescriptors()
		{
			// Locking on the dictionary lets only one caller perform the walk; the flag is set
			// first, so any caller that arrives later returns at once.
			lock (this.itemDescriptors)
			{
				if (this.descriptorsPopulated)
				{
					return;
				}
				this.descriptorsPopulated = true;
				foreach (var item in this.items)
				{
					this.PopulateFileDescriptors(item, string.Empty, item);
				}
			}
		}

		private byte[] GetFileGroupDescriptorBytes()
		{
			var bytesList = new List<byte>();
			
			// The block is the count header followed by each descriptor in dictionary order; with
			// two files it holds cItems 2 and then two descriptors.
			var groupDescriptor = new FILEGROUPDESCRIPTOR { cItems = (uint)this.itemDescriptors.Count };
			bytesList.AddRange(groupDescriptor.GetStructBytes());

			foreach (var item in this.itemDescriptors.Values)
			{
				bytesList.AddRange(item.GetStructBytes());
			}

			return bytesList.ToArray();
		}

		private void PopulateFileDescriptors([CheckNull] Api.Models.Item item, string relativePath, Api.Models.Item groupItem)
		{
			if (item == null)
			{
				throw new ArgumentNullException(nameof(item), "[NullGuardEx] item is null.");
			}
			// The path grows by one name per level: a top folder A holding b.txt gives path A at
			// the first call, and A\b.txt at the recursive call, which receives A as relativePath.
			var path = string.IsNullOrWhiteSpace(relativePath) ? item.FileName : Path.Combine(relativePath, item.FileName);
			// An item whose name or accumulated path is over the limit is skipped along with
			// everything below it; the path-too-long text is queued only once, however many items
			// fail.
			if (item.FileName.Length > DragDropConstants.MAX_FILENAME || path.Length > DragDropConstants.MAX_PATH)
			{
				if (!this.failureMessages.Contains(Resources.AppResources.Download_PathTooLong))
				{
					this.failureMessages.Enqueue(Resources.AppResources.Download_PathTooLong);
				}
				return;
			}
			// Symbolic links are skipped and reported with the cannot-access message.
			if (item is Api.Models.SymbolicLink)
			{
				this.failureMessages.Enqueue(GetCannotAccessMessage(item));
				return;
			}

			// The download is registered with the top-level dragged item as its group, before a
			// folder is checked or expanded.
			this.transferService.AddDownload(item, groupItem);

			if (item is Api.Models.Folder)
			{
				// A folder whose remote-children flag is set is reported and not walked; a null
				// flag counts as false.
				if ((item as Api.Models.Folder).HasRemoteChildren ?? false)
				{
					this.failureMessages.Enqueue(GetCannotAccessMessage(item));
					return;
				}

				var streamUri = item.GetObjectUri(true);
				Constraint.NotNull(() => streamUri);
				var fetcher = FolderFetcher.Create(this.appService, streamUri, false);
				// The folder's contents are fetched synchronously, so building descriptors blocks
				// the calling thread once for each folder in the tree.
				var folder = TaskWaiter.Wait(() => fetcher.FetchAsync(null, false));
				Constraint.NotNull(() => folder);

				// An empty folder gets its own descriptor, keyed by the fetched folder object, so
				// it still appears in the group; a non-empty folder gets none, and only its
				// children are added.
				if (folder.Children.IsNullOrEmpty())
				{
					this.itemDescriptors[folder] = folder.CreateFileDescriptor(relativePath);
				}
				else
				{
					foreach (var child in folder.Children)
					{
						this.PopulateFileDescriptors(child, path, groupItem);
					}
				}
			}
			else if (item as Api.Models.File != null)
			{
				var file = item as Api.Models.File;
				// The descriptor is built from the parent path, not from the path that includes
				// the file's own name.
				this.itemDescriptors[file] = file.CreateFileDescriptor(relativePath);
			}
		}

		private STGMEDIUM GetFileContentData(int index)
		{
			var medium = new STGMEDIUM();
			// The index is resolved by enumerating the same dictionary the descriptor block was
			// written from, so positions line up while the dictionary is unchanged.
			var item = this.itemDescriptors.ElementAt(index).Key;
			if (item is Api.Models.File)
			{
				var stream = this.GetFileContentsStream(item as Api.Models.File);
				medium.unionmember = Marshal.GetComInterfaceForObject(stream, typeof(IStream));
				medium.tymed = TYMED.TYMED_ISTREAM;
			}
			else
			{
				// Empty-folder entries have no content, so their requests get an empty medium.
				medium.tymed = TYMED.TYMED_NULL;
				medium.unionmember = IntPtr.Zero;
			}
			return medium;
		}

		private IStream GetFileContentsStream(Api.Models.File file)
		{
			if (file == null)
			{
				return null;
			}

			Stream stream;
			// Content comes from the server whenever a connection is up, even if a local copy
			// exists. Offline, only a local file whose path exists on disk can be read, and
			// anything else yields null.
			if (this.appService.ConnectionService.IsConnected())
			{
				stream = this.meldarixClient.Items.Download(file.GetObjectUri(true), true, false, false).Execute();
			}
			else if (file is LocalFile)
			{
				var localFile = (LocalFile) file;
				if (!string.IsNullOrEmpty(localFile.LocalFilePath) && System.IO.File.Exists(localFile.LocalFilePath))
				{
					stream = this.appService.LocalStorageService.OpenFileStreamForReadAsync(((LocalFile) file).LocalFilePath, this.appService.CurrentUser).Result;
				}
				else
				{
					return null;
				}
			}
			else
			{
				return null;
			}
			Constraint.NotNull(() => stream);

			// The wrapper serves the shell's IStream reads and raises progress and failure events;
			// a separate wrapper type is used on Windows 7.
			IItemStreamWrapper streamWrapper = EnvironmentHelpers.IsWin7() ? (IItemStreamWrapper) new ItemStreamWrapperWin7(stream, file) : new ItemStreamWrapper(stream, file);
			streamWrapper.DownloadStatusChanged += this.StreamDownloadStatusChanged;
			streamWrapper.DownloadFailed += this.StreamDownloadFailed;
			// Each wrapper is kept so EndOperation can detach its handlers.
			this.streams.Add(streamWrapper);
			return streamWrapper;
		}

		private void StreamDownloadStatusChanged(object sender, ExternalDownloadStatusEventArgs e)
		{
			// Events that carry no item are ignored.
			if (e.Item == null)
			{
				return;
			}

			switch (e.Status)
			{
				// Only the first started transfer across all streams raises GetDataStarted.
				case TransferStatus.TransferStarted:
					if (!this.getDataStarted)
					{
						this.getDataStarted = true;
						this.GetDataStarted?.Invoke(this, EventArgs.Empty);
					}
					break;
				case TransferStatus.Complete:
					// A completed item is settled here as soon as its stream reports completion,
					// before EndOperation runs.
					this.transferService.CompleteDownload(e.Item);
					return;
				default:
					// Every other status reports the running total of bytes read for the item.
					this.transferService.ReportProgress(e.Item, e.TotalBytesRead);
					break;
			}
		}

		private void StreamDownloadFailed(object sender, ExternalDownloadFailedEventArgs e)
		{
			var ex = e?.Exception;
			// When no exception is supplied, the inner exception is null; the message is then
			// posted to the UI thread.
			var userEx = new Exceptions.UserDisplayableException("Drag & Drop Download Failed", ex);

			DispatcherHelper.CheckBeginInvokeOnUI(() =>
			{
				Messenger.Current.Send(new ErrorMessage(userEx, "Drag & Drop Download"));
			});
		}
	}
}
