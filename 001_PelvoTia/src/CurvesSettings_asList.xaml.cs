/*
 * Keeps two stacked lists of entry views in step with two bindable read-only observable
 * collections of ChannelItem, one for the x side and one for the y side. When either property is
 * set, its handler moves the CollectionChanged subscription from the old collection to the new
 * one. It then replays a Reset, which clears the list and re-adds every current item through the
 * Add branch. Each side keeps a dictionary from item to its view, so a removed item can find the
 * view to take out of the stack. The layout type fixed in the constructor chooses the titles and
 * whether y entries show curve options.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace PelvoTia
{
    /// <summary>
    /// menu with two lists
    /// </summary>
    public partial class CurvesSettings_asList : ContentView
    {
        // Dictionaries for the correct View
        Dictionary<ChannelItem, View> xViewDictionary = new Dictionary<ChannelItem, View>();
        /// <summary>
        /// Same role for the y list. Both dictionaries must stay matched to the children of their
        /// list, because the Remove branch looks the view up here.
        /// </summary>
        Dictionary<ChannelItem, View> yViewDictionary = new Dictionary<ChannelItem, View>();

        /// <summary>
        /// Set only in the constructor and read later by the y Add branch, so it cannot change
        /// after entries exist.
        /// </summary>
        public CurvesSettingsLayout CurveSettingsType { get; private set; }

        public CurvesSettings_asList(CurvesSettingsLayout type)
        {
            InitializeComponent();

            CurveSettingsType = type;

            // The Curve layout gets axis titles; every other layout value falls through to the
            // column titles.
            if (CurveSettingsType == CurvesSettingsLayout.Curve)
            {
                xTitle.Text = Localization.Translate("XAxis");
                yTitle.Text = Localization.Translate("YAxes");
            }
            else
            {
                xTitle.Text = Localization.Translate("XColumn");
                yTitle.Text = Localization.Translate("YColumns");
            }
        }

        #region XChannels
        public ReadOnlyObservableCollection<ChannelItem> XChannels
        {
            get { return (ReadOnlyObservableCollection<ChannelItem>)GetValue(XChannelsProperty); }
            set { SetValue(XChannelsProperty, value); }
        }

        /// <summary>
        /// One-way with a null default; the change callback below is what wires a collection to the
        /// x list.
        /// </summary>
        public static readonly BindableProperty XChannelsProperty =
             BindableProperty.Create("XChannels", typeof(ReadOnlyObservableCollection<ChannelItem>), typeof(CurvesSettings_asList), null, BindingMode.OneWay, null,
                                     // propertyChanged
                                     OnXChannelsChanged);

        /// <summary>
        /// Static callback required by BindableProperty.Create; it casts the bindable and both
        /// values back to their real types and forwards to the instance overload.
        /// </summary>
        private static void OnXChannelsChanged(object bindable, object oldValue, object newValue)
        {
            ((CurvesSettings_asList)bindable).OnXChannelsChanged((ReadOnlyObservableCollection<ChannelItem>)oldValue, (ReadOnlyObservableCollection<ChannelItem>)newValue);
        }

        private void OnXChannelsChanged(ReadOnlyObservableCollection<ChannelItem> oldValue, ReadOnlyObservableCollection<ChannelItem> newValue)
        {
            // Unsubscribing the previous collection stops its later changes from editing a list
            // that now mirrors another collection.
            if (oldValue != null)
            {
                ((INotifyCollectionChanged)oldValue).CollectionChanged -= XChannels_CollectionChanged;
            }

            if (newValue != null)
            {
                ((INotifyCollectionChanged)newValue).CollectionChanged += XChannels_CollectionChanged;

                // CollectionChanged is only raised for later changes, so this synthetic Reset
                // fills the list with the items already in the new collection. Setting null
                // removes the subscription but leaves the existing entries in place.
                XChannels_CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }
        #endregion

        #region YChannels
        public ReadOnlyObservableCollection<ChannelItem> YChannels
        {
            get { return (ReadOnlyObservableCollection<ChannelItem>)GetValue(YChannelsProperty); }
            set { SetValue(YChannelsProperty, value); }
        }

        public static readonly BindableProperty YChannelsProperty =
             BindableProperty.Create("YChannels", typeof(ReadOnlyObservableCollection<ChannelItem>), typeof(CurvesSettings_asList), null, BindingMode.OneWay, null,
                                     // propertyChanged
                                     OnYChannelsChanged);

        private static void OnYChannelsChanged(object bindable, object oldValue, object newValue)
        {
            ((CurvesSettings_asList)bindable).OnYChannelsChanged((ReadOnlyObservableCollection<ChannelItem>)oldValue, (ReadOnlyObservableCollection<ChannelItem>)newValue);
        }

        /// <summary>
        /// Mirrors the x overload for the y list and its handler.
        /// </summary>
        private void OnYChannelsChanged(ReadOnlyObservableCollection<ChannelItem> oldValue, ReadOnlyObservableCollection<ChannelItem> newValue)
        {
            if (oldValue != null)
            {
                ((INotifyCollectionChanged)oldValue).CollectionChanged -= YChannels_CollectionChanged;
            }

            if (newValue != null)
            {
                ((INotifyCollectionChanged)newValue).CollectionChanged += YChannels_CollectionChanged;

                YChannels_CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }
        #endregion

        /// <summary>
        /// change in the observerlist for XChannels
        /// keep view synchronized
        /// </summary>
        private void XChannels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:

                    // Entries are always appended at the end of xList in the order given, not at
                    // e.NewStartingIndex. For example, adding two items places two new entries
                    // after all existing ones.
                    foreach(ChannelItem p in e.NewItems)
                    {
                        CurvesSettingsXListEntry curvesSettingsXListEntry = new CurvesSettingsXListEntry() { Item = p };

                        xList.Children.Add(curvesSettingsXListEntry);
                        // Dictionary.Add throws for an item already mapped, so the same item may
                        // appear in the collection only once.
                        xViewDictionary.Add(p, curvesSettingsXListEntry);
                    }

                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // The dictionary indexer throws KeyNotFoundException for an item that never
                    // got an entry view here.
                    foreach (ChannelItem p in e.OldItems)
                    {
                        xList.Children.Remove(xViewDictionary[p]);
                        xViewDictionary.Remove(p);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Clearing the children and the map first keeps them matched. The recursive
                    // Add then rebuilds both from the whole current XChannels collection.
                    xList.Children.Clear();
                    xViewDictionary.Clear();
                    XChannels_CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, XChannels));
                    break;
            }
        }

        /// <summary>
        /// change in the observerlist for YChannels
        /// keep view synchronized
        /// </summary>
        private void YChannels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:

                    foreach (ChannelItem p in e.NewItems)
                    {
                        CurvesSettingsListEntry curvesSettingsListEntry = new CurvesSettingsListEntry() { Item = p };

                        // Only the Curve layout turns curve options on; otherwise the entry keeps
                        // its default.
                        if(CurveSettingsType == CurvesSettingsLayout.Curve)
                        {
                            curvesSettingsListEntry.ShowCurveOptions = true;
                        }
                        
                        yList.Children.Add(curvesSettingsListEntry);
                        yViewDictionary.Add(p, curvesSettingsListEntry);
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (ChannelItem p in e.OldItems)
                    {
                        // Looks up the view made for this item in the Add branch, then drops both
                        // the view and its mapping.
                        yList.Children.Remove(yViewDictionary[p]);
                        yViewDictionary.Remove(p);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    yList.Children.Clear();
                    yViewDictionary.Clear();
                    // Same rebuild as the x side, using the current YChannels collection as the
                    // added items.
                    YChannels_CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, YChannels));
                    break;
            }
        }

        private void Back_Clicked(object sender, EventArgs e)
        {
            // Hides this view rather than removing it, so its lists and subscriptions stay as they
            // are.
            IsVisible = false;
        }
    }
}
