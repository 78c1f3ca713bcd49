/*
 * A Xamarin.Forms list view that turns item taps into calls on a bindable command and clears the
 * selection whenever one is made, so rows do not stay selected. The constructor wires both
 * handlers. The tap handler passes the tapped item as the command parameter. RequestedCASSY is a
 * bindable CASSYTypes value, None by default, that the shown code only stores and returns.
 */
using System.Windows.Input;
using WELVAVEX.Api;
using Xamarin.Forms;

namespace PelvoTia
{
    public class CommandListView : ListView
    {
        public static readonly BindableProperty TappedCommandProperty =
            BindableProperty.Create("TappedCommand", typeof(ICommand), typeof(CommandListView), null, BindingMode.OneWay);

        public CommandListView()
        {
            ItemTapped += CommandListView_ItemTapped;
            ItemSelected += CommandListView_ItemSelected;
        }

        public static readonly BindableProperty RequestedCASSYProperty =
            BindableProperty.Create("RequestedCASSY", typeof(CASSYTypes), typeof(CommandListView), CASSYTypes.None, BindingMode.OneWay);

        public CASSYTypes RequestedCASSY
        {
            get { return (CASSYTypes)GetValue(RequestedCASSYProperty); }
            set { SetValue(RequestedCASSYProperty, value); }
        }

        public ICommand TappedCommand
        {
            get { return (ICommand)GetValue(TappedCommandProperty); }
            set { SetValue(TappedCommandProperty, value); }
        }

        //deselect when returning (uwp1)
        void CommandListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection right after it is made lets the same row be selected again
            // later; taps still reach the command through ItemTapped.
            SelectedItem = null;
        }

        //handle taps as commands
        void CommandListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // CanExecute is asked with the tapped item, so the command can refuse particular
            // items; with no command bound, a tap does nothing.
            if (TappedCommand != null && TappedCommand.CanExecute(e.Item))
            {
                TappedCommand.Execute(e.Item);
            }
        }
    }
}
