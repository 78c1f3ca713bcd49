/*
 * Turns a tap on any attached view into a toggle of a bindable boolean and reports each change
 * through the Toggled event. Attaching adds a tap recognizer to the view, and detaching removes it
 * and unhooks its handler. Each tap flips IsChecked, and the property's change callback then
 * raises Toggled with the new value.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;

namespace PelvoTia
{
	public class CheckBehavior : Behavior<View>
	{
		/// <summary>
		/// Defaults to false; the callback runs only when the stored value really changes.
		/// </summary>
		public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create ("IsChecked", typeof(bool), typeof(CheckBehavior), false, BindingMode.OneWay, null, 
			(bindable, oldValue, newValue) => ((CheckBehavior)bindable).OnIsCheckedChanged ((bool)oldValue, (bool)newValue)
		);	
		protected virtual void OnIsCheckedChanged (bool oldValue, bool newValue)
		{
			if (Toggled != null)
				Toggled (this, new ToggledEventArgs (newValue));
		}

		public event EventHandler<ToggledEventArgs> Toggled;

		/// <summary>
		/// Kept from the latest attach so that detaching removes that same recognizer instance.
		/// </summary>
		TapGestureRecognizer tapRecognizer;
		public CheckBehavior()
		{
		}
		public string Name { get; set;}
		public bool IsChecked {
			get { return (bool)GetValue (IsCheckedProperty); }
			set { SetValue (IsCheckedProperty, value); }
		}


		protected override void OnAttachedTo (View view)
		{
			base.OnAttachedTo (view);

			tapRecognizer = new TapGestureRecognizer ();
			tapRecognizer.Tapped += OnTapRecognizerTapped;
			view.GestureRecognizers.Add (tapRecognizer);
		}

		protected override void OnDetachingFrom (View view)
		{
			base.OnDetachingFrom (view);

			view.GestureRecognizers.Remove (tapRecognizer);
			tapRecognizer.Tapped -= OnTapRecognizerTapped;
		}

		protected virtual void OnTapRecognizerTapped (object sender, EventArgs args)
		{
			// Goes through SetValue, so a tap fires the change callback and therefore Toggled.
			IsChecked = !IsChecked;
		}

	}
}
