/*
 * A Xamarin.Forms view for one channel entry that is visible only while its bound ChannelItem
 * reports IsValidY. Assigning Item moves the PropertyChanged subscription from the old item to the
 * new one, so later IsValidY changes keep toggling visibility.
 */
using Xamarin.Forms;
namespace PelvoTia
{
	public partial class CurvesSettingsListEntry : ContentView
	{
		private static BindableProperty ItemProperty;

		private static BindableProperty ShowCurveOptionsProperty;

		public ChannelItem Item
		{
			get
			{
				return (ChannelItem)GetValue(ItemProperty);
			}
			set
			{
				SetValue(ItemProperty, value);
			}
		}

		public bool ShowCurveOptions
		{
			get
			{
				return (bool)GetValue(ShowCurveOptionsProperty);
			}
			set
			{
				SetValue(ShowCurveOptionsProperty, value);
			}
		}

		static CurvesSettingsListEntry()
		{
			ItemProperty = BindableProperty.Create("Item", typeof(ChannelItem), typeof(CurvesSettingsListEntry), null, BindingMode.OneWay, null, OnItemChanged, null, null, null);
			ShowCurveOptionsProperty = BindableProperty.Create("ShowCurveOptions", typeof(bool), typeof(CurvesSettingsListEntry), false, BindingMode.OneWay, null, null, null, null, null);
		}

		public CurvesSettingsListEntry()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Static change callback that forwards to the virtual instance overload, so subclasses can
		/// extend it.
		/// </summary>
		private static void OnItemChanged(BindableObject bindable, object oldValue, object newValue)
		{
			(bindable as CurvesSettingsListEntry).OnItemChanged((ChannelItem)oldValue, (ChannelItem)newValue);
		}

		protected virtual void OnItemChanged(ChannelItem oldItem, ChannelItem newItem)
		{
			if (oldItem != null)
			{
				// Detaching the old item stops it from changing this view's visibility after it is
				// replaced.
				oldItem.PropertyChanged -= OnValidYChanged;
			}
			if (newItem != null)
			{
				newItem.PropertyChanged += OnValidYChanged;
				// When Item becomes null, IsVisible keeps its last value.
				base.IsVisible = newItem.IsValidY;
			}
		}

		protected Grid EntryGrid => entryGrid;

		protected BoxView Marker => marker;

		protected FormattedLabel Label => label;

		protected void OnValidYChanged(object s, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Changes to any other property are ignored.
			if (e.PropertyName == "IsValidY")
			{
				base.IsVisible = Item.IsValidY;
			}
		}
	}
}
