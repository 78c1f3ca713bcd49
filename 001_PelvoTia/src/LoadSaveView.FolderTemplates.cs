/*
 * Builds the grouped folder list's two cell templates: a bold, tappable header per group and an
 * indented plain entry per folder, both showing the bound item's FolderName.
 */
using Xamarin.Forms;

namespace PelvoTia
{
	public partial class LoadSaveView : ContentView
	{
		/// <summary>
		/// Template for the group headers: the folder name in large bold text, tappable
		/// </summary>
		private DataTemplate CreateGroupHeaderTemplate()
		{
			// The factory runs once per created cell, so each cell gets its own label.
			return new DataTemplate(() =>
			{
				var titleLabel = new Label
				{
					FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
					FontAttributes = FontAttributes.Bold,
					Margin = new Thickness(5, 0)
				};
				titleLabel.SetBinding(Label.TextProperty, "FolderName");

				var titleTap = new TapGestureRecognizer();
				// Every header cell gets its own recognizer, all raising OnGroupTitleTapped.
				titleTap.Tapped += OnGroupTitleTapped;
				titleLabel.GestureRecognizers.Add(titleTap);

				return new ViewCell { View = titleLabel };
			});
		}

		/// <summary>
		/// Template for the folder entries
		/// </summary>
		private DataTemplate CreateFolderItemTemplate()
		{
			return new DataTemplate(() =>
			{
				var folderLayout = new StackLayout
				{
					Orientation = StackOrientation.Vertical,
					Margin = new Thickness(10, 5),
					HorizontalOptions = LayoutOptions.Start
				};

				var folderLabel = new Label
				{
					Margin = new Thickness(10, 5)
				};
				// The binding path is a string, so a missing FolderName property leaves the label
				// empty without a compile error.
				folderLabel.SetBinding(Label.TextProperty, "FolderName");
				folderLayout.Children.Add(folderLabel);

				return new ViewCell { View = folderLayout };
			});
		}
	}
}
