/*
 * Shows a horizontal strip with one item for each quantity of the bound inputs and keeps it in
 * step with the inputs collection. Collection events can come from any thread, so each one is
 * handed to the main thread. There, additions create and subscribe items, and removals and resets
 * tear them down. The items dictionary maps each quantity to its item: it blocks duplicates and
 * lets a removal find the item. Each quantity's SelectedChanged keeps SelectedQuantities up to
 * date. Tapping an item opens or closes the selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using WELVAVEX.Api.IOs;
using Xamarin.Forms;

namespace PelvoTia
{
    /// <summary>
    /// Strip with one QuantityMenuItem per quantity of the inputs (each item hides itself while its
    /// quantity is not visible). Selecting an item makes its quantity SelectedQuantity, sets
    /// Selected to the StyleId and SelectedView to the item, which opens the quantity's settings;
    /// selecting it again closes them. SelectedQuantities follows the quantities' Selected flags.
    /// </summary>
    public class CASSYIOsDisplay : ContentView
    {
        /// <summary>
        /// Setting Inputs moves the CollectionChanged subscription from the old collection to the
        /// new one and rebuilds the strip through a Reset.
        /// </summary>
        public static readonly BindableProperty InputsProperty =
            BindableProperty.Create("Inputs", typeof(CASSYIOsNotifyer), typeof(CASSYIOsDisplay), null, propertyChanged: OnInputsChanged);

        /// <summary>
        /// No change handler: Quantity_SelectedChanged reads this on each event. While it is null,
        /// selection flags are not tracked, and a collection set later is filled only by flags that
        /// change after that.
        /// </summary>
        public static readonly BindableProperty SelectedQuantitiesProperty =
            BindableProperty.Create("SelectedQuantities", typeof(ObservableCollection<CASSYQuantity>), typeof(CASSYIOsDisplay), null);

        public static readonly BindableProperty SelectedQuantityProperty =
            BindableProperty.Create("SelectedQuantity", typeof(CASSYQuantity), typeof(CASSYIOsDisplay), null);

        public static readonly BindableProperty SelectedViewProperty =
            BindableProperty.Create("SelectedView", typeof(View), typeof(CASSYIOsDisplay), null, BindingMode.TwoWay);

        public static readonly BindableProperty SelectedProperty =
            BindableProperty.Create("Selected", typeof(string), typeof(CASSYIOsDisplay), null, BindingMode.TwoWay);

        /// <summary>
        /// A new Colors rebinds every existing item; items added later get their binding in AddIOs.
        /// </summary>
        public static readonly BindableProperty ColorsProperty =
            BindableProperty.Create("Colors", typeof(QuantitiesProperties), typeof(CASSYIOsDisplay), null,
                propertyChanged: (b, o, n) => ((CASSYIOsDisplay)b).BindColors());

        readonly StackLayout stack = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
        /// <summary>
        /// Only touched inside main-thread callbacks; holds exactly the quantities shown in the
        /// strip.
        /// </summary>
        readonly Dictionary<CASSYQuantity, QuantityMenuItem> items = new Dictionary<CASSYQuantity, QuantityMenuItem>();

        public CASSYIOsDisplay()
        {
            Content = stack;
        }

        public CASSYIOsNotifyer Inputs
        {
            get { return (CASSYIOsNotifyer)GetValue(InputsProperty); }
            set { SetValue(InputsProperty, value); }
        }

        public ObservableCollection<CASSYQuantity> SelectedQuantities
        {
            get { return (ObservableCollection<CASSYQuantity>)GetValue(SelectedQuantitiesProperty); }
            set { SetValue(SelectedQuantitiesProperty, value); }
        }

        public CASSYQuantity SelectedQuantity
        {
            get { return (CASSYQuantity)GetValue(SelectedQuantityProperty); }
            set { SetValue(SelectedQuantityProperty, value); }
        }

        public View SelectedView
        {
            get { return (View)GetValue(SelectedViewProperty); }
            set { SetValue(SelectedViewProperty, value); }
        }

        public string Selected
        {
            get { return (string)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }

        public QuantitiesProperties Colors
        {
            get { return (QuantitiesProperties)GetValue(ColorsProperty); }
            set { SetValue(ColorsProperty, value); }
        }

        static void OnInputsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var display = (CASSYIOsDisplay)bindable;
            if (oldValue != null)
                ((CASSYIOsNotifyer)oldValue).CollectionChanged -= display.Inputs_CollectionChanged;
            if (newValue != null)
                ((CASSYIOsNotifyer)newValue).CollectionChanged += display.Inputs_CollectionChanged;
            // The Reset also runs when the new value is null; the strip is then emptied and
            // nothing is added.
            display.Inputs_CollectionChanged(newValue, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Inputs change on the device thread; the strip is changed on the main thread.
        /// </summary>
        void Inputs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The action runs later, so the Reset branch reads Inputs as it is then, not as it was
            // when the event was raised.
            Device.BeginInvokeOnMainThread(() =>
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        AddIOs(e.NewItems);
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        // Each IO is locked while its quantities are enumerated, as in AddIOs.
                        foreach (CASSYIO io in e.OldItems)
                            lock (io)
                                foreach (CASSYQuantity quantity in io)
                                    RemoveQuantity(quantity);
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        // The keys are copied first because RemoveQuantity changes the dictionary,
                        // and enumerating it directly would throw.
                        foreach (var quantity in new List<CASSYQuantity>(items.Keys))
                            RemoveQuantity(quantity);
                        if (Inputs != null)
                            AddIOs(new List<CASSYIO>(Inputs));
                        break;
                }
            });
        }

        void AddIOs(IList ios)
        {
            foreach (CASSYIO io in ios)
                lock (io)
                    foreach (CASSYQuantity quantity in io)
                        if (!items.ContainsKey(quantity))
                        {
                            var item = new QuantityMenuItem { Quantity = new CASSYQuantitiyNotifyer(quantity) };
                            item.ItemSelected += Item_ItemSelected;
                            items.Add(quantity, item);
                            stack.Children.Add(item);
                            BindColor(quantity, item);
                            // Subscribing and then calling the handler once puts an already
                            // selected quantity into SelectedQuantities at once.
                            quantity.SelectedChanged += Quantity_SelectedChanged;
                            Quantity_SelectedChanged(quantity, EventArgs.Empty);
                        }
        }

        void RemoveQuantity(CASSYQuantity quantity)
        {
            QuantityMenuItem item;
            // An unknown quantity is ignored, so removing the same quantity twice does nothing.
            if (!items.TryGetValue(quantity, out item))
                return;
            items.Remove(quantity);
            stack.Children.Remove(item);
            item.ItemSelected -= Item_ItemSelected;
            // Clearing the quantity also ends the item's "toggle settings" subscription.
            item.Quantity = null;
            quantity.SelectedChanged -= Quantity_SelectedChanged;
            // If the removed item was the open one, the selection is cleared so SelectedView does
            // not refer to an item that is no longer in the strip.
            if (SelectedView == item)
            {
                Selected = null;
                SelectedView = null;
            }
        }

        void BindColors()
        {
            foreach (var pair in items)
                BindColor(pair.Key, pair.Value);
        }

        void BindColor(CASSYQuantity quantity, QuantityMenuItem item)
        {
            if (Colors != null)
                item.SetBinding(QuantityMenuItem.ColorProperty, new Binding("Value", BindingMode.OneWay, source: Colors[quantity, "Color"]));
            else
                item.RemoveBinding(QuantityMenuItem.ColorProperty);
        }

        void Quantity_SelectedChanged(object sender, EventArgs e)
        {
            var quantity = (CASSYQuantity)sender;
            // Membership in items is checked on the main thread. A quantity is added only if it is
            // still shown and not yet listed; a deselected one is removed whether shown or not.
            Device.BeginInvokeOnMainThread(() =>
            {
                var selectedQuantities = SelectedQuantities;
                if (selectedQuantities == null)
                    return;
                if (quantity.Selected && items.ContainsKey(quantity) && !selectedQuantities.Contains(quantity))
                    selectedQuantities.Add(quantity);
                else if (!quantity.Selected)
                    selectedQuantities.Remove(quantity);
            });
        }

        void Item_ItemSelected(object sender, EventArgs e)
        {
            var item = (QuantityMenuItem)sender;
            // Tapping the open item a second time closes it.
            if (SelectedView == item)
            {
                Selected = null;
                SelectedView = null;
                return;
            }
            SelectedQuantity = item.Quantity.Quantity;
            // Selected gets this display's StyleId, not the item's, so every item of the strip
            // reports the same name.
            Selected = StyleId;
            SelectedView = item;
        }
    }
}
