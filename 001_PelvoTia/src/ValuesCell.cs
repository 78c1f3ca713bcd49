/*
 * A list cell that shows a ChannelValueRow as a row of centred labels on an AbsoluteLayout, one
 * label per column, each LabelWidth wide. When the binding context changes, it moves its
 * ValuesChanged subscription to the new row, rebuilds the labels only if the column count differs,
 * and refreshes their texts. Later ValuesChanged events trigger the same refresh.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace PelvoTia
{
	public class ValuesCell : ViewCell
	{
		/// <summary>
		/// Set to 1.5 times the default label font size. OnParentSet rounds it up to set the
		/// ListView row height.
		/// </summary>
		public static readonly double LabelHeight = Device.GetNamedSize(NamedSize.Default, typeof(Label)) * 1.5;

		public static readonly double LabelWidth = Device.GetNamedSize(NamedSize.Default, typeof(Label)) / 2f * 15;

		/// <summary>
		/// Counts live cells: it is raised in the constructor and lowered in the finalizer.
		/// </summary>
		static int counter = 0;

		ChannelValueRow data;
		Layout<View> layout = null;

		public ValuesCell()
		{
			layout = new AbsoluteLayout();
			View = layout;

			System.Threading.Interlocked.Increment(ref counter);
		}

		~ValuesCell()
		{
			System.Threading.Interlocked.Decrement(ref counter);
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			if (data != null)
			{
				// Unsubscribes from the previous row first, so a reused cell stops updating from
				// data it no longer shows.
				data.ValuesChanged -= data_ValuesChanged;
			}

			data = BindingContext as ChannelValueRow;

			if (data != null)
			{
				// Erzeug Children wenn neu
				if (data.Length != layout.Children.Count)
				{
					layout.Children.Clear();
					for (int i = 0; i < data.Length; i++)
					{
						layout.Children.Add(new Label() { HorizontalTextAlignment = TextAlignment.Center });
						AbsoluteLayout.SetLayoutFlags(layout.Children[i], AbsoluteLayoutFlags.HeightProportional);
						// A proportional height of 1 fills the cell height, and x = LabelWidth * i
						// places column i next to column i-1.
						AbsoluteLayout.SetLayoutBounds(layout.Children[i], new Rectangle(LabelWidth * i, 0, LabelWidth, 1));
					}
				}

				// Inhalte anpassen
				data.ValuesChanged += data_ValuesChanged;
				UpdateValues();
			}
			else
			{
				// Alte Werte löschen
				layout.Children.Clear();
			}
		}

		protected override void OnParentSet()
		{
			base.OnParentSet();

			if (Parent == null)
				return;

			if (Parent is ListView)
				(Parent as ListView).RowHeight = (int)Math.Ceiling(LabelHeight);
			else
				data.ValuesChanged -= data_ValuesChanged;
		}

		private void data_ValuesChanged(object sender, EventArgs e)
		{
			UpdateValues();
		}

		private void UpdateValues()
		{
			// Relies on the layout holding one Label per column, which OnBindingContextChanged
			// sets up before the first call.
			for (int i = 0; i < data.Length; i++)
				(layout.Children[i] as Label).Text = (data[i] != null) ? data[i].ToString() : string.Empty;
		}
	}
}
