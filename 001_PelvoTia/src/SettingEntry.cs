/*
 * Builds a horizontal settings row from a header view, either a Label or a Button whose text is
 * bound to Text, followed by the views added through Children. Children is a separate observable
 * list whose adds and removes are copied into the layout after the header. Each change re-applies
 * alignment to the views after the header.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace PelvoTia
{
	/// <summary>
	/// Content placed inside the element in XAML goes into the observable Children list, not into
	/// the layout's own list.
	/// </summary>
	[ContentProperty ("Children")]
	class SettingEntry : StackLayout, IViewContainer<View>
	{
		/// <summary>
		/// Left padding of the header label when the row is indented.
		/// </summary>
		public const double INDENT = 10;

		public static readonly BindableProperty TextProperty =
			BindableProperty.Create ("Text", typeof(string), typeof(SettingEntry), default(string), BindingMode.TwoWay);

		public new IList<View> Children {
			get {
				return children;
			}
		}

		public event EventHandler Clicked;

		public string Text {
			get { return (string)GetValue (TextProperty); }
			set { SetValue (TextProperty, value); }
		}

		public bool Indented {
			get {
				var label = Children.FirstOrDefault () as Label;
				if (label == null) {
					return false;
				} else {
					return label.Padding.Left == INDENT;
				}
			}
			// Only a Label header is changed, and only its left padding. With a Button header
			// nothing happens.
			set {
				var label = base.Children.FirstOrDefault () as Label;
				if (label != null) {
					label.Padding = new Thickness (value ? INDENT : 0, label.Padding.Top, label.Padding.Right, label.Padding.Bottom);
				}
			}
		}

		ObservableCollection<View> children = new ObservableCollection<View> ();

		public SettingEntry() : this(SettingEntryType.Label)
		{	
		}

		public SettingEntry(SettingEntryType type)
		{
			Orientation = StackOrientation.Horizontal;
			children.CollectionChanged += children_CollectionChanged;

			View view;
			if (type == SettingEntryType.Label) {
				var label = new Label ();
				label.SetBinding (Label.TextProperty, new Binding ("Text", source: this));
				view = label;
			} else {
				var button = new Button ();
				// Re-raised with this row as the sender, so handlers receive the SettingEntry
				// rather than the inner button.
				button.Clicked += (s, e) => {
					var handler = Clicked;
					if (handler != null) {
						handler (this, e);
					}
				};
				button.SetBinding (Button.TextProperty, new Binding ("Text", source: this));
				view = button;
			}
			view.WidthRequest = 150;
			base.Children.Add(view);
		}

		/// <summary>
		/// Only Add and Remove actions are copied, but every action re-runs the alignment pass
		/// below.
		/// </summary>
		void children_CollectionChanged (object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Add) {
				foreach (View v in e.NewItems) {
					base.Children.Add (v);
				}
			}
			if (e.Action == NotifyCollectionChangedAction.Remove) {
				foreach (View v in e.OldItems) {
					base.Children.Remove (v);
				}
			}

			// Skip(1) leaves the header at index 0 untouched.
			foreach (var view in base.Children.Skip(1)) {
				view.Margin = new Thickness (0);
				view.VerticalOptions = LayoutOptions.End;

				if (view is Label || view is Switch) {
					view.HorizontalOptions = LayoutOptions.End;
				} else if (view is Button) {
					view.HorizontalOptions = LayoutOptions.FillAndExpand;
				} else {
					view.HorizontalOptions = LayoutOptions.FillAndExpand;
				}
			}
			// A single extra view also expands to fill the remaining width. If that view is a
			// Switch, the header grows from 150 to 250.
			if (base.Children.Count == 2) {
				var options = base.Children [1].HorizontalOptions;
				options.Expands = true;
				base.Children [1].HorizontalOptions = options;

				if (base.Children [1] is Switch) {
					base.Children [0].WidthRequest = 250;
				}
			}
		}
	}
}
