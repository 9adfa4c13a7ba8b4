/*
 * Declares OLE's IDropSource interface, which the system calls during a drag to decide whether to
 * continue, drop or cancel, and to update the cursor feedback.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using MeldaRix.Client.Windows.WPF.Dialogs;
using MeldaRix.Client.Windows.WPF.Helpers;
using MeldaRix.Client.Windows.WPF.Services;

namespace MeldaRix.Client.Windows.WPF.DragDrop {
	#region COM INTERFACE

	[ComImport]
	[Guid("00000121-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IDropSource {
		/// <summary>
		/// PreserveSig makes both methods return their HRESULT as an int, so success codes that
		/// steer the drag reach the caller unchanged.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int QueryContinueDrag(int fEscapePressed, uint grfKeyState);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GiveFeedback(uint dwEffect);
	}

	#endregion
}
