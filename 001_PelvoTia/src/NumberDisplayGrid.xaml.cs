/*
 * Shows one NumberDisplayView per quantity in a grid, where Quantities may be a single quantity or
 * a tree of observable collections. DoCollectionChanged turns a new value, a removed value or a
 * collection event into Add and Remove passes. Those passes create or drop views in the views
 * dictionary and subscribe or unsubscribe each nested collection. Update then works out columns,
 * rows and each view's cell from the current size and the quantity's place in the tree. Collection
 * events run on the main thread one at a time under the semaphore, and a tap on a view sets
 * TappedQuantity so that only that view is shown.
 */
using WELVAVEX.Api.IOs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelvoTia
{
    [ContentProperty("Quantities")]
    public partial class NumberDisplayGrid : ContentView
    {
        /// <summary>
        /// rows, columns and cellWidth are all recomputed by Update; cellWidth is a fraction of
        /// Width, not a size in units.
        /// </summary>
        int rows;
        double cellWidth = 1;
        int columns = 1;

        Dictionary<Tuple<int, int>, CASSYQuantitiyNotifyer> positions = new Dictionary<Tuple<int, int>, CASSYQuantitiyNotifyer>();
        Dictionary<CASSYQuantitiyNotifyer, NumberDisplayView> views = new Dictionary<CASSYQuantitiyNotifyer, NumberDisplayView>();
        SemaphoreSlim semaphore = new SemaphoreSlim(1);

        /// <summary>
        /// Typed as object so it can hold a lone quantity or nested collections; only
        /// CASSYQuantitiyNotifyer items and INotifyCollectionChanged items, which are read as
        /// IList, are recognised anywhere in the tree.
        /// </summary>
        public static readonly BindableProperty QuantitiesProperty = BindableProperty.Create(nameof(Quantities), typeof(object), typeof(NumberDisplayGrid), null, propertyChanged: OnQuantitiesChanged);
        public object Quantities
        {
            get { return GetValue(QuantitiesProperty); }
            set { SetValue(QuantitiesProperty, value); }
        }

        /// <summary>
        /// Changing the tapped quantity rebuilds the grid from scratch through Update(true).
        /// </summary>
        public static readonly BindableProperty TappedQuantityProperty = BindableProperty.Create(nameof(TappedQuantity), typeof(CASSYQuantitiyNotifyer), typeof(NumberDisplayGrid), null, propertyChanged: (b, o, n) => ((NumberDisplayGrid)b).Update(true));
        public CASSYQuantitiyNotifyer TappedQuantity
        {
            get { return (CASSYQuantitiyNotifyer)GetValue(TappedQuantityProperty); }
            set { SetValue(TappedQuantityProperty, value); }
        }

        public NumberDisplayGrid()
        {
            InitializeComponent();

            // On desktop a resize moves existing children; on other idioms it clears the grid and
            // adds them again.
            if (Device.Idiom == TargetIdiom.Desktop)
                SizeChanged += (s, e) => Update(false);
            else
                SizeChanged += (s, e) => Update(true);
        }

        static void OnQuantitiesChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as NumberDisplayGrid).OnQuantitiesChanged(oldValue, newValue);
        }

        /// <summary>
        /// Returns the depth-first position of the quantity, counting only quantity leaves. For [A,
        /// [B, C], D], C gives 2: A counts 1, B counts 2, and C is found. A quantity that is absent
        /// gives the total leaf count.
        /// </summary>
        int FindIndex(CASSYQuantitiyNotifyer quantity)
        {
            int index = 0;
            FindIndex(quantity, ref index, Quantities);
            return index;
        }

        bool FindIndex(CASSYQuantitiyNotifyer quantity, ref int index, object collection)
        {
            if (collection is CASSYQuantitiyNotifyer)
            {
                if (collection == quantity) return true;
                index++;
                return false;
            }

            // Collections that do not raise change events are neither walked nor counted.
            if (collection is INotifyCollectionChanged)
            {
                foreach (var item in collection as IList)
                    if (FindIndex(quantity, ref index, item))
                        return true;
                return false;
            }

            return false;
        }

        void OnQuantitiesChanged(object oldValue, object newValue)
        {
            // The single-item event constructor wraps the whole value as one item, so the root
            // collection is handled like any nested one: it is unsubscribed here and subscribed in
            // the Add pass. DoCollectionChanged awaits only itself, so the task is already
            // finished and Wait does not block.
            if (oldValue != null)
                DoCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oldValue)).Wait();

            views.Clear();
            if (newValue != null)
                DoCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newValue)).Wait();

            Update();
        }

        void Quantities_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Events may arrive on any thread. BeginInvokeOnMainThread does not wait for the async
            // body, so the semaphore keeps one rebuild from overlapping the next.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await semaphore.WaitAsync();

                await DoCollectionChanged(sender, e);
                Update(true);

                semaphore.Release();
            });
        }

        async Task DoCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Move matches no case, yet the Update(true) that follows still re-places each view by
            // its new index.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Reset:
                    // Reset rebuilds every view and subscription from the current Quantities tree.
                    if (Quantities != null)
                        await DoCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, Quantities));
                    views.Clear();
                    if (Quantities != null)
                        await DoCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, Quantities));
                    break;

                case NotifyCollectionChangedAction.Replace:
                    // e.OldItems and e.NewItems are IList, so these events carry the items
                    // themselves rather than wrapping the list.
                    await DoCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, e.OldItems));
                    await DoCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, e.NewItems));
                    break;

                case NotifyCollectionChangedAction.Add:
                    // A nested collection is subscribed before its items are added, so later
                    // changes to it reach Quantities_CollectionChanged as well.
                    foreach (var item in e.NewItems)
                        if (item is CASSYQuantitiyNotifyer)
                        {
                            var quantity = item as CASSYQuantitiyNotifyer;
                            var view = new NumberDisplayView { BindingContext = quantity };
                            // A tap shows this quantity alone and big (TappedQuantity), a second tap all again.
                            var tap = new TapGestureRecognizer();
                            tap.Tapped += (s, a) => TappedQuantity = TappedQuantity == quantity ? null : quantity;
                            view.GestureRecognizers.Add(tap);
                            views.Add(quantity, view);
                        }
                        else if (item is INotifyCollectionChanged)
                        {
                            (item as INotifyCollectionChanged).CollectionChanged += Quantities_CollectionChanged;
                            await DoCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item as IList));
                        }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (var item in e.OldItems)
                        if (item is CASSYQuantitiyNotifyer)
                        {
                            var quantity = item as CASSYQuantitiyNotifyer;
                            // A quantity with no view is skipped. Clearing BindingContext detaches
                            // the dropped view from its quantity.
                            if (views.ContainsKey(quantity))
                            {
                                views[quantity].BindingContext = null;
                                views.Remove(quantity);
                            }
                        }
                        else if (item is INotifyCollectionChanged)
                        {
                            (item as INotifyCollectionChanged).CollectionChanged -= Quantities_CollectionChanged;
                            await DoCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item as IList));
                        }
                    break;
            }
        }

        void Update(bool clear = false)
        {
            // Before the first layout Width is not positive, so nothing can be sized yet.
            if (Width <= 0)
                return;

            // The tapped quantity is shown alone over the whole height; once it is gone, all are shown again.
            if (TappedQuantity != null && !views.ContainsKey(TappedQuantity))
            {
                // Setting the property fires its change handler, which calls Update(true) again,
                // so this pass stops here.
                TappedQuantity = null;
                return;
            }
            var shown = views.Where(x => TappedQuantity == null || x.Key == TappedQuantity).ToList();

            if( clear)
                grid.Children.Clear(); // asynchronous completion causes syncronization problems

            // The cap on columns is 1 on phones, 2 when the view is taller than wide, and 3
            // otherwise.
            var maxGridSize = Device.Idiom == TargetIdiom.Phone ? 1 : Width < Height ? 2 : 3;

            columns = 0;
            // Columns grow until the rows fit the height or the cap is reached. Each cell is also
            // narrowed so that two rows always fit. For 5 shown views with a cap of 3, the passes
            // give 5 rows, then 3, then 2, and the loop ends at 3 columns whether or not 2 rows
            // fit.
            do
            {
                columns++;
                cellWidth = 1.0 / columns;
                if (2 * NumberDisplayView.WidthToHeight(cellWidth * Width) > Height)
                        cellWidth = NumberDisplayView.HeightToWidth(0.5 * Height) / Width;
                rows = (int)Math.Ceiling(shown.Count * 1.0 / columns);
            } while (columns < maxGridSize && rows * NumberDisplayView.WidthToHeight(cellWidth * Width) > Height);

            var columnDefinitions = new ColumnDefinitionCollection();
            for (int i = 0; i < columns; i++)
                columnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var rowDefinitions = new RowDefinitionCollection();
            for (int i = 0; i < rows; i++)
                rowDefinitions.Add(new RowDefinition { Height = new GridLength(TappedQuantity != null ? Math.Max(Height, NumberDisplayView.WidthToHeight(Width)) : NumberDisplayView.WidthToHeight(cellWidth * Width)) });

            grid.ColumnDefinitions = columnDefinitions;
            grid.RowDefinitions = rowDefinitions;

            foreach (var item in shown)
            {
                var view = item.Value;
                // Cells fill by rows, so index 4 with 3 columns goes to column 1, row 1. A tapped
                // quantity always takes the first cell.
                var index = TappedQuantity != null ? 0 : FindIndex(item.Key);
                if (clear)
                    grid.Children.Add(view, index % columns, index / columns);
                else
                    if (grid.Children.Contains(view))
                {
                    Grid.SetColumn(view, index % columns);
                    Grid.SetRow(view, index / columns);
                }
                else
                    grid.Children.Add(view, index % columns, index / columns);

                index++;
            }

            // Drops children that are no longer shown, such as the other views while one is tapped
            // or views whose quantity was removed.
            foreach (var item in grid.Children.Where(x => !shown.Any(v => v.Value == x)).ToList())
                grid.Children.Remove(item);
        }
    }
}
