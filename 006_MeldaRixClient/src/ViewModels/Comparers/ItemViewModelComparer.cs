/*
 * Orders ItemViewModel instances by handing their wrapped Item values to an ItemComparer built
 * from a sort direction and a CollectionSort field.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using MeldaRix.Client.Core.AppModel;
using MeldaRix.Client.Core.Enums;

namespace MeldaRix.Client.ViewModels.Comparers
{
	public class ItemViewModelComparer : IComparer<ItemViewModel>
	{
		public static ItemViewModelComparer Create(bool ascending, CollectionSort field)
		{
			return new ItemViewModelComparer(ascending, field);
		}

		private ItemViewModelComparer(bool ascending, CollectionSort field)
		{
			this.ItemComparer = ItemComparer.Create(ascending, field);
			this.Field = field;
		}

		protected ItemViewModelComparer(ItemComparer comparer, CollectionSort field)
		{
			this.ItemComparer = comparer;
			this.Field = field;
		}

		protected readonly ItemComparer ItemComparer;
		protected readonly CollectionSort Field;

		public int Compare(ItemViewModel x, ItemViewModel y)
		{
			// Neither argument is null-checked, so a null view model throws when its Item is read.
			return this.ItemComparer.Compare(x.Item, y.Item);
		}
	}
}
