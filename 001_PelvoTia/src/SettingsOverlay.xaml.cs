/*
 * Shows a settings panel as a popup anchored under a selected view, with a drawn polygon joining
 * the view's rectangle to the panel. Selecting a view subscribes to its X, size and enclosing
 * ScrollView scroll events, and each of these recomputes Position in calcPosition. A changed
 * Position invalidates layout. LayoutChildren then sizes the panel from the content's measured
 * size, keeps it above a visible virtual keyboard whose top arrives through a weakly held relay,
 * and lays out the boxes and drawing panel. Clearing Menu, or the touchBox_Touched handler, clears
 * the selection and hides the overlay.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelvoTia {
	[ContentProperty("SettingsView")]
	public partial class SettingsOverlay : Layout<View> {

		/// <summary>
		/// Setting Menu to null also clears SelectedView, which hides the overlay.
		/// </summary>
		public static readonly BindableProperty MenuProperty = BindableProperty.Create( propertyName: "Menu", returnType: typeof(string), declaringType: typeof(SettingsOverlay), defaultValue: default(string), defaultBindingMode: BindingMode.OneWay, propertyChanged: OnMenuChanged);
		/// <summary>
		/// Offset is subtracted from the selected view's X, Y and Width in calcPosition; with the
		/// default (-5, 7, 10, 0) the anchor starts 5 units right of the view, 7 above it and 10
		/// narrower.
		/// </summary>
		public static readonly BindableProperty OffsetProperty = BindableProperty.Create( propertyName: "Offset", returnType: typeof(Rectangle), declaringType: typeof(SettingsOverlay), defaultValue: default(Rectangle), defaultBindingMode: BindingMode.OneWay, propertyChanged: OnPositionChanged);
		/// <summary>
		/// Position is the anchor rectangle; its Height is kept across calcPosition calls and
		/// bounds how far the panel may slide up into it.
		/// </summary>
		public static readonly BindableProperty PositionProperty = BindableProperty.Create( propertyName: "Position", returnType: typeof(Rectangle), declaringType: typeof(SettingsOverlay), defaultValue: default(Rectangle), defaultBindingMode: BindingMode.OneWay, propertyChanged: OnPositionChanged);
		public static readonly BindableProperty SelectedViewProperty = BindableProperty.Create( propertyName: "SelectedView", returnType: typeof(View), declaringType: typeof(SettingsOverlay), defaultValue: default(View), defaultBindingMode: BindingMode.OneWay, propertyChanged: OnSelectedViewChanged);
		public static readonly BindableProperty SettingsViewProperty = BindableProperty.Create( propertyName: "SettingsView", returnType: typeof(View), declaringType: typeof(SettingsOverlay), defaultValue: default(View), defaultBindingMode: BindingMode.OneWay, propertyChanged: OnSettingsViewChanged);


		public string Menu {
			get { return (string)GetValue(MenuProperty); }
			set { SetValue(MenuProperty, value); }
		}

		public Rectangle Offset {
			get { return (Rectangle)GetValue(OffsetProperty); }
			set { SetValue(OffsetProperty, value); }
		}

		public Rectangle Position {
			get { return (Rectangle)GetValue(PositionProperty); }
			set { SetValue(PositionProperty, value); }
		}

		public View SelectedView {
			get { return (View)GetValue(SelectedViewProperty); }
			set { SetValue(SelectedViewProperty, value); }
		}

		public View SettingsView {
			get { return (View)GetValue(SettingsViewProperty); }
			set { SetValue(SettingsViewProperty, value); }
		}



		/// <summary>
		/// Top of the visible virtual keyboard, or positive infinity while none is shown, so
		/// Math.Min in LayoutChildren ignores it.
		/// </summary>
		double keyboardTopPosition = Double.PositiveInfinity;

		/// <summary>
		/// Scroll views whose Scrolled event is handled for the current SelectedView.
		/// </summary>
		readonly List<ScrollView> scrolledParents = new List<ScrollView>( );

		/// <summary>
		/// Forwards keyboard changes while the overlay is alive, and detaches itself once it is gone.
		/// </summary>
		private sealed class KeyboardRelay {
			/// <summary>
			/// Held weakly so the keyboard listener's subscription does not keep the overlay alive;
			/// once the overlay is collected, the next event removes this relay's handler.
			/// </summary>
			readonly WeakReference<SettingsOverlay> owner;
			readonly IKeyboardStateListener listener;

			public KeyboardRelay( SettingsOverlay owner, IKeyboardStateListener listener ) {
				this.owner = new WeakReference<SettingsOverlay>( owner );
				this.listener = listener;
			}

			public void Relay( object sender, KeyboardStateChangedEventArgs e ) {
				SettingsOverlay target;
				if ( owner.TryGetTarget( out target ) )
					target.IKeyboardStateListener_IsVisibleChanged( sender, e );
				else
					listener.IsVisibleChanged -= Relay;
			}
		}

		public SettingsOverlay( ) {
			InitializeComponent( );

			// Default position.
			Position = new Rectangle( 300, 0, 80, 50 );
			Offset = new Rectangle( -5, 7, 10, 0 );

			// Reevaluate layout when future virtual keyboards appear or disappear.
			var keyboardListener = DependencyService.Get<IKeyboardStateListener>( );
			keyboardListener.IsVisibleChanged += new KeyboardRelay( this, keyboardListener ).Relay;


			// Draws the connector in panel-local coordinates, inset by 1 for the 2-unit stroke.
			// With Position (300,0,80,50), panel left 140, outerBox spanning 140 to 540 and panel
			// height 50, the points are (161,1), (1,51), (399,51), (239,1): a trapezoid widening
			// from the anchor to the panel's top edge.
			panel.RedrawRequested += (sender, e) => {
				var canvas = ( (Panel)sender ).Canvas;
				var points = new Point[ 4 ];
				points[ 0 ] = new Point( Position.Left - panel.Bounds.Left + 1, 1 );
				points[ 1 ] = new Point( outerBox.Bounds.Left - panel.Bounds.Left + 1, panel.Bounds.Height + 1 );
				points[ 2 ] = new Point( outerBox.Bounds.Right - panel.Bounds.Left - 1, panel.Bounds.Height + 1 );
				points[ 3 ] = new Point( Position.Right - panel.Bounds.Left - 1, 1 );
				canvas.StartDraw( );
				canvas.Paint = new Paint {
					LineWidth = 2,
					StrokeColor = Color.Gray,
					FillColor = Color.White,
					FillStyle = Paint.Style.FillStroke
				};
				canvas.DrawPolygon( points );
				canvas.FinishDraw( );
			};
		}



		/// <summary>
		/// Lays out only when both a settings view and a selected view exist; otherwise every child
		/// is hidden.
		/// </summary>
		protected override void LayoutChildren( double x, double y, double width, double height ) {
			if ( SettingsView != null && SelectedView != null ) {
				var margin = 10.0;

				var minWidth = 400.0;
				var maxWidth = width;

				var maxHeight = Math.Min( keyboardTopPosition, height );

				// Calculate preferred height of item.
				var availableHeight = maxHeight - Position.Top - margin;
				var requestRealHeight = contentView.Measure( maxWidth - 2 * margin, availableHeight - 2 * margin, MeasureFlags.None );
				var preferredHeight = Math.Min( requestRealHeight.Request.Height + 2 * margin, availableHeight );
				// Width is at least 400 and at most the overlay width; height is at most what
				// remains below Position.Top minus the margin.
				var preferredWidth = Math.Min( Math.Max( requestRealHeight.Request.Width + 2 * margin, minWidth ), maxWidth );

				// verticalOffset is how far the panel would overflow past the keyboard top or
				// bottom edge, and the panel moves up by that much. Example: height 800, no
				// keyboard, Position (300,0,80,50), content request 300x200 give preferredHeight
				// 220, width 400, offset 50+220-800 = -530, clamped to 0, so the panel sits at
				// (140,50,400,220).
				var verticalOffset = Position.Bottom + preferredHeight
					- ( keyboardTopPosition == Double.PositiveInfinity ? height : keyboardTopPosition );

				// Negative overflow means it fits; an overflow larger than Position.Height is
				// replaced by Position.Height minus the margin, so Height 50 and overflow 60 give
				// 40.
				if ( verticalOffset < 0 )
					verticalOffset = 0;
				else if ( verticalOffset > Position.Height )
					verticalOffset = Position.Height - margin;

				var center = Position.Center.X;

				var panelRect = new Rectangle( center - preferredWidth / 2, Position.Bottom
										- verticalOffset, preferredWidth, preferredHeight );

				// The left edge is clamped to x; if the right edge still passes x + width, the
				// left edge is set to x + width minus preferredWidth.
				if ( panelRect.Left < x )
					panelRect.Left = x;
				if ( panelRect.Right > x + width ) {
					panelRect.Left = x + width - preferredWidth;
				}

				// After its Height is replaced, outerRect covers only the strip from Position.Top
				// down to the panel's top, where the connector polygon is drawn.
				var outerRect = panelRect.Union( Position );
				outerRect.Height = Position.Height - verticalOffset;
				// Inflate with negative values shrinks each side: the content is inset by the
				// margin and innerBox by 2.
				var innerRect = panelRect.Inflate( -margin, -margin );
				var innerInnerRect = panelRect.Inflate( -2, -2 );

				outerBox.Layout( panelRect );
				innerBox.Layout( innerInnerRect );
				contentView.Layout( innerRect );
				// touchBox spans the full width from the anchor's top to the overlay's bottom.
				touchBox.Layout( new Rectangle( x, Position.Top, width, height - Position.Top ) );
				panel.Layout( outerRect );
				// Invalidating after panel.Layout makes the redraw handler read the new bounds.
				panel.Canvas.Invalidate( );

				foreach ( var child in Children )
					child.IsVisible = true;
			} else {
				foreach ( var child in Children )
					child.IsVisible = false;
			}
		}


		protected override SizeRequest OnMeasure( double widthConstraint, double heightConstraint ) {
			// The overlay always asks for the whole constrained area, so it needs finite
			// constraints and throws otherwise.
			if ( Double.IsInfinity( widthConstraint ) || Double.IsInfinity( heightConstraint ) )
				throw new InvalidOperationException( "SettingsOverlay cannot be used with unconstrained dimensions." );
			return new SizeRequest( new Size( widthConstraint, heightConstraint ) );
		}


		private static void OnMenuChanged( BindableObject bindable, object oldValue, object newValue ) {
			// If Menu is reset to null via binding, reset SelectedView also.
			if ( newValue == null ) {
				( (SettingsOverlay)bindable ).SelectedView = null;
			}
			if ( Device.RuntimePlatform == "Android" ) {
				( (SettingsOverlay)bindable ).InvalidateLayout( );
			}
		}


		private static void OnPositionChanged( BindableObject bindable, object oldValue, object newValue ) {
			( (SettingsOverlay)bindable ).InvalidateLayout( );
		}


		private static void OnSelectedViewChanged( BindableObject bindable, object oldValue, object newValue ) {
			( (SettingsOverlay)bindable ).OnSelectedViewChanged( (View)oldValue, (View)newValue );
		}


		private static void OnSettingsViewChanged( BindableObject bindable, object oldValue, object newValue ) {
			( (SettingsOverlay)bindable ).OnSettingsViewChanged( (View)oldValue, (View)newValue );
		}



		/// <summary>
		/// Sums X over each VisualElement ancestor, subtracting any ScrollView's ScrollX; Y uses
		/// only the view's own Y. E.g. X 20 inside a ScrollView at X 0 scrolled by 100, inside a
		/// parent at X 50, gives 20+0-100+50 = -30, then -25 after the default Offset. Requires
		/// SelectedView to be non-null.
		/// </summary>
		private void calcPosition( ) {
			double x = SelectedView.X;
			var parent = SelectedView.Parent as VisualElement;
			while ( parent != null ) {
				x += parent.X;
				if ( parent is ScrollView ) {
					x -= ( (ScrollView)parent ).ScrollX;
				}
				parent = parent.Parent as VisualElement;
			}
			var rect = new Rectangle( x - Offset.X, SelectedView.Y - Offset.Y, SelectedView.Width - Offset.Width, Position.Height );
			Position = rect;
		}



		/// <summary>
		/// Top is read from the sender only while the keyboard is shown; hiding resets to infinity
		/// so LayoutChildren falls back to the overlay height.
		/// </summary>
		void IKeyboardStateListener_IsVisibleChanged( object sender, KeyboardStateChangedEventArgs e ) {
			if ( e.IsVisible ) {
				var keyboardState = sender as IKeyboardStateListener;
				keyboardTopPosition = keyboardState.Top;
			} else {
				keyboardTopPosition = Double.PositiveInfinity;
			}
			InvalidateLayout( );
		}


		void OnSelectedViewChanged( View oldValue, View newValue ) {
			IsVisible = newValue != null;

			if ( oldValue != null ) {
				oldValue.PropertyChanged -= SelectedView_PropertyChanged;
				oldValue.SizeChanged -= SelectedView_SizeChanged;
				// This detaches from the scroll views recorded by the subscription below, even if
				// the item's parents have changed since it was selected.
				foreach ( var scrollView in scrolledParents ) {
					scrollView.Scrolled -= parent_Scrolled;
				}
				// Cleared so the list holds only the ScrollViews of the current selection.
				scrolledParents.Clear( );
			}

			if ( newValue != null ) {
				newValue.PropertyChanged += SelectedView_PropertyChanged;
				newValue.SizeChanged += SelectedView_SizeChanged;
				// Walks every Element ancestor, so each nested ScrollView gets a Scrolled handler
				// that repositions the anchor.
				var parent = newValue.Parent;
				while ( parent != null ) {
					if ( parent is ScrollView ) {
						( (ScrollView)parent ).Scrolled += parent_Scrolled;
						scrolledParents.Add( (ScrollView)parent );
					}
					parent = parent.Parent;
				}
				// The Position assignment inside invalidates layout only when the value differs,
				// because the bindable property's callback runs on change.
				calcPosition( );
			}

			if ( Device.RuntimePlatform == "Android" ) {
				this.InvalidateLayout( );
			}
		}


		void OnSettingsViewChanged( View oldValue, View newValue ) {
			// The settings view is hosted in contentView, which LayoutChildren measures and lays
			// out.
			contentView.Content = newValue;
		}



		void parent_Scrolled( object sender, ScrolledEventArgs e ) {
			calcPosition( );
		}


		void SelectedView_PropertyChanged( object sender, PropertyChangedEventArgs e ) {
			// Only X changes reposition here; size changes arrive through SizeChanged.
			if ( e.PropertyName == "X" ) {
				calcPosition( );
			}
		}


		void SelectedView_SizeChanged( object sender, EventArgs e ) {
			calcPosition( );
		}


		void touchBox_Touched( object sender, EventArgs e ) {
			// Clearing a non-null Menu already clears SelectedView; the explicit assignment covers
			// a Menu that was already null. Either way the handlers are detached and the overlay
			// hides.
			this.Menu = null;
			this.SelectedView = null;
		}
	}
}
