/*
 * Builds the list row for a saved document in code: a ViewCell with three context actions and a
 * two-column grid with an image on the left and text on the right. Each menu item sends the row's
 * own item as its CommandParameter and passes clicks to handlers on root, so those handlers can
 * tell which document was picked. The image and a transparent spacer below it share one size
 * converter, looked up in root's resources first and then in the application's. The name label
 * hides when the name is empty, and the file-name label hides when HasGUID is true.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelvoTia
{
    public partial class LoadSaveView : ContentView
    {
        private sealed partial class DocumentCellTemplate
        {
            internal object LoadDataTemplate()
            {
                ViewCell cell = new ViewCell();
                // Only iOS gets a value here, so the 66-unit row height applies on iOS alone.
                OnPlatform<double> platform = new OnPlatform<double>();
                platform.iOS = 66.0;
                cell.Height = platform;

                MenuItem loadSettingsItem = new MenuItem();
                loadSettingsItem.Text = Translate("LoadSettings");
                loadSettingsItem.Clicked += root.loadSettings_Clicked;
                // Binding "." binds to the whole binding context, the row's item, not to one of
                // its properties.
                loadSettingsItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                cell.ContextActions.Add(loadSettingsItem);

                MenuItem loadValuesItem = new MenuItem();
                loadValuesItem.Text = Translate("LoadValues");
                loadValuesItem.Clicked += root.loadValues_Clicked;
                loadValuesItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                cell.ContextActions.Add(loadValuesItem);

                MenuItem deleteItem = new MenuItem();
                deleteItem.Text = Translate("Delete");
                // IsDestructive marks Delete as the destructive action, and platforms style it
                // apart from the other two.
                deleteItem.IsDestructive = true;
                deleteItem.Clicked += root.delete_Clicked;
                deleteItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                cell.ContextActions.Add(deleteItem);

                Grid grid = new Grid();
                grid.Padding = new Thickness(10.0, 0.0);
                ColumnDefinition imageColumn = new ColumnDefinition();
                // The image column is a fixed 80 units wide, and the star column gives the text
                // all the width left over.
                imageColumn.Width = new GridLength(80.0);
                grid.ColumnDefinitions.Add(imageColumn);
                ColumnDefinition textColumn = new ColumnDefinition();
                textColumn.Width = GridLength.Star;
                grid.ColumnDefinitions.Add(textColumn);

                // This is looked up once per cell and shared by both height bindings. If it is
                // null, those bindings pass ImageHeight and RemainingImageHeight through with no
                // conversion.
                IValueConverter imageSizeConverter = FindImageSizeConverter();

                StackLayout imageLayout = new StackLayout();
                imageLayout.Orientation = StackOrientation.Vertical;
                Grid.SetColumn(imageLayout, 0);
                imageLayout.Spacing = 0.0;
                imageLayout.Margin = new Thickness(3.0);
                imageLayout.Padding = new Thickness(0.0);

                Image image = new Image();
                image.SetBinding(Image.SourceProperty, new Binding("ImageAsSource"));
                image.Margin = new Thickness(0.0);
                image.SetBinding(VisualElement.HeightRequestProperty, new Binding("ImageHeight", converter: imageSizeConverter));
                image.HorizontalOptions = LayoutOptions.Start;
                imageLayout.Children.Add(image);

                // The spacer is transparent, so it only reserves RemainingImageHeight of space
                // below the image.
                BoxView imageSpacer = new BoxView();
                imageSpacer.BackgroundColor = Color.Transparent;
                imageSpacer.Margin = new Thickness(0.0);
                imageSpacer.SetBinding(VisualElement.HeightRequestProperty, new Binding("RemainingImageHeight", converter: imageSizeConverter));
                imageLayout.Children.Add(imageSpacer);
                grid.Children.Add(imageLayout);

                StackLayout textLayout = new StackLayout();
                textLayout.Orientation = StackOrientation.Vertical;
                Grid.SetColumn(textLayout, 1);
                textLayout.Padding = new Thickness(10.0, 5.0);
                textLayout.HorizontalOptions = LayoutOptions.StartAndExpand;

                Label nameLabel = new Label();
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                DataTrigger emptyNameTrigger = new DataTrigger(typeof(Label));
                emptyNameTrigger.Binding = new Binding("Name");
                // The trigger matches only the empty string. A null Name does not fire it and
                // leaves the label visible.
                emptyNameTrigger.Value = "";
                Setter hideNameSetter = new Setter();
                hideNameSetter.Property = VisualElement.IsVisibleProperty;
                hideNameSetter.Value = false;
                emptyNameTrigger.Setters.Add(hideNameSetter);
                nameLabel.Triggers.Add(emptyNameTrigger);
                textLayout.Children.Add(nameLabel);

                Label fileNameLabel = new Label();
                fileNameLabel.SetBinding(Label.TextProperty, new Binding("FileName"));
                fileNameLabel.FontAttributes = FontAttributes.Italic;
                DataTrigger hasGuidTrigger = new DataTrigger(typeof(Label));
                hasGuidTrigger.Binding = new Binding("HasGUID");
                // This fires when HasGUID is true, so the italic file name shows only for
                // documents without one.
                hasGuidTrigger.Value = "True";
                Setter hideFileNameSetter = new Setter();
                hideFileNameSetter.Property = VisualElement.IsVisibleProperty;
                hideFileNameSetter.Value = false;
                hasGuidTrigger.Setters.Add(hideFileNameSetter);
                fileNameLabel.Triggers.Add(hasGuidTrigger);
                textLayout.Children.Add(fileNameLabel);
                grid.Children.Add(textLayout);

                cell.View = grid;
                return cell;
            }

            private static string Translate(string key)
            {
                TranslateExtension extension = new TranslateExtension();
                extension.Text = key;
                // The extension is given no service provider, and its result is cast to string as
                // the translated text for key.
                return (string)extension.ProvideValue(null);
            }

            private IValueConverter FindImageSizeConverter()
            {
                object converter;
                // Checking root first means a converter defined on the view wins over one with the
                // same key at application level.
                if (root.Resources != null && root.Resources.TryGetValue("imageSizeConverter", out converter))
                {
                    return (IValueConverter)converter;
                }
                // Each null check guards the case where there is no current application or it has
                // no resources, so the method falls through to null instead of throwing.
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue("imageSizeConverter", out converter))
                {
                    return (IValueConverter)converter;
                }
                return null;
            }
        }
    }
}
