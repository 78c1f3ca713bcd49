/*
 * Restyles the inherited entry grid as a 5-unit column beside a star-sized column with an extra
 * 10-unit row, and moves a red, 30-wide marker into column 1, row 1.
 */
using Xamarin.Forms;
using Plugin.Settings;

namespace PelvoTia
{
	public class CurvesSettingsXListEntry : CurvesSettingsListEntry
	{
		public CurvesSettingsXListEntry()
		{
            for(int count = 2; count<EntryGrid.ColumnDefinitions.Count; count++)
            {
                EntryGrid.ColumnDefinitions.RemoveAt(count);
            }
            EntryGrid.ColumnDefinitions[0].Width = 5;
            EntryGrid.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
            EntryGrid.RowDefinitions.Add(new RowDefinition { Height = 10 });
            EntryGrid.RowSpacing = 0;
            Grid.SetColumn(Marker, 1);
            Grid.SetRow(Marker, 1);
            Marker.WidthRequest = 30;
            Marker.BackgroundColor = (Color)Application.Current.Resources["LDred"];
		}
        /// <summary>
        /// Overridden with an empty body, so an item change runs no code here.
        /// </summary>
        protected override void OnItemChanged(ChannelItem oldItem, ChannelItem newItem)
        {
        }
    }
}
