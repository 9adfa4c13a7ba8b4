/*
 * Enumerates a fixed snapshot of formats for callers of EnumFormatEtc, with one cursor that Next
 * and Skip advance and Reset returns to the start; a clone copies both the array and the position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace MeldaRix.Client.Windows.WPF.DragDrop
{
	[ComVisible(true)]
	public class EnumFORMATETC : IEnumFORMATETC
	{
		private FORMATETC[] formats;
		private int currentIndex;

		internal EnumFORMATETC(IEnumerable<FORMATETC> source)
		{
			this.formats = source.ToArray();
		}

		private EnumFORMATETC(FORMATETC[] formats)
		{
			this.formats = new FORMATETC[formats.Length];
			formats.CopyTo(this.formats, 0);
		}

		public void Clone(out IEnumFORMATETC newEnum)
		{
			var otherEnum = new EnumFORMATETC(this.formats);
			otherEnum.currentIndex = this.currentIndex;
			newEnum = otherEnum;
		}

		public int Next(int celt, FORMATETC[] rgelt, int[] pceltFetched)
		{
			if (pceltFetched != null && pceltFetched.Length > 0)
			{
				pceltFetched[0] = 0;
			}

			var fetched = celt;

			if (celt <= 0 || rgelt == null || this.currentIndex >= this.formats.Length)
			{
				return DragDropConstants.S_FALSE;
			}

			// The fetched-count array may be left out only when asking for one format.
			if (pceltFetched == null || pceltFetched.Length < 1)
			{
				if (celt != 1)
				{
					return DragDropConstants.S_FALSE;
				}
			}

			if (rgelt.Length < celt)
			{
				throw new ArgumentException("The number of elements in the return array is less than the number of elements requested");
			}

			// Copies until the formats run out or the request is met; with two formats at index 0,
			// a request for three copies two, reports 2 fetched and returns S_FALSE.
			var index = 0;
			while (this.currentIndex < this.formats.Length && fetched > 0)
			{
				rgelt[index] = this.formats[this.currentIndex];
				++index;
				--fetched;
				++this.currentIndex;
			}

			if (pceltFetched != null && pceltFetched.Length > 0)
			{
				pceltFetched[0] = celt - fetched;
			}

			if (fetched != 0)
			{
				return DragDropConstants.S_FALSE;
			}

			return DragDropConstants.S_OK;
		}

		public int Reset()
		{
			this.currentIndex = 0;
			return DragDropConstants.S_OK;
		}

		public int Skip(int celt)
		{
			// A skip past the end does nothing: with two formats at index 1, Skip(2) returns
			// S_FALSE and leaves the cursor at 1.
			if (this.currentIndex + celt > this.formats.Length)
			{
				return DragDropConstants.S_FALSE;
			}

			this.currentIndex += celt;
			return DragDropConstants.S_OK;
		}
	}
}
