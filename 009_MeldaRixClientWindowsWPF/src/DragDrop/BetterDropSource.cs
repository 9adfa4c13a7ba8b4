/*
 * Tells the OLE drag loop to cancel on Escape, raising DragDropCancelled as it does, to keep
 * dragging while the left button is down, and to drop once the button is released; cursor feedback
 * is left to the system defaults.
 */
using System;
using System.Runtime.InteropServices.ComTypes;

namespace MeldaRix.Client.Windows.WPF.DragDrop
{
	public class BetterDropSource : IDropSource
	{
		public int QueryContinueDrag(int fEscapePressed, uint grfKeyState)
		{
			// ESC is pressed
			if (fEscapePressed != 0)
			{
				OnDragDropCancelled();
				return DragDropConstants.DRAGDROP_S_CANCEL;
			}

			// Left mouse button still held
			if ((grfKeyState & 1) != 0)
			{
				return DragDropConstants.S_OK;
			}

			return DragDropConstants.DRAGDROP_S_DROP;
		}

		public int GiveFeedback(uint dwEffect)
		{
			return DragDropConstants.DRAGDROP_S_USEDEFAULTCURSORS;
		}

		public event EventHandler DragDropCancelled;

		private void OnDragDropCancelled()
		{
			if (DragDropCancelled != null)
			{
				DragDropCancelled(this, EventArgs.Empty);
			}
		}
	}
}
