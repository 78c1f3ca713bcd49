/*
 * Gives setting views a generic bindable Quantity, exposed untyped through IQuantitySetting. The
 * property's changing and changed callbacks are forwarded to overridable typed hooks. FindIndex is
 * a lookup helper for sorted arrays.
 */
using System;

using Xamarin.Forms;

namespace PelvoTia
{
	public abstract class QuantitySetting<I> : ContentView, IQuantitySetting
		where I : class
	{
		// Using a BindableProperty as the backing store for Quantity.   This enables animation, styling, binding, etc...
		public static readonly BindableProperty QuantityProperty =
			BindableProperty.Create(nameof(Quantity), typeof(I), typeof(QuantitySetting<I>), null, BindingMode.TwoWay, null, OnQuantityChanged, OnQuantityChanging);

		public I Quantity
		{
			get { return (I)GetValue(QuantityProperty); }
			set { SetValue(QuantityProperty, value); }
		}

		object IQuantitySetting.Quantity
		{
			get { return Quantity; }
			set { Quantity = (I)value; }
		}

		static void OnQuantityChanged(BindableObject bindable, object oldValue, object newValue) 
		{
			((QuantitySetting<I>)bindable).OnQuantityChanged(oldValue as I, newValue as I);
		}
		protected virtual void OnQuantityChanged (I oldValue, I newValue)
		{
		}

		static void OnQuantityChanging(BindableObject bindable, object oldValue, object newValue) 
		{
			((QuantitySetting<I>)bindable).OnQuantityChanging (oldValue as I, newValue as I);
		}

		protected virtual void OnQuantityChanging (I oldValue, I newValue)
		{
		}

		/// <summary>
		/// In a sorted array, returns the index of a match, otherwise the index of the last element
		/// below value, clamped to 0. In {0,10,20}, 15 gives ~(-3)-1 = 1, and -5 gives 0.
		/// </summary>
		protected static int FindIndex<T>(T[] array, T value){
			int index = Array.BinarySearch<T> (array, value);
			if (index < 0) {
				index = ~index - 1;
				if (index < 0)
					index = 0;
			}
			return index;
		}
	}
}
