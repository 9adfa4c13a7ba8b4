/*
 * Carries the item count that leads a shell file group descriptor block.
 */
using System.Runtime.InteropServices.ComTypes;
using MeldaRix.Client.Windows.WPF.Helpers;
using MeldaRix.Client.Windows.WPF.Services;

namespace MeldaRix.Client.Windows.WPF.DragDrop {
	public struct FILEGROUPDESCRIPTOR {
		public uint cItems;
	}
}
