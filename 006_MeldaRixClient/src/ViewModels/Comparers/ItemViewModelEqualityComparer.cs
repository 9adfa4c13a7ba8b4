using System;
using System.Collections.Generic;
using MeldaRix.Client.Core.AppModel;

namespace MeldaRix.Client.ViewModels.Comparers
{
	/// <summary>
	/// Equality follows the wrapped items, not the view-model instances.
	/// </summary>
	public class ItemViewModelEqualityComparer : IEqualityComparer<ItemViewModel>
	{
		public static readonly IEqualityComparer<ItemViewModel> Default = new ItemViewModelEqualityComparer();

		public bool Equals(ItemViewModel x, ItemViewModel y)
		{
			return ItemEqualityComparer.Default.Equals(x.Item, y.Item);
		}

		/// <summary>
		/// The hash comes from the wrapped item, not from the view model itself.
		/// </summary>
		public int GetHashCode(ItemViewModel obj)
		{
			return ItemEqualityComparer.Default.GetHashCode(obj.Item);
		}
	}
}
