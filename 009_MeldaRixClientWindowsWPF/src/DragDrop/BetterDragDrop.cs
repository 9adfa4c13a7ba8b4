/*
 * Starts a shell drag of the selected view models and exposes them through Items while the drag
 * runs. They are cleared when a new drag begins or when the user presses Escape. One shared drop
 * source serves every drag, and its cancel event and each new drag take the same lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Extensions;
using NullGuardEx;
using MeldaRix.Client.Services;
using MeldaRix.Client.ViewModels;

namespace MeldaRix.Client.Windows.WPF.DragDrop
{
	public class BetterDragDrop
	{
		private static readonly BetterDropSource DropSource;

		private static ItemViewModel[] currentItems;

		private static readonly object ActivityLock = new object();

		public static IEnumerable<ItemViewModel> Items => currentItems;

		static BetterDragDrop()
		{
			DropSource = new BetterDropSource();
			DropSource.DragDropCancelled += DropSource_DragDropCancelled;

			currentItems = new ItemViewModel[0];
		}

		public static void DoBetterDragDrop([CheckNull] DependencyObject dragSource, [CheckNull] IAppService appService, [CheckNull] IEnumerable<ItemViewModel> items)
		{
			if (dragSource == null)
			{
				throw new ArgumentNullException(nameof(dragSource), "[NullGuardEx] dragSource is null.");
			}
			if (appService == null)
			{
				throw new ArgumentNullException(nameof(appService), "[NullGuardEx] appService is null.");
			}
			if (items == null)
			{
				throw new ArgumentNullException(nameof(items), "[NullGuardEx] items is null.");
			}
			// DoDragDrop does not return until the drop ends, so the lock is held for the whole
			// drag; the cancel handler runs on this thread during that loop and re-enters the lock
			// without blocking.
			lock (ActivityLock)
			{
				EndDragDrop();
				currentItems = items.ToArray();

				var dataObject = new BetterComDataObject(appService, currentItems.Select(i => i.Item));
				var pdwEffect = new int[1];
				// Only the copy effect is offered.
				NativeMethods.DoDragDrop(dataObject, DropSource, (int) DragDropEffects.Copy, pdwEffect);
			}
		}

		private static void DropSource_DragDropCancelled(object sender, EventArgs eventArgs)
		{
			lock (ActivityLock)
			{
				EndDragDrop();
			}
		}

		private static void EndDragDrop()
		{
			// Elements are set to null in place, so Items keeps its length but yields nulls until
			// the next drag.
			Array.Clear(currentItems, 0, currentItems.Length);
		}
	}
}
