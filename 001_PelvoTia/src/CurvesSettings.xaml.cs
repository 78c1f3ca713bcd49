/*
 * Builds a panel of toggle buttons for two bound channel collections and keeps the buttons in step
 * with those collections. Each X channel gets two buttons and each Y channel gets four. Every
 * button's checked state is bound two-way to a flag on its ChannelItem, so tapping a button
 * changes the item and changing the item repaints the button. The views dictionary records which
 * item owns each button. Collection Add and Remove events and whole-collection Reset events all go
 * through that dictionary, and a Reset prunes only the entries the other collection no longer
 * needs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelvoTia
{
	public partial class CurvesSettings : ContentView
	{
        /// <summary>
        /// Maps each button layout returned by makeView to its channel, so removeView and the Reset
        /// pruning can find every button of an item. It holds entries for both the X and Y
        /// collections.
        /// </summary>
        Dictionary<View, ChannelItem> views = new Dictionary<View, ChannelItem>();

        /// <summary>
        /// The layout is fixed here, because ButtonLayout has only a private setter and
        /// OnLayoutChanged is called nowhere else in this class.
        /// </summary>
        public CurvesSettings(CurvesSettingsLayout type)
        {
            InitializeComponent();

            ButtonLayout = type;

            // Passing the same value as old and new is harmless, since OnLayoutChanged only reads
            // the new value.
            OnLayoutChanged(type, type);
        }

        /// <summary>
        /// Hide layout when touching it
        /// </summary>
        private void view_Touched(object sender, EventArgs e)
        {
            IsVisible = false;
        }

        #region Bindings

        /// <summary>
        /// Replacing the collection rewires the change listener and rebuilds the X buttons. Changes
        /// inside the collection are tracked through INotifyCollectionChanged.
        /// </summary>
        public static readonly BindableProperty XChannelsProperty =
            BindableProperty.Create(propertyName: "XChannels",
              returnType: typeof(ReadOnlyObservableCollection<ChannelItem>),
              declaringType: typeof(CurvesSettings),
              defaultValue: default(ReadOnlyObservableCollection<ChannelItem>),
              defaultBindingMode: BindingMode.OneWay,
              propertyChanged: OnXChannelsChanged);
        public ReadOnlyObservableCollection<ChannelItem> XChannels { get { return (ReadOnlyObservableCollection<ChannelItem>)GetValue(XChannelsProperty); } set { SetValue(XChannelsProperty, value); } }

        public static readonly BindableProperty YChannelsProperty =
            BindableProperty.Create(propertyName: "YChannels",
              returnType: typeof(ReadOnlyObservableCollection<ChannelItem>),
              declaringType: typeof(CurvesSettings),
              defaultValue: default(ReadOnlyObservableCollection<ChannelItem>),
              defaultBindingMode: BindingMode.OneWay,
              propertyChanged: OnYChannelsChanged);
        public ReadOnlyObservableCollection<ChannelItem> YChannels { get { return (ReadOnlyObservableCollection<ChannelItem>)GetValue(YChannelsProperty); } set { SetValue(YChannelsProperty, value); } }

        /// <summary>
        /// Icon size is read only when a button is created, so changing it later leaves existing
        /// buttons at their old size. With the default of 60, each button requests 60×60 with a
        /// minimum of 6×6.
        /// </summary>
        public static readonly BindableProperty IconSizeProperty =
            BindableProperty.Create(propertyName: "IconSize",
              returnType: typeof(double),
              declaringType: typeof(CurvesSettings),
              defaultValue: 60.0,
              defaultBindingMode: BindingMode.OneWay);
        public double IconSize { get { return (double)GetValue(IconSizeProperty); } set { SetValue(IconSizeProperty, value); } }
        #endregion

        /// <summary>
        /// Selects how makeView draws a button and which item flag it binds. x and y are bordered
        /// symbol buttons, eval is an image button, and x1, y1 and y2 are triangle buttons.
        /// </summary>
        private enum ButtonType
        {
            x,
            x1,
            y,
            y1,
            y2,
            eval
        }

        public CurvesSettingsLayout ButtonLayout { get; private set; }
        /// <summary>
        /// Rebuilds the child order of mainStack and xyStack. Curve puts fillBox first and the Y
        /// stacks before the X stacks. Table reverses both orders and puts marginBox first.
        /// </summary>
        private void OnLayoutChanged(CurvesSettingsLayout oldValue, CurvesSettingsLayout newValue)
        {
            switch (newValue)
            {
                case CurvesSettingsLayout.Curve:
                    mainStack.Children.Clear();
                    mainStack.Children.Add(fillBox);
                    mainStack.Children.Add(xyStack);
                    xyStack.Children.Clear();
                    xyStack.Children.Add(yAllStack);
                    xyStack.Children.Add(xAllStack);
                    mainStack.Children.Add(marginBox);
                    // In Curve the X stack gets no bottom padding. Table pads it 10 on all sides.
                    xStack.Padding = new Thickness(10, 10, 10, 0);
                    break;
                case CurvesSettingsLayout.Table:
                    mainStack.Children.Clear();
                    mainStack.Children.Add(marginBox);
                    mainStack.Children.Add(xyStack);
                    xyStack.Children.Clear();
                    xyStack.Children.Add(xAllStack);
                    xyStack.Children.Add(yAllStack);
                    mainStack.Children.Add(fillBox);
                    xStack.Padding = new Thickness(10);
                    break;
            }
        }

        private static void OnXChannelsChanged(BindableObject bindable, object oldValue, object newValue) => ((CurvesSettings)bindable).OnXChannelsChanged((ReadOnlyObservableCollection<ChannelItem>)oldValue, (ReadOnlyObservableCollection<ChannelItem>)newValue);
        /// <summary>
        /// Detaching from the old collection comes first so that a replaced collection no longer
        /// adds buttons. When the new value is null nothing is rebuilt, so the buttons already
        /// shown remain.
        /// </summary>
        private void OnXChannelsChanged(ReadOnlyObservableCollection<ChannelItem> oldValue, ReadOnlyObservableCollection<ChannelItem> newValue)
        {
            if (oldValue != null)
                ((INotifyCollectionChanged)oldValue).CollectionChanged -= XChannels_CollectionChanged;
            if (newValue != null)
            {
                ((INotifyCollectionChanged)newValue).CollectionChanged += XChannels_CollectionChanged;
                // Replays the new collection as a Reset, so the stacks show exactly its items.
                XChannels_CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        /// <summary>
        /// Only Add, Remove and Reset change the buttons. Replace and Move actions fall through the
        /// switch with no effect.
        /// </summary>
        private void XChannels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                // Creates two buttons per item: a symbol button in xStack and a triangle in
                // x1Stack.
                case NotifyCollectionChangedAction.Add:
                    foreach (ChannelItem item in e.NewItems)
                    {
                        xStack.Children.Add(makeView(ButtonType.x, item));
                        x1Stack.Children.Add(makeView(ButtonType.x1, item));
                    }
                    break;
                // removeView removes every button mapped to the item, including buttons in the Y
                // stacks if the same item also appears in YChannels.
                case NotifyCollectionChangedAction.Remove:
                    foreach (ChannelItem item in e.OldItems)
                        removeView(item);
                    break;
                // The stacks are cleared, but dictionary entries stay for items still in
                // YChannels, because those entries also cover the Y buttons. For example, with A
                // in both collections and B only in X, B's entries are dropped and A's are kept.
                case NotifyCollectionChangedAction.Reset:
                    xStack.Children.Clear();
                    x1Stack.Children.Clear();
                    View key;
                    // On a dictionary, FirstOrDefault returns a default pair with a null key once
                    // nothing matches. That null key ends the loop, and each pass removes one
                    // entry.
                    while ((key = views.FirstOrDefault(x => YChannels == null || !YChannels.Contains(x.Value)).Key) != null)
                        views.Remove(key);
                    // Re-adds the whole collection through the Add branch. This works because
                    // ReadOnlyObservableCollection is an IList.
                    XChannels_CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, XChannels));
                    break;
            }
        }

        private static void OnYChannelsChanged(BindableObject bindable, object oldValue, object newValue) => ((CurvesSettings)bindable).OnYChannelsChanged((ReadOnlyObservableCollection<ChannelItem>)oldValue, (ReadOnlyObservableCollection<ChannelItem>)newValue);
        /// <summary>
        /// Mirrors the X handling for the Y collection and its four stacks.
        /// </summary>
        private void OnYChannelsChanged(ReadOnlyObservableCollection<ChannelItem> oldValue, ReadOnlyObservableCollection<ChannelItem> newValue)
        {
            if (oldValue != null)
                ((INotifyCollectionChanged)oldValue).CollectionChanged -= YChannels_CollectionChanged;
            if (newValue != null)
            {
                ((INotifyCollectionChanged)newValue).CollectionChanged += YChannels_CollectionChanged;
                YChannels_CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        private void YChannels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                // Creates four buttons per Y item: a symbol button, two triangles (y1 and y2), and
                // an evaluation image button.
                case NotifyCollectionChangedAction.Add:
                    foreach (ChannelItem item in e.NewItems)
                    {
                        yStack.Children.Add(makeView(ButtonType.y, item));
                        y1Stack.Children.Add(makeView(ButtonType.y1, item));
                        y2Stack.Children.Add(makeView(ButtonType.y2, item));
                        evalStack.Children.Add(makeView(ButtonType.eval, item));
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (ChannelItem item in e.OldItems)
                        removeView(item);
                    break;
                // Clears all four Y stacks and keeps dictionary entries for items still present in
                // XChannels, for the same reason as the X Reset.
                case NotifyCollectionChangedAction.Reset:
                    yStack.Children.Clear();
                    y1Stack.Children.Clear();
                    y2Stack.Children.Clear();
                    evalStack.Children.Clear();
                    View key;
                    while ((key = views.FirstOrDefault(x => XChannels == null || !XChannels.Contains(x.Value)).Key) != null)
                        views.Remove(key);
                    YChannels_CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, YChannels));
                    break;
            }
        }

        /// <summary>
        /// Layers are stacked in the order they are added, and the transparent backview goes last
        /// so it sits on top and receives the touches for the CheckBehavior. The new layout is
        /// registered in views before it is returned.
        /// </summary>
        private View makeView(ButtonType type, ChannelItem item)
        {
            var behavior = new CheckBehavior();
            var relativeLayout = new RelativeLayout()
            {
                WidthRequest = IconSize,
                HeightRequest = IconSize,
                MinimumWidthRequest = IconSize / 10,
                MinimumHeightRequest = IconSize / 10,
            };
            // The symbol and eval buttons draw a 2-unit frame: a gray box filling the layout under
            // a white box inset by 2 and reduced by 4 in each dimension.
            if (type == ButtonType.x || type == ButtonType.y || type == ButtonType.eval)
            {
                var box = new BoxView() { Color = Color.Gray };
                var box2 = new BoxView() { Color = Color.White };
                relativeLayout.Children.Add(box, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent(p => p.Width), Constraint.RelativeToParent(p => p.Height));
                relativeLayout.Children.Add(box2, Constraint.Constant(2), Constraint.Constant(2), Constraint.RelativeToParent(p => p.Width - 4), Constraint.RelativeToParent(p => p.Height - 4));
                // For the symbol buttons, the frame turns red while the bound flag is checked.
                if (type != ButtonType.eval)
                    box.Triggers.Add(new DataTrigger(typeof(BoxView)) { Binding = new Binding("IsChecked", source: behavior), Value = true, Setters = { new Setter { Property = BoxView.ColorProperty, Value = Color.Red } } });

                View view;
                if (type == ButtonType.eval)
                {
                    // Loads the evaluation icon as an embedded resource, using IconButton's
                    // assembly. The icon is half the button width.
                    var image = new Image() { Source = ImageSource.FromResource("PelvoTia.Resources.evaluation.png", typeof(IconButton)), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, WidthRequest= IconSize/2, Aspect=Aspect.AspectFit};
                    view = new ContentView() { Content = image};
                }
                else
                    view = new ContentView() { Content = new FormattedLabel() { Text = item.Symbol, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, IsItalic = true } };
                relativeLayout.Children.Add(view, Constraint.Constant(2), Constraint.Constant(2), Constraint.RelativeToParent(p => p.Width - 4), Constraint.RelativeToParent(p => p.Height - 4));
                if (type == ButtonType.eval)
                {
                    // A white cover is drawn over the eval image and hidden while checked. As a
                    // result, the icon shows only when the eval flag is set.
                    var box3 = new BoxView() { Color = Color.White };
                    relativeLayout.Children.Add(box3, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent(p => p.Width), Constraint.RelativeToParent(p => p.Height));
                    box3.Triggers.Add(new DataTrigger(typeof(BoxView)) { Binding = new Binding("IsChecked", source: behavior), Value = true, Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } } });
                }
            }
            else
            {
                // The height 17.32 is about 20·√3/2, the height of an equilateral triangle with
                // side 20. The rotation is 90 for y1, 0 for x1 and 270 for y2.
                var triangle = new TriangleView() { WidthRequest = 20, HeightRequest = 17.32, LineWidth = 2, Rotation = type == ButtonType.y1 ? 90 : type == ButtonType.x1 ? 0 : 270, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center};
                var view = new ContentView() { Content = triangle };
                relativeLayout.Children.Add(view, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent(p => p.Width), Constraint.RelativeToParent(p => p.Height));
                // The triangle is filled white while checked, and its outline follows the item's
                // LineColor.
                view.Content.Triggers.Add(new DataTrigger(typeof(TriangleView)) { Binding = new Binding("IsChecked", source: behavior), Value = true, Setters = { new Setter { Property = TriangleView.FillColorProperty, Value = Color.White } } });
                // Makes the triangle ignore input, so touches reach the backview behavior.
                view.InputTransparent = true;
                triangle.SetBinding(TriangleView.LineColorProperty, new Binding("LineColor", source: item));
            }
            var backview = new BoxView() { Color = Color.Transparent };
            relativeLayout.Children.Add(backview, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent(p => p.Width), Constraint.RelativeToParent(p => p.Height));

            backview.Behaviors.Add(behavior);

            views.Add(relativeLayout, item);

            // x, x1 and y all bind to IsPlotted, so a channel's symbol button and its triangle
            // toggle together. y1, y2 and eval bind to their own flags. The binding is TwoWay, so
            // taps write back to the item.
            switch (type)
            {
                case ButtonType.x:
                case ButtonType.x1:
                case ButtonType.y:
                    behavior.SetBinding(CheckBehavior.IsCheckedProperty, new Binding("IsPlotted", BindingMode.TwoWay, source: item));
                    break;
                case ButtonType.y1:
                    behavior.SetBinding(CheckBehavior.IsCheckedProperty, new Binding("IsScale1", BindingMode.TwoWay, source: item));
                    break;
                case ButtonType.y2:
                    behavior.SetBinding(CheckBehavior.IsCheckedProperty, new Binding("IsScale2", BindingMode.TwoWay, source: item));
                    break;
                case ButtonType.eval:
                    behavior.SetBinding(CheckBehavior.IsCheckedProperty, new Binding("IsEval", BindingMode.TwoWay, source: item));
                    break;
            }

            return relativeLayout;
        }

        /// <summary>
        /// A single item can own up to six buttons across the stacks. Each one is removed from all
        /// six stacks, and Remove on a stack that does not hold the view has no effect. The loop
        /// stops when no dictionary entry maps to the item.
        /// </summary>
        private void removeView(ChannelItem item)
        {
            View view;
            while ((view = views.FirstOrDefault(x => x.Value == item).Key) != null)
            {
                xStack.Children.Remove(view);
                x1Stack.Children.Remove(view);
                yStack.Children.Remove(view);
                y1Stack.Children.Remove(view);
                y2Stack.Children.Remove(view);
                evalStack.Children.Remove(view);
                views.Remove(view);
            }
        }
    }
}
