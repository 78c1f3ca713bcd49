using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelvoTia
{
    /// <summary>
    /// Share panel (shown while Menu is "share"): file type and name of Parameters, then
    /// SaveCommand runs with Parameters. labm, txt and csv are always offered; further types only
    /// while the view in FileTypes names them in its attached FileTypesProvided, e.g. "png".
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShareSettings : ContentView
    {
        public static readonly new BindableProperty MenuProperty =
            BindableProperty.Create("Menu", typeof(string), typeof(ShareSettings), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((ShareSettings)b).IsVisible = (string)n == "share");

        public static readonly BindableProperty ParametersProperty =
            BindableProperty.Create("Parameters", typeof(ShareParameters), typeof(ShareSettings), null,
                propertyChanged: (b, o, n) => ((ShareSettings)b).UpdateFileTypes());

        public static readonly BindableProperty SaveCommandProperty =
            BindableProperty.Create("SaveCommand", typeof(ICommand), typeof(ShareSettings), null);

        public static readonly BindableProperty FileTypesProperty =
            BindableProperty.Create("FileTypes", typeof(View), typeof(ShareSettings), null,
                propertyChanged: (b, o, n) => ((ShareSettings)b).UpdateFileTypes());

        /// <summary>
        /// Comma-separated names of further file types a view can be shared as.
        /// </summary>
        public static readonly BindableProperty FileTypesProvidedProperty =
            BindableProperty.CreateAttached("FileTypesProvided", typeof(string), typeof(ShareSettings), null);

        public ShareSettings()
        {
            InitializeComponent();
            UpdateFileTypes();
        }

        public string Menu
        {
            get { return (string)GetValue(MenuProperty); }
            set { SetValue(MenuProperty, value); }
        }

        public ShareParameters Parameters
        {
            get { return (ShareParameters)GetValue(ParametersProperty); }
            set { SetValue(ParametersProperty, value); }
        }

        public ICommand SaveCommand
        {
            get { return (ICommand)GetValue(SaveCommandProperty); }
            set { SetValue(SaveCommandProperty, value); }
        }

        /// <summary>
        /// The view to be shared, usually the one shown in the menu layout.
        /// </summary>
        public View FileTypes
        {
            get { return (View)GetValue(FileTypesProperty); }
            set { SetValue(FileTypesProperty, value); }
        }

        public static string GetFileTypesProvided(BindableObject view)
        {
            return (string)view.GetValue(FileTypesProvidedProperty);
        }

        public static void SetFileTypesProvided(BindableObject view, string value)
        {
            view.SetValue(FileTypesProvidedProperty, value);
        }

        void UpdateFileTypes()
        {
            var provided = ((FileTypes == null ? null : GetFileTypesProvided(FileTypes)) ?? string.Empty).Split(',').Select(x => x.Trim());
            var types = ShareParameters.FileTypeOrder.Where(x => x != ShareParameters.ShareFileType.png || provided.Contains(x.ToString())).Select(x => x.ToString()).ToList();
            fileTypePicker.ItemsSource = types;
            // A type the view does not provide falls back to the last one offered.
            if (Parameters != null)
                fileTypePicker.SelectedIndex = Math.Min(Parameters.FileTypeIndex, types.Count - 1);
        }

        async void share_Clicked(object sender, EventArgs e)
        {
            var parameters = Parameters;
            if (parameters == null || SaveCommand == null || parameters.FileType == ShareParameters.ShareFileType.none)
                return;
            // The panel is closed first, so that a picture of the view does not show it.
            Menu = null;
            if (SaveCommand is CommandAsync)
                await ((CommandAsync)SaveCommand).ExecuteAsync(parameters);
            else
                SaveCommand.Execute(parameters);
            // The next share gets a new automatic name.
            parameters.FileName = string.Empty;
        }
    }
}
