using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace PelvoTia
{
    [ContentProperty("Children")]
    public partial class MenuLayout : PullUpView, IViewContainer<View>, IToggleCommand
    {
        /// <summary>
        /// The default value is a do-nothing Command, so ToggleTo and button_Clicked can call
        /// CanExecute and Execute without a null check; that one default instance is shared by
        /// every MenuLayout.
        /// </summary>
        public static BindableProperty ToggleCommandProperty = BindableProperty.Create("ToggleCommand", typeof(ICommand), typeof(MenuLayout), new Command(() => { }), BindingMode.OneWay);

        /// <summary>
        /// Only code holding this key can write CurrentView, so outside code can read it through
        /// CurrentViewProperty but only the private setter, called from ToggleTo, changes it.
        /// </summary>
        private static BindablePropertyKey CurrentViewPropertyKey = BindableProperty.CreateReadOnly("CurrentView", typeof(View), typeof(MenuLayout), null, BindingMode.OneWayToSource);
        public static BindableProperty CurrentViewProperty = CurrentViewPropertyKey.BindableProperty;

        /// <summary>
        /// ViewName is attached both to child views and to MenuButtons; a button and a view with
        /// the same name are paired by ToggleTo.
        /// </summary>
        public static BindableProperty ViewNameProperty = BindableProperty.CreateAttached("ViewName", typeof(string), typeof(MenuLayout), null, BindingMode.OneWay);

        public static BindableProperty HideMenuBarProperty = BindableProperty.Create("HideMenuBar", typeof(bool), typeof(MenuLayout), false, BindingMode.OneWay);

        /// <summary>
        /// Is a process "busy" ?
        /// </summary>
        private bool isBusy;
        /// <summary>
        /// IsBusy is a plain field with a manual change notification, not a bindable property.
        /// </summary>
        public bool IsBusy
        {
            get { return isBusy; }
            set { isBusy = value;  OnPropertyChanged("IsBusy"); }
        }

        public bool HideMenuBar
        {
            get { return (bool) GetValue(HideMenuBarProperty); }
            set { SetValue(HideMenuBarProperty, value); }
        }

        private MenuButton currentButton;

        /// <summary>
        /// Content of different menu items
        /// </summary>
        private ObservableCollection<View> children = new ObservableCollection<View>();
        /// <summary>
        /// Filled from children_CollectionChanged; adding a second child with a ViewName already
        /// present makes Dictionary.Add throw.
        /// </summary>
        private Dictionary<string, View> childrenNames = new Dictionary<string, View>();

        private ObservableCollection<MenuButton> menuItems = new ObservableCollection<MenuButton>();

        public MenuLayout()
        {
            // Runs before the handlers below, which use the XAML-named elements menu, menuContent,
            // scroll and logoLayout.
            InitializeComponent();

            // monitor children and menuItems
            children.CollectionChanged += children_CollectionChanged;
            menuItems.CollectionChanged += menuItems_CollectionChanged;

            // storing window width to check for big screen / small screen
            SizeChanged += OnSizeChanged;

            // A "toggle menu" message carries a ViewName and switches to it, with the scroll to
            // its button waiting 500 ms.
            MessagingCenter.Subscribe<string>(this, "toggle menu", (s) =>
            {
                ToggleTo(s, 500);
            });
        }

        /// <summary>
        /// Children property binding
        /// </summary>
        public IList<View> Children
        {
            get { return children; }
        }

        public IList<MenuButton> MenuItems
        {
            get { return menuItems; }
        }

        public ICommand ToggleCommand
        {
            get { return (ICommand)GetValue(ToggleCommandProperty); }
            set
            {
                SetValue(ToggleCommandProperty, value);
            }
        }

        public View CurrentView
        {
            get { return (View)GetValue(CurrentViewProperty); }
            private set { SetValue(CurrentViewPropertyKey, value); }
        }

        public string Version
        {
            get
            {
                // Reads the embedded rev.txt resource: a name line, a line of dot-separated
                // numbers and a line of colon-separated numbers.
                var assembly = typeof(MenuLayout).GetTypeInfo().Assembly;
                using (var stream = new System.IO.StreamReader(assembly.GetManifestResourceStream("PelvoTia.Resources.rev.txt")))
                {
                    var app = stream.ReadLine().Trim();
                    var dateString = stream.ReadLine().Split('.');
                    int number = int.Parse(dateString[0]) + 31 * int.Parse(dateString[1]) + 372 * (int.Parse(dateString[2]) - 2016);
                    number *= 10000;
                    var timeString = stream.ReadLine().Split(':');
                    // A third line of 9:15 adds 15 + 900 = 915, so the result is the name followed
                    // by "+660915".
                    number += int.Parse(timeString[1]) + int.Parse(timeString[0]) * 100;
                    return app + "+" + number;
                }
            }
        }

        public static string GetViewName(BindableObject view)
        {
            return (string)view.GetValue(ViewNameProperty);
        }

        public static void SetViewName(BindableObject view, string value)
        {
            view.SetValue(ViewNameProperty, value);
        }

        /// <summary>
        /// Does nothing for an unknown name or for the view already shown. Otherwise it hides every
        /// named child, shows the target, and marks only the buttons sharing its name as Activated.
        /// If no button matches, currentButton keeps the previous one.
        /// </summary>
        public void ToggleTo(string name, int autoScrollDelay = 0)
        {
            if (name == null) { return; }
            if (childrenNames.ContainsKey(name))
            {
              
                if (menuContent.Content != childrenNames[name])
                {
                    foreach (var child in childrenNames.Values)
                    {
                        child.IsVisible = false;
                    }
                    menuContent.Content = childrenNames[name];
                    menuContent.Content.IsVisible = true;
                   
                    CurrentView = menuContent.Content;

                    foreach (MenuButton b in menuItems)
                    {
                        b.Activated = GetViewName(b) == name;
                        if (b.Activated)
                        {
                            currentButton = b;
                        }
                    }
                    // Passes false as the parameter, unlike the click on an already shown item,
                    // which passes null.
                    if (ToggleCommand.CanExecute(false)) ToggleCommand.Execute(false);
                    // Scrolls to the active button, waiting autoScrollDelay milliseconds first.
                    ScrollToButton(currentButton, autoScrollDelay);
                }
            }
        }

        /// <summary>
        /// Clicking a button for a different view switches to it. Clicking the button of the view
        /// already shown only runs ToggleCommand, which leaves the choice of what to do to the
        /// binder.
        /// </summary>
        void button_Clicked(object sender, EventArgs e)
        {
            // switch to the children matching the ContentView
            // if user clicks on the visible item, toggle the menu
            string name = GetViewName((MenuButton)sender);
            if (name != null)
            {
                if (childrenNames.ContainsKey(name))
                {
                    if (menuContent.Content != childrenNames[name])
                    {
                        ToggleTo(name);
                    }
                    else
                    {
                        if (ToggleCommand.CanExecute(null)) ToggleCommand.Execute(null);
                    }
                }
            }
        }

        private void children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var c in e.NewItems)
                {
                    var view = (View)c;
                    // Every added child starts hidden. A child without a ViewName is never entered
                    // in childrenNames and so can never be shown.
                    view.IsVisible = false;
                    var name = GetViewName(view);
                    if (name != null)
                    {
                        // The first named child also triggers ToggleTo, so a view and its button
                        // are active from the start.
                        childrenNames.Add(name, view);
                        // bugfix: to set initial active menu item and view, execute menu toggle command => set first view to page 1
                        if (childrenNames.Count == 1)
                            ToggleTo(name);
                    }
                }
            }
            // Removal only drops the name; menuContent.Content and CurrentView keep a removed view
            // if it was showing. Other actions, such as Reset, are not handled.
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var c in e.OldItems)
                {
                    var name = GetViewName((View)c);
                    if (name != null)
                    {
                        childrenNames.Remove(name);
                    }
                }
            }
        }

        void menuItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // add to menu stackLayout
                foreach (MenuButton m in e.NewItems)
                {
                    // Each added button goes into the menu layout and gets the click handler.
                    menu.Children.Add(m);
                    m.Clicked += button_Clicked;
                }
            }
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // remove from menu stackLayout
                foreach (MenuButton m in e.OldItems)
                {
                    // Removed buttons leave the layout, but their Clicked handler stays attached.
                    menu.Children.Remove(m);
                }
            }
            // Runs after any change to the items, with a 500 ms wait for the layout to update.
            ScrollToButton(currentButton, 500);
        }

        private void tellerix_tapped(object sender, EventArgs e)
        {
            ToggleTo("About");
        }

        protected void OnSizeChanged(object s, EventArgs e)
        {
			if (Device.Idiom == TargetIdiom.Tablet)
			{
                // Only on tablets: the menu bar is hidden when the width exceeds the height.
                HideMenuBar = Width > Height;
			}
            // The logo shows only if the width is more than eight times the ButtonSize application
            // resource.
            logoLayout.IsVisible = Width > 8 * Convert.ToDouble((Application.Current.Resources["ButtonSize"]));
            ScrollToButton(currentButton, 500);
        }

        /// <summary>
        /// async void, so callers never wait and exceptions here are not passed back to them. The
        /// optional delay runs first, before the scroll.
        /// </summary>
        private async void ScrollToButton(MenuButton button, int delay = 0)
        {
            if (delay > 0)
            {
                await Task.Delay(delay);
            }

            // Skips a null currentButton, since none is set before the first ToggleTo, and skips a
            // button that was removed from the menu.
            if (!(menuItems.Contains(button))) return;

            await scroll.ScrollToAsync(button, ScrollToPosition.MakeVisible, true);
        }
    }
}
