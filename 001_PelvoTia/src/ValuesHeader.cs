/*
 * A header view that draws one right-aligned label per channel showing its SymbolUnit. It uses
 * ValuesCell.LabelWidth so the headings line up with the value columns. The whole content is
 * rebuilt when the bound Channels collection is replaced, when items are added or removed, or when
 * any channel raises Changed. Per-channel Changed subscriptions follow the collection: they are
 * hooked for new items and unhooked for removed items and for a replaced collection.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace PelvoTia
{
	public class ValuesHeader : ContentView
	{
		/// <summary>
		/// Binds OneWay with OnChannelsChanged as the property-changed callback; the remaining
		/// options are left null.
		/// </summary>
		public static readonly BindableProperty ChannelsProperty = BindableProperty.Create(
			"Channels", typeof(ReadOnlyObservableCollection<Channel>), typeof(ValuesHeader), null, BindingMode.OneWay, null,
			OnChannelsChanged, null, null, null);

		static void OnChannelsChanged(BindableObject bindable, object oldValue, object newValue)
		{
			(bindable as ValuesHeader).OnChannelsChanged(oldValue as ReadOnlyObservableCollection<Channel>, newValue as ReadOnlyObservableCollection<Channel>);
		}

		public ReadOnlyObservableCollection<Channel> Channels
		{
			get { return (ReadOnlyObservableCollection<Channel>)GetValue(ChannelsProperty); }
			set { SetValue(ChannelsProperty, value); }
		}

		private void newValue_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			Redraw();

			// A Reset event carries no OldItems or NewItems, so for a Reset only Redraw runs.
			if (e.OldItems != null)
				foreach (Channel o in e.OldItems)
					o.Changed -= channel_Changed;

			if (e.NewItems != null)
				foreach (Channel n in e.NewItems)
					n.Changed += channel_Changed;
		}

		private void Redraw()
		{
			// Builds a fresh StackLayout each time with zero spacing, so the label widths alone
			// set the column positions.
			var layout = new StackLayout()
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.Start,
				Spacing = 0
			};

			if (Channels != null)
			{
				layout.Children.AddRange(Channels.Select(x =>
					new FormattedLabel()
					{
						Text = x.SymbolUnit,
						HorizontalTextAlignment = TextAlignment.End,
						WidthRequest = ValuesCell.LabelWidth
					}));
			}

			Content = layout;
		}

		#region Eventhandler
		private void OnChannelsChanged(ReadOnlyObservableCollection<Channel> oldValue, ReadOnlyObservableCollection<Channel> newValue)
		{
			if (oldValue != null)
			{
				((INotifyCollectionChanged)oldValue).CollectionChanged -= newValue_CollectionChanged;
				foreach (Channel c in oldValue)
					c.Changed -= channel_Changed;
			}
			if (newValue != null)
			{
				foreach (Channel c in newValue)
					c.Changed += channel_Changed;

				((INotifyCollectionChanged)newValue).CollectionChanged += newValue_CollectionChanged;

				// A synthetic Reset draws the header for the new collection without touching
				// subscriptions, since they were set just above.
				newValue_CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			}
		}

		private void channel_Changed(object sender, ChangedEventArgs e)
		{
			Redraw();
		}
		#endregion
	}
}
