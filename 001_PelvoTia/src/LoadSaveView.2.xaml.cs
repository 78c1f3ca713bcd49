using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelvoTia
{
    public partial class LoadSaveView : ContentView
    {
        private sealed partial class dd
        {
            /// <summary>
            /// Builds one list row: a context menu, an image column 80 units wide and a text
            /// column. Each call returns a fresh ViewCell, so the template can be used for every
            /// row.
            /// </summary>
            internal object LoadDataTemplate()
            {
                ViewCell cell = new ViewCell();
                // Only the iOS row height is fixed at 66; on other platforms the cell height stays
                // at its default.
                OnPlatform<double> platform = new OnPlatform<double>();
                platform.iOS = 66.0;
                cell.Height = platform;

                MenuItem item2 = new MenuItem();
                item2.Text = Translate("LoadSettings");
                item2.Clicked += new System.EventHandler(root.loadSettings_Clicked);
                // The "." binding passes the whole bound entry to the click handler, so one shared
                // handler knows which row was pressed.
                item2.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                cell.ContextActions.Add(item2);

                MenuItem item4 = new MenuItem();
                item4.Text = Translate("LoadValues");
                item4.Clicked += new System.EventHandler(root.loadValues_Clicked);
                item4.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                cell.ContextActions.Add(item4);

                MenuItem item6 = new MenuItem();
                item6.Text = Translate("Delete");
                // Marks Delete as destructive so the platform can style it apart from the two load
                // actions.
                item6.IsDestructive = true;
                item6.Clicked += new System.EventHandler(root.delete_Clicked);
                item6.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                cell.ContextActions.Add(item6);

                Grid grid = new Grid();
                grid.Padding = new Thickness(10.0, 0.0);
                ColumnDefinition definition = new ColumnDefinition();
                definition.Width = new GridLength(80.0);
                grid.ColumnDefinitions.Add(definition);
                ColumnDefinition definition2 = new ColumnDefinition();
                definition2.Width = GridLength.Star;
                grid.ColumnDefinitions.Add(definition2);

                // Looked up once per template load and shared by both height bindings; if no
                // resource is found the result is null and the bindings use the raw heights.
                IValueConverter imageSizeConverter = FindImageSizeConverter();

                StackLayout layout = new StackLayout();
                layout.Orientation = StackOrientation.Vertical;
                Grid.SetColumn(layout, 0);
                layout.Spacing = 0.0;
                layout.Margin = new Thickness(3.0);
                layout.Padding = new Thickness(0.0);

                Image image = new Image();
                image.SetBinding(Image.SourceProperty, new Binding("ImageAsSource"));
                image.Margin = new Thickness(0.0);
                image.SetBinding(VisualElement.HeightRequestProperty, new Binding("ImageHeight", converter: imageSizeConverter));
                image.HorizontalOptions = LayoutOptions.Start;
                layout.Children.Add(image);

                BoxView view = new BoxView();
                view.BackgroundColor = Color.Transparent;
                view.Margin = new Thickness(0.0);
                // A transparent spacer sized from RemainingImageHeight, so the image plus the
                // spacer fill a fixed column height whatever the preview's height.
                view.SetBinding(VisualElement.HeightRequestProperty, new Binding("RemainingImageHeight", converter: imageSizeConverter));
                layout.Children.Add(view);
                grid.Children.Add(layout);

                StackLayout layout2 = new StackLayout();
                layout2.Orientation = StackOrientation.Vertical;
                Grid.SetColumn(layout2, 1);
                layout2.Padding = new Thickness(10.0, 5.0);
                layout2.HorizontalOptions = LayoutOptions.StartAndExpand;

                Label label = new Label();
                label.SetBinding(Label.TextProperty, new Binding("Name"));
                DataTrigger trigger = new DataTrigger(typeof(Label));
                trigger.Binding = new Binding("Name");
                // Hides the name label when Name is exactly the empty string; a null Name does not
                // match this trigger.
                trigger.Value = "";
                Setter setter = new Setter();
                setter.Property = VisualElement.IsVisibleProperty;
                setter.Value = false;
                trigger.Setters.Add(setter);
                label.Triggers.Add(trigger);
                layout2.Children.Add(label);

                Label label2 = new Label();
                label2.SetBinding(Label.TextProperty, new Binding("FileName"));
                label2.FontAttributes = FontAttributes.Italic;
                DataTrigger trigger2 = new DataTrigger(typeof(Label));
                trigger2.Binding = new Binding("HasGUID");
                // The value is the string "True", so the file name is hidden only when HasGUID's
                // value equals that string.
                trigger2.Value = "True";
                Setter setter2 = new Setter();
                setter2.Property = VisualElement.IsVisibleProperty;
                setter2.Value = false;
                trigger2.Setters.Add(setter2);
                label2.Triggers.Add(trigger2);
                layout2.Children.Add(label2);
                grid.Children.Add(layout2);

                cell.View = grid;
                return cell;
            }

            private static string Translate(string key)
            {
                TranslateExtension extension = new TranslateExtension();
                extension.Text = key;
                // Calls the markup extension directly with no service provider to get the
                // translated text outside XAML.
                return (string)((IMarkupExtension)extension).ProvideValue(null);
            }

            private IValueConverter FindImageSizeConverter()
            {
                object converter;
                // Page resources take precedence over application resources with the same key.
                if (root.Resources != null && root.Resources.TryGetValue("imageSizeConverter", out converter))
                {
                    return (IValueConverter)converter;
                }
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue("imageSizeConverter", out converter))
                {
                    return (IValueConverter)converter;
                }
                return null;
            }
        }
    }
}
