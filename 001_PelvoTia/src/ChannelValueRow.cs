/*
 * Presents one row, at position Index, across a list of value columns as a sequence of
 * ChannelValue, and formats it as fixed-width text. A view subscribes to ValuesChanged and
 * re-reads the values when OnValuesChanged is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PelvoTia
{
	public class ChannelValueRow : IEnumerable<ChannelValue>
	{
		public event EventHandler ValuesChanged;

		public int Length
		{
			get
			{
				return Columns.Count;
			}
		}

		public ChannelValue this[int index]
		{
			get
			{
				// Each column is read at this row's Index, not at the column index. Columns that
				// are neither Channel nor IList<ChannelValue> yield null.
				if (Columns[index] is Channel)
					return (Columns[index] as Channel)[Index];

				if (Columns[index] is IList<ChannelValue>)
					return (Columns[index] as IList<ChannelValue>)[Index];

				return null;
			}
		}

		public int Index { get; set; }

		public string Text
		{
			get
			{
				string result = string.Empty;
				foreach (var item in this)
				{
					string label = (item != null) ? item.ToString() : string.Empty;
					// Left-pads each label to 10 characters. For example, "3.5" gets 7 spaces,
					// while labels of 10 or more characters get none and run together.
					result += new string(' ', Math.Max(0, 10 - label.Length));
					result += label;
				}
				return result;
			}
		}

		public IList Columns { get; set; }

		public IEnumerator<ChannelValue> GetEnumerator()
		{
			for (int i = 0; i < Columns.Count; i++)
				yield return this[i];
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void OnValuesChanged()
		{
			// Copies the handler first, so an unsubscribe between the check and the call cannot
			// make it null.
			var h = ValuesChanged;
			if (h != null) h(this, EventArgs.Empty);
		}
	}
}
