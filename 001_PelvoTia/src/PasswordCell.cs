/*
 * Builds a table cell that shows a localized "Password" label and a masked text entry, with the
 * entry's text two-way bound to the cell's own Password bindable property. The label and entry sit
 * side by side in a grid on iOS and other platforms, and are stacked in two rows on UWP, with
 * margins and column widths chosen per platform.
 */
using Xamarin.Forms;

namespace PelvoTia
{
  public class PasswordCell : ViewCell
  {
    /// <summary>
    /// The default is an empty string, and the mode is two-way, so a page binding to this property
    /// gets the user's typing written back.
    /// </summary>
    public static BindableProperty PasswordProperty =
        BindableProperty.Create(nameof(Password), typeof(string), typeof(PasswordCell), string.Empty, BindingMode.TwoWay);

    public string Password
    {
      get { return (string)GetValue(PasswordProperty); }
      set { SetValue(PasswordProperty, value); }
    }

    /// <summary>
    /// Picks the grid's outer padding per platform: iOS gets 15 left, 7 top and 15 right, UWP none,
    /// and the rest 15 left and 10 right.
    /// </summary>
    private static Thickness Margin()
    {
      switch (Device.RuntimePlatform)
      {
        case Device.iOS:
          return new Thickness(15.0f, 7.0f, 15.0f, 0.0f);

        case Device.UWP: 
          return new Thickness(0.0f);

        default:
          return new Thickness(15.0f, 0.0f, 10.0f, 0.0f);
      }
    }

    public PasswordCell()
    {
      var nameLabel = new Label { Text = Localization.Translate("Password") };
      if (Device.RuntimePlatform == Device.UWP)
      {
        nameLabel.FontAttributes = FontAttributes.Bold;
      }

      var entryField = new Entry { Keyboard = Keyboard.Plain, IsPassword = true };
      // The binding source is the cell itself, so the entry text and Password stay in step in both
      // directions.
      entryField.SetBinding(Entry.TextProperty, new Binding("Password", BindingMode.TwoWay, source: this));

      var grid = new Grid { Margin = Margin() };
      ColumnDefinition c0, c1;
      switch (Device.RuntimePlatform)
      {
        case Device.iOS:
          // On iOS the label and entry split the width 27 to 73; the default case gives the label
          // its natural width and the entry the rest.
          c0 = new ColumnDefinition { Width = new GridLength(0.27, GridUnitType.Star) };
          c1 = new ColumnDefinition { Width = new GridLength(0.73, GridUnitType.Star) };
          break;

        case Device.UWP:
          c0 = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };
          c1 = new ColumnDefinition { Width = new GridLength(0, GridUnitType.Absolute) };
          break;

        default:
          c0 = new ColumnDefinition { Width = GridLength.Auto };
          c1 = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };
          break;
      }

      var rd = new RowDefinition { Height = GridLength.Auto };
      grid.ColumnDefinitions.Add(c0);
      grid.RowDefinitions.Add(rd);
      grid.Children.Add(nameLabel, 0, 0);

      // On UWP the entry goes into a second row under the label with no gap; elsewhere a second
      // column is added and the label is centred beside the entry.
      if (Device.RuntimePlatform == Device.UWP)
      {
        grid.RowDefinitions.Add(rd);
        grid.RowSpacing = 0;
        nameLabel.VerticalOptions = LayoutOptions.Start;
        grid.Children.Add(entryField, 0, 1);
      }
      else
      {
        grid.ColumnDefinitions.Add(c1);
        nameLabel.VerticalOptions = LayoutOptions.Center;
        grid.Children.Add(entryField, 1, 0);
      }

      View = grid;
    }
  }
}
