/*
 * Keeps one child view per quantity in quantitiesStack, in step with the single Quantity property,
 * the Quantities collection and each quantity's Selected flag. quantityDict maps each quantity to
 * its view, so AddQuantity and RemoveQuantity skip duplicates and unknown items. Each add
 * subscribes to the quantity's SelectedChanged event, and each remove unsubscribes. Changes arrive
 * through the bindable-property callbacks and, once a collection is bound, through its
 * CollectionChanged events. Menu only toggles the control's visibility.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections.Generic;
using WELVAVEX.Api.IOs;
using Xamarin.Forms;

namespace PelvoTia
{
	public partial class QuantitiesSettings: ContentView
	{
		public QuantitiesSettings()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Assigning a new Quantity removes the previous value's view and then adds one for the new
		/// value, in the same dictionary as the views from Quantities.
		/// </summary>
		public static readonly BindableProperty QuantityProperty =
			BindableProperty.Create(nameof(Quantity), typeof(CASSYQuantity), typeof(QuantitiesSettings), null, BindingMode.TwoWay, null, OnQuantityChanged);

		public static readonly BindableProperty MenuProperty =
			BindableProperty.Create(nameof(Menu), typeof(string), typeof(QuantitiesSettings), null, BindingMode.TwoWay, null, (bindable, oldValue, newValue) => OnMenuChanged(bindable, (string)oldValue, (string)newValue) );

		public static readonly BindableProperty QuantitiesProperty =
			BindableProperty.Create(nameof(Quantities), typeof(ObservableCollection<CASSYQuantity>), typeof(QuantitiesSettings), null, BindingMode.TwoWay, null, OnQuantitiesChanged);

		/// <summary>
		/// A quantity that is a key here has exactly one view in quantitiesStack and one
		/// SelectedChanged handler attached.
		/// </summary>
		Dictionary<CASSYQuantity, View> quantityDict = new Dictionary<CASSYQuantity, View>();


		public CASSYQuantity Quantity
		{
			get { return (CASSYQuantity)GetValue(QuantityProperty); }
			set { SetValue(QuantityProperty, value); }
		}

		public ObservableCollection<CASSYQuantity> Quantities
		{
			get { return (ObservableCollection<CASSYQuantity>)GetValue(QuantitiesProperty); }
			set { SetValue(QuantitiesProperty, value); }
		}

		public string Menu
		{
			get { return (string)GetValue(MenuProperty); }
			set { SetValue(MenuProperty, value); }
		}

		static void OnQuantityChanged(BindableObject bindable, object oldValue, object newValue)
		{
			(bindable as QuantitiesSettings).RemoveQuantity(oldValue as CASSYQuantity);
			(bindable as QuantitiesSettings).AddQuantity(newValue as CASSYQuantity);
		}

		/// <summary>
		/// The control is visible only when the new value equals the literal tested below; null or
		/// any other value hides it.
		/// </summary>
		static void OnMenuChanged(BindableObject bindable, string oldValue, string newValue)
		{
			var setting = bindable as QuantitiesSettings;
			if (newValue != null && newValue == "cassyios") {
				setting.IsVisible = true;
				return;
			}
			setting.IsVisible = false;
		}

		/// <summary>
		/// Detaches the old collection and removes its items' views before hooking the new one.
		/// Views are added for items the new collection already holds, since no Add events will
		/// report them.
		/// </summary>
		static void OnQuantitiesChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var setting = bindable as QuantitiesSettings;
			if (oldValue != null){
				((ObservableCollection<CASSYQuantity>)oldValue).CollectionChanged -= setting.Quantities_CollectionChanged;
				foreach (CASSYQuantity quantity in (ObservableCollection<CASSYQuantity>)oldValue)
					setting.RemoveQuantity(quantity);
			}
			if (newValue != null) {
				((ObservableCollection<CASSYQuantity>)newValue).CollectionChanged += setting.Quantities_CollectionChanged;
				foreach (CASSYQuantity quantity in (ObservableCollection<CASSYQuantity>)newValue)
					setting.AddQuantity(quantity);
			}
		}

		/// <summary>
		/// A quantity loses its view only when its Selected flag turns false; the sender must be a
		/// CASSYQuantity.
		/// </summary>
		void Quantity_SelectedChanged(object sender, EventArgs e)
		{
			var quantity = sender as CASSYQuantity;
			if (!quantity.Selected){
				RemoveQuantity(quantity);
			}
		}

		/// <summary>
		/// Null and untracked quantities are ignored, so a repeated remove does nothing.
		/// </summary>
		void RemoveQuantity(CASSYQuantity quantity)
		{
			if (quantity != null && quantityDict.ContainsKey(quantity)){
				quantitiesStack.Children.Remove(quantityDict[quantity]);
				quantityDict.Remove(quantity);
				quantity.SelectedChanged -= Quantity_SelectedChanged;
			}
		}

		/// <summary>
		/// Null and already tracked quantities are ignored, so a quantity that arrives through both
		/// Quantity and Quantities gets one view.
		/// </summary>
		void AddQuantity(CASSYQuantity quantity)
		{
			if (quantity != null && !quantityDict.ContainsKey(quantity)){
				var setting = new QuantitySettings() { Quantity = quantity };
				quantityDict.Add(quantity,setting);
				quantitiesStack.Children.Add(setting);
				quantity.SelectedChanged += Quantity_SelectedChanged;
			}
		}


		void Quantities_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					foreach (CASSYQuantity quantity in e.NewItems)
					{
						AddQuantity(quantity);
					}
					break;
				// Views stay in the order they were added; a move does not reorder them.
				case NotifyCollectionChangedAction.Move:
					break;
				case NotifyCollectionChangedAction.Remove:
					foreach (CASSYQuantity quantity in e.OldItems)
					{
						RemoveQuantity(quantity);
					}
					break;
				case NotifyCollectionChangedAction.Replace:
					foreach (CASSYQuantity quantity in e.OldItems)
					{
						RemoveQuantity(quantity);
					}
					foreach (CASSYQuantity quantity in e.NewItems)
					{
						AddQuantity(quantity);
					}
					break;
				case NotifyCollectionChangedAction.Reset:
					// Removes every view, including one added through Quantity, and detaches all
					// handlers before clearing the map; nothing is re-added.
					quantitiesStack.Children.Clear();
					foreach (CASSYQuantity quantity in quantityDict.Keys)
					{
						quantity.SelectedChanged -= Quantity_SelectedChanged;
					}
					quantityDict.Clear();
					break;
			}
		}
	}
}
