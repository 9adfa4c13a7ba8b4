/*
 * Declares the shell's COM interface for asynchronous data transfer, which a drag source's data
 * object implements so a drop target can pull the data in the background. Without PreserveSig,
 * interop turns any failing HRESULT from these methods into an exception.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using MeldaRix.Client.Windows.WPF.Dialogs;
using MeldaRix.Client.Windows.WPF.Helpers;
using MeldaRix.Client.Windows.WPF.Services;

namespace MeldaRix.Client.Windows.WPF.DragDrop {
	#region COM INTERFACE

	[ComImport]
	[Guid("3D8B0590-F691-11d2-8EA9-006097DF5BD4")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IAsyncOperation {
		void SetAsyncMode([In] int fDoOpAsync);

		void GetAsyncMode(out int pfIsOpAsync);

		void StartOperation([In] IBindCtx pbcReserved);

		void InOperation(out int pfInAsyncOp);

		/// <summary>
		/// hResult is passed as a plain int. dwEffects carries the drop-effect flags that the
		/// operation finished with.
		/// </summary>
		void EndOperation([In] int hResult, [In] IBindCtx pbcReserved, [In] uint dwEffects);
	}

	#endregion
}
