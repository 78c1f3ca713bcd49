/*
 * Keeps the channel and curve model behind a plot in step with the measurement inputs. Two private
 * sentinel objects stand for the index channel n and the time channel t, and each selected CASSY
 * quantity gets a Channel plus a pair of ChannelItem entries, one in the X list and one in the Y
 * list. The two lists share the channels, xChannelQuantities, yChannelQuantities and curves
 * dictionaries. Changes to an item's IsPlotted, IsScale1, IsScale2 or IsEval go through the two
 * item handlers, which rebuild curves, scale channels and the active channel list. Input,
 * selection and timing events feed into AddQuantity and RemoveQuantity, and LoadFromXml and
 * SaveToXml read and write the channel elements in the same fixed order.
 */
using PelvoTia.Evaluations;
using WELVAVEX.Api.IOs;
using WELVAVEX.Components;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using Xamarin.Forms;

namespace PelvoTia {
    public class ChannelsCurvesViewModel : INotifyPropertyChanged {
        /// <summary>
        /// Sentinel keys for the index (n) and time (t) channels, matched by reference in
        /// xChannelQuantities, yChannelQuantities and makeChannel, so that they can share the
        /// dictionaries with real CASSYQuantity values.
        /// </summary>
        private readonly object nQuantity = new object();
        private readonly object tQuantity = new object();
        private ChannelItem currentXChannelItem;
        private CASSYIOsNotifyer inputs;
        private TimeParameters timing;
        private Channel xScaleChannel;
        private Channel y1ScaleChannel;
        private Channel y2ScaleChannel;
        private ObservableCollection<Channel> activeChannels = new ObservableCollection<Channel>();
        private ObservableCollection<Channel> filteredActiveChannels = new ObservableCollection<Channel>();
        /// <summary>
        /// Maps both X and Y items to their Channel, so one channel normally appears under two
        /// keys.
        /// </summary>
        private Dictionary<ChannelItem, Channel> channels = new Dictionary<ChannelItem, Channel>();
        private QuantitiesProperties colors = new QuantitiesProperties();
        private Dictionary<ChannelItem, Curve> curves = new Dictionary<ChannelItem, Curve>();
        private ObservableCollection<ChannelItem> xChannelItems = new ObservableCollection<ChannelItem>();
        private Dictionary<ChannelItem, object> xChannelQuantities = new Dictionary<ChannelItem, object>();
        private ObservableCollection<ChannelItem> yChannelItems = new ObservableCollection<ChannelItem>();
        private Dictionary<ChannelItem, object> yChannelQuantities = new Dictionary<ChannelItem, object>();
        /// <summary>
        /// Set when the first real quantity is added through the selection path, and cleared once a
        /// default axis pairing has picked the X item.
        /// </summary>
        bool firstQuantities;

        public ChannelsCurvesViewModel(CASSYIOsNotifyer inputs, TimeParameters time) {
            this.inputs = inputs;
            timing = time;
            time.MeasurementTimeScaleChanging += time_MeasurementTimeScaleChanging;
            time.PropertyChanged += Timing_PropertyChanged;
            Curves = new Curves(null);
            Channels = new Channels();
            new DisposedRemover() { Objects = Channels, Collections = { Channels } };
            new DisposedRemover() { Objects = Curves, Collections = { Curves } };
            // The X and Y item registrations include the channels dictionary, because
            // RemoveQuantity's while loops end only once a disposed item is no longer found there.
            new DisposedRemover() { Objects = xChannelItems, Collections = { xChannelItems, xChannelQuantities, channels } };
            new DisposedRemover() { Objects = yChannelItems, Collections = { yChannelItems, yChannelQuantities, channels } };
            inputs.Cassyios.PropertyChanged += inputs_PropertyChanged;
            inputs.Cassyios.ItemRemoved += Cassyios_ItemRemoved;
            inputs.Cassyios.LastValueDeleted += Cassyios_LastValueDeleted;
            inputs.CollectionChanged += inputs_CollectionChanged;
            XChannels = new ReadOnlyObservableCollection<ChannelItem>(xChannelItems);
            YChannels = new ReadOnlyObservableCollection<ChannelItem>(yChannelItems);
            // The n channel is added first and the t channel second; tChannel_Changed depends on
            // this and reads the t channel as Channels[1].
            var nChannel = makeChannel(nQuantity);
            Channels.Add(nChannel);
            var tChannel = makeChannel(tQuantity);
            Channels.Add(tChannel);
            tChannel.Changed += tChannel_Changed;
            FilteredActiveChannels = new ReadOnlyObservableCollection<Channel>(filteredActiveChannels);
            activeChannels.CollectionChanged += activeChannels_CollectionChanged;
            ActiveChannels = new ReadOnlyObservableCollection<Channel>(activeChannels);
            // The t channel fills slot 0 of activeChannels, which xChannelItem_PropertyChanged
            // always treats as the current X channel and overwrites in place.
            activeChannels.Add(tChannel);
            new DisposedRemover { Objects = activeChannels, Collections = { activeChannels } };
            var item = new ChannelItem() { Symbol = "n" };
            item.PropertyChanged += xChannelItem_PropertyChanged;
            xChannelQuantities.Add(item, nQuantity);
            xChannelItems.Add(item);
            channels.Add(item, nChannel);
            item = new ChannelItem() { Symbol = "t" };
            item.PropertyChanged += xChannelItem_PropertyChanged;
            xChannelQuantities.Add(item, tQuantity);
            xChannelItems.Add(item);
            channels.Add(item, tChannel);
            // This runs before any Y items exist. The X handler then makes t the current X item
            // while its loop over YChannels, which reads currentXChannelItem, has nothing to visit
            // and so never touches the still-null field.
            item.IsPlotted = true;
            item = new ChannelItem() { Symbol = "n" };
            item.PropertyChanged += yChannelItem_PropertyChanged;
            yChannelQuantities.Add(item, nQuantity);
            yChannelItems.Add(item);
            channels.Add(item, nChannel);
            item = new ChannelItem() { Symbol = "t" };
            item.PropertyChanged += yChannelItem_PropertyChanged;
            // The t Y item starts invalid because t is the starting X channel; the X handler marks
            // it valid again once another X item is chosen.
            item.IsValidY = false;
            yChannelQuantities.Add(item, tQuantity);
            yChannelItems.Add(item);
            channels.Add(item, tChannel);
            OnPropertyChanged(nameof(Curves));
            OnPropertyChanged(nameof(Channels));
        }

        private void Timing_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == nameof(TimeParameters.MeasurementInterval) || e.PropertyName == nameof(TimeParameters.MeasurementMode)) {
                // Lines only when measuring repeatedly faster than about 100 ms. For example, an
                // interval of 0.05 outside single measurement sets FullScale to true on every
                // channel, while 0.1 or any single measurement sets it to false.
                var onlyShowLines = timing.MeasurementMode != MeasurementMode.SingleMeasurement && timing.MeasurementInterval < 0.099f; // 100ms Grenze
                foreach (var channel in Channels) {
                    channel.FullScale = onlyShowLines;
                }
            }
            if (e.PropertyName == nameof(TimeParameters.MeasurementMode)) {
                if (timing.MeasurementMode == MeasurementMode.SingleMeasurement) {
                    // Manual single measurements show marks; every other mode shows lines.
                    Curves.Style = CurveStyles.AutoMarks;
                } else {
                    Curves.Style = CurveStyles.Lines;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler ActiveChannelsChanged;

        public ReadOnlyObservableCollection<Channel> ActiveChannels {
            get; private set;
        }

        public ReadOnlyObservableCollection<Channel> FilteredActiveChannels {
            get; private set;
        }

        public Channels Channels {
            get; private set;
        }

        public QuantitiesProperties Colors {
            get { return colors; }
            private set { colors = value; }
        }

        public Curves Curves {
            get; private set;
        }

        public ReadOnlyObservableCollection<ChannelItem> XChannels {
            get; private set;
        }

        public Channel XScaleChannel {
            get { return xScaleChannel; }
            private set {
                xScaleChannel = value;
                OnPropertyChanged(nameof(XScaleChannel));
                FilterActiveChannels();
            }
        }

        public Channel Y1ScaleChannel {
            get { return y1ScaleChannel; }
            private set {
                y1ScaleChannel = value;
                OnPropertyChanged(nameof(Y1ScaleChannel));
            }
        }

        public Channel Y2ScaleChannel {
            get { return y2ScaleChannel; }
            private set {
                y2ScaleChannel = value;
                OnPropertyChanged(nameof(Y2ScaleChannel));
            }
        }
        public ReadOnlyObservableCollection<ChannelItem> YChannels {
            get; private set;
        }

        /// <summary>
        /// Channel elements are consumed in order (N, T, then one per selected quantity), so the
        /// selected quantities must match, in order, those that were present when SaveToXml wrote
        /// the data.
        /// </summary>
        public void LoadFromXml(XmlReader xml, bool settingsOnly = false) {
            var selectedQuantities = from io in inputs.Cassyios from quantity in io.SelectedQuantities select quantity;

            Channels.Read(xml, "channels");
            xml.ReadStartElement();

            //N
            Channels.First(x => x.TimeChannelType == TimeChannelType.N).Read(xml, settingsOnly);
            //T
            Channels.First(x => x.TimeChannelType == TimeChannelType.T).Read(xml, settingsOnly);
            // When whole data is loaded, the n channel is rebuilt from the loaded t channel;
            // settings-only loads skip this.
            if (!settingsOnly) Channels.First(x => x.TimeChannelType == TimeChannelType.N).UpdateNChannelFromChannel(Channels.First(x => x.TimeChannelType == TimeChannelType.T));

            foreach (var quantity in selectedQuantities) {
                // AddQuantity does nothing for a quantity that already has a channel, so the
                // following Read always finds exactly that quantity's channel.
                AddQuantity(quantity);
                Channels.First(x => x.ParentQuantity == quantity).Read(xml, settingsOnly);
            }
            var isplotcount = 1;
            // X and Y items are added in pairs (n, t, then one pair per visible quantity), so an
            // index picks the same channel in both lists. Setting IsPlotted here runs the X
            // handler, which switches the X axis.
            XChannels[Channels.LoadedXIndex].IsPlotted = true;
            foreach (var item in YChannels) {
                item.IsPlotted = false; //start fresh
            }
            foreach (var item in YChannels) {
                // A Y item is plotted when its channel was saved as a plotted Y axis, unless it is
                // the Y twin of the chosen X item, which would plot a channel against itself.
                item.IsPlotted = channels[item].YAxisActive && item != YChannels[Channels.LoadedXIndex];
                if (item.IsPlotted) {
                    // The first item plotted here takes scale 1 and the second takes scale 2; any
                    // further ones get neither.
                    switch (isplotcount++) {
                        case 1: item.IsScale1 = true; item.IsScale2 = false; break;//set color this updates current curve values
                        case 2: item.IsScale2 = true; break;
                    }
                }
            }
            Curves.Evaluations.Read(xml, Curves);
            xml.ReadEndElement();
            // The evaluations block is optional. Create may return null, and that entry is
            // skipped.
            if (xml.IsStartElement("evaluations")) {
                xml.ReadStartElement();
                while (xml.IsStartElement()) {
                    var evaluation = Evaluation.Create(xml, Curves);
                    if (evaluation != null) {
                        Curves.Evaluations.Add(evaluation);
                    }
                }
                xml.ReadEndElement();
            }
        }

        public void SaveToXml(XmlWriter xml) {
            var selectedQuantities = from io in inputs.Cassyios from quantity in io.SelectedQuantities select quantity;

            // Stores the X choice as a list index, which LoadFromXml uses for both XChannels and
            // YChannels.
            Channels.LoadedXIndex = XChannels.IndexOf(currentXChannelItem);
            xml.WriteStartElement("channels");
            Channels.Write(xml, "channels");
            //N
            var channel = Channels.First(x => x.TimeChannelType == TimeChannelType.N);
            // YAxisActive is refreshed just before each write, so the saved flag reflects the Y
            // items plotted at save time.
            channel.YAxisActive = IsYAxisActive(channel);
            channel.Write(xml);
            //T
            channel = Channels.First(x => x.TimeChannelType == TimeChannelType.T);
            channel.YAxisActive = IsYAxisActive(channel);
            channel.Write(xml);
            foreach (var quantity in selectedQuantities) {
                channel = Channels.First(x => x.ParentQuantity == quantity);
                channel.YAxisActive = IsYAxisActive(channel);
                channel.Write(xml);
            }
            xml.WriteEndElement();
            xml.WriteStartElement("evaluations");
            Curves.Evaluations.Write(xml, Curves);
            foreach (var evaluation in Curves.Evaluations) {
                evaluation.Write(xml, Curves);
            }
            xml.WriteEndElement();
        }

        private void activeChannels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            FilterActiveChannels();
        }

        private void Cassyios_LastValueDeleted(object s, EventArgs e) {
            foreach (var c in Channels) {
                // Only channels holding the full value count and without live data drop their last
                // value; channels with live data are skipped.
                if (c.ValueCount == Channels.ValueCount && !c.HasLiveData) {
                    c.DeleteLastValue();
                }
            }
        }

        private void inputs_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Here nameof(MeasurementMode) is the type name, which matches a property of the same
            // name.
            if ((e.PropertyName == nameof(MeasurementMode))) {
                SetAutoXChannel();
            }
        }

        /// <summary>
        /// Rebuilds the filtered list with the X scale channel first, followed by every other
        /// active channel in order, then raises ActiveChannelsChanged.
        /// </summary>
        void FilterActiveChannels() {
            filteredActiveChannels.Clear();
            filteredActiveChannels.Add(XScaleChannel);
            filteredActiveChannels.AddRange(from x in activeChannels where x != XScaleChannel select x);
            ActiveChannelsChanged?.Invoke(this, new EventArgs());
        }

        private void AddQuantity(CASSYQuantity quantity, bool checkFirst = false) {
            // Only the n and t channels exist at this point, so this is the first quantity added
            // by selection and its default axes may pick the X axis.
            if (checkFirst && Channels.Count == 2) {
                firstQuantities = true;
            }
            if (!Channels.Any(x => x.ParentQuantity == quantity)) {
                var channel = makeChannel(quantity);
                Channels.Add(channel);
                // Invisible quantities get a channel but no X or Y items. A time-type one is kept
                // in the active list only while the current X is a time channel, and it joins the
                // t channel's range handling.
                if (!quantity.Visible) {
                    if ((channel.TimeChannelType == TimeChannelType.T)) {
                        channel.Changed += tChannel_Changed;
                        channel.AutoTimeRange = true;
                    }
                    if (channels[currentXChannelItem].TimeChannelType == TimeChannelType.T && channel.TimeChannelType == TimeChannelType.T)
                        activeChannels.Add(channel);
                    return;
                }
                var item = new ChannelItem { Symbol = quantity.Symbol };
                xChannelQuantities.Add(item, quantity);
                xChannelItems.Add(item);
                item.PropertyChanged += xChannelItem_PropertyChanged;
                channels.Add(item, channel);
                item = new ChannelItem { Symbol = quantity.Symbol };
                yChannelQuantities.Add(item, quantity);
                yChannelItems.Add(item);
                item.PropertyChanged += yChannelItem_PropertyChanged;
                channels.Add(item, channel);
                // Plotting the new Y item right away runs the Y handler, which builds a curve
                // against the current X channel.
                item.IsPlotted = true;
                if (firstQuantities) {
                    // Default axis pairs are tried in this order: this quantity as X with its Y
                    // partner already listed; as Y with its X partner listed; as Y paired with a
                    // partner whose symbol is t; otherwise the pair's XMode picks n or t.
                    // firstQuantities stays set until one of these cases applies.
                    var defaultAxis = quantity.Input.DefaultAxes.FirstOrDefault(x => x.XQuantity == quantity || x.YQuantity == quantity);
                    if (defaultAxis != null) {
                        if (defaultAxis.XQuantity == quantity && yChannelQuantities.ContainsValue(defaultAxis.YQuantity)) {
                            var yitem = yChannelQuantities.First(x => x.Value == defaultAxis.YQuantity).Key;
                            // The Y partner is plotted before the X item is switched. The X
                            // handler then unplots only the Y twin of the new X channel, so the
                            // partner survives.
                            yitem.IsPlotted = true;
                            var xitem = xChannelQuantities.First(x => x.Value == defaultAxis.XQuantity).Key;
                            xitem.IsPlotted = true;//setting the xitem sets everything right
                            firstQuantities = false;
                        } else if (defaultAxis.YQuantity == quantity && xChannelQuantities.ContainsValue(defaultAxis.XQuantity)) {
                            var xitem = xChannelQuantities.First(x => x.Value == defaultAxis.XQuantity).Key;
                            xitem.IsPlotted = true;//setting the xitem sets everything right
                            firstQuantities = false;
                        } else if (defaultAxis.YQuantity == quantity && defaultAxis.XQuantity != null && defaultAxis.XQuantity.Symbol == "t") {
                            var xitem = xChannelQuantities.First(x => x.Value == tQuantity).Key;
                            xitem.IsPlotted = true;//setting the xitem sets everything right
                            firstQuantities = false;
                        } else {
                            // A default axis with any other XMode sets nothing, so firstQuantities
                            // stays set for the next quantity.
                            if (defaultAxis.XMode == DefaultAxisMode.Index) {
                                var xitem = xChannelQuantities.First(x => x.Value == nQuantity).Key;
                                xitem.IsPlotted = true;//setting the xitem sets everything right
                                firstQuantities = false;
                            } else if (defaultAxis.XMode == DefaultAxisMode.Time) {
                                var xitem = xChannelQuantities.First(x => x.Value == tQuantity).Key;
                                xitem.IsPlotted = true;//setting the xitem sets everything right
                                firstQuantities = false;
                            }
                        }
                    }
                }
            }
        }

        private void Cassyios_ItemRemoved(object sender, ListEventArgs<CASSYIO> e) {
            foreach (var quantity in e.Item) {
                if (quantity.Selected) {
                    // Removal is sent to the main thread because it changes observable collections
                    // bound to the UI.
                    Device.BeginInvokeOnMainThread(() => {
                        RemoveQuantity(quantity);
                        Colors.Remove(quantity);
                    });
                }
            }
        }

        private void CheckYAxisQuantity() {
            // Only real quantities count; the n and t Y items map to sentinel objects. If none of
            // those is plotted, the first one gets plotted, so at least one curve stays whenever
            // any quantity remains.
            if (yChannelQuantities.Where(x => x.Value is CASSYQuantity).All(x => !x.Key.IsPlotted)) {
                var item = yChannelQuantities.FirstOrDefault(x => x.Value is CASSYQuantity).Key;
                if (item != null) {
                    item.IsPlotted = true;
                }
            }
        }

        private void inputs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (e.OldItems != null) {
                // Old IOs are unsubscribed before removal, so their quantities' selection changes
                // no longer reach this model.
                foreach (var quantity in from x in e.OldItems.Cast<CASSYIO>() from q in x select q) {
                    quantity.SelectedChanged -= quantity_SelectedChanged;
                    if (quantity.Selected) {
                        RemoveQuantity(quantity);
                    }
                }
            }
            if (e.NewItems != null) {
                foreach (var quantity in from x in e.NewItems.Cast<CASSYIO>() from q in x select q) {
                    if (quantity.Selected) {
                        AddQuantity(quantity, true);
                    }
                    quantity.SelectedChanged += quantity_SelectedChanged;
                }
            }
        }

        private bool IsYAxisActive(Channel channel) {
            // Only Y items count. The dictionary also holds the X item that maps to the same
            // channel.
            return channels.Any(x => (x.Value == channel && x.Key.IsPlotted && yChannelItems.Contains(x.Key)));
        }

        /// <summary>
        /// Returns null for any object other than a CASSYQuantity or one of the two sentinels.
        /// </summary>
        private Channel makeChannel(object quantity) {
            Channel channelOject;
            if (quantity is CASSYQuantity) {
                channelOject = new Channel() { ParentQuantity = quantity as CASSYQuantity };
            } else if (quantity == tQuantity) {
                channelOject = new Channel() { CASSYIOs = inputs.Cassyios, TimeChannelType = TimeChannelType.T, TimeScale = timing.MeasurementTimeScale };
            } else if (quantity == nQuantity) {
                channelOject = new Channel() { CASSYIOs = inputs.Cassyios, TimeChannelType = TimeChannelType.N };
            } else {
                return null;
            }
            return channelOject;
        }

        private void OnPropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void quantity_SelectedChanged(object sender, EventArgs e) {
            var quantity = (CASSYQuantity)sender;
            if (quantity.Selected) {
                AddQuantity(quantity, true);
            } else {
                RemoveQuantity(quantity);
            }
        }

        private void RemoveQuantity(CASSYQuantity quantity) {
            ChannelItem item;
            // If the X item being removed is the plotted one, the X axis first falls back to n or
            // t before disposal. Each loop repeats while a key for the quantity is still found.
            while ((item = xChannelQuantities.FirstOrDefault(x => x.Value == quantity).Key) != null) {
                if (item.IsPlotted) {
                    SetAutoXChannel();
                }
                item.Dispose();
            }
            Channel channel;
            while ((item = yChannelQuantities.FirstOrDefault(x => x.Value == quantity).Key) != null) {
                // The channel is looked up before the item is disposed, because disposal removes
                // the item's entry from channels.
                channel = channels[item];
                item.Dispose();
                channel.Dispose();
            }
            // Runs between the item and channel loops, so a new default Y curve is chosen only
            // from quantities that remain.
            CheckYAxisQuantity();
            while ((channel = Channels.FirstOrDefault(x => x.ParentQuantity == quantity)) != null) {
                channel.Dispose();
            }
        }

        private void SetAutoXChannel() {
            if (inputs.Cassyios.MeasurementMode == MeasurementMode.SingleMeasurement) {
                // Setting IsPlotted on the n or t X item runs the X handler, which does the actual
                // switch.
                xChannelQuantities.First(x => x.Value == nQuantity).Key.IsPlotted = true;
            } else {
                xChannelQuantities.First(x => x.Value == tQuantity).Key.IsPlotted = true;
            }
        }

        private void time_MeasurementTimeScaleChanging(object sender, TimeScaleChangingEventArgs e) {
            foreach (var channel in Channels) {
                channel.TimeScale = e.TimeScale;
            }
        }

        private void xChannelItem_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            var item = sender as ChannelItem;
            if ((e.PropertyName == nameof(item.IsPlotted)) || (e.PropertyName == nameof(item.IsScale1))) {
                if (item.IsPlotted) {
                    if (item != currentXChannelItem) {
                        foreach (var y in YChannels) {
                            // The Y twin of the outgoing X channel becomes valid again. For
                            // example, leaving t re-enables the t Y item that the constructor
                            // marked invalid.
                            if (y.Symbol == currentXChannelItem.Symbol) {
                                y.IsValidY = true;
                            }
                        }
                        currentXChannelItem = item;

                        var activeChannel = channels[item];
                        var oldActiveChannel = activeChannels[0];
                        // Slot 0 of activeChannels always holds the current X channel.
                        activeChannels[0] = activeChannel;

                        foreach (var curve in Curves) {
                            curve.XAxis = activeChannel;
                            Channel curveX = null;
                            // With time on X, a curve whose Y quantity names a default X quantity
                            // takes its X values from that quantity's channel; every other curve
                            // has its XValues cleared.
                            if (activeChannel.TimeChannelType == TimeChannelType.T && curve.YAxis.ParentQuantity != null && curve.YAxis.ParentQuantity.DefaultXQuantity != null)
                                curveX = Channels.FirstOrDefault(x => x.ParentQuantity == curve.YAxis.ParentQuantity.DefaultXQuantity);
                            curve.XValues = curveX;
                        }
                        var oldXChannel = XScaleChannel;
                        XScaleChannel = activeChannel;
                        if (activeChannel.TimeChannelType == TimeChannelType.T) {
                            // Time X brings every other time-type channel into the active list; a
                            // non-time X removes them all except the one just replaced.
                            activeChannels.AddRange(from x in Channels where x != activeChannel && x.TimeChannelType == TimeChannelType.T select x);
                        } else {
                            foreach (var channel in from x in Channels where x != oldActiveChannel && x.TimeChannelType == TimeChannelType.T select x) {
                                activeChannels.Remove(channel);
                            }
                        }
                        // Unplotting the other X items runs the else branch below for each, which
                        // only clears their flags.
                        foreach (var yitem in (from x in xChannelItems where x != item select x).ToList()) {
                            yitem.IsPlotted = false;
                            yitem.IsScale1 = false;
                        }
                        // The Y twin of the new X channel is unplotted and marked invalid, so no
                        // channel is plotted against itself.
                        foreach (var yitem in from x in channels where (x.Value == XScaleChannel && yChannelItems.Contains(x.Key)) select x.Key) {
                            yitem.IsPlotted = false;   // if we look at another xchannel we dont need the same y selected
                            yitem.IsValidY = false;
                        }
                        // If no Y scale is left, the old X channel is plotted on Y. For example,
                        // with U1 plotted against t, choosing U1 as X unplots U1 on Y and then
                        // plots t against U1, which swaps the axes.
                        if (Y1ScaleChannel == null && Y2ScaleChannel == null) {
                            foreach (var yitem in from x in channels where (x.Value == oldXChannel && yChannelItems.Contains(x.Key)) select x.Key) {
                                yitem.IsPlotted = true;
                            }
                        }
                    }
                    // Setting IsScale1 runs this handler again; that pass finds the item already
                    // current and only sets the flag again.
                    item.IsScale1 = true;
                } else {
                    if (item == currentXChannelItem) {
                        // Unplotting the current X item is undone unless the item is being
                        // disposed. In that case the current X falls back to the t item, so there
                        // is always an X channel.
                        if (!item.Disposing) {
                            item.IsScale1 = true;
                            item.IsPlotted = true;
                        } else {
                            item.IsScale1 = false;
                            item.IsPlotted = false;
                            currentXChannelItem = xChannelQuantities.First(x => x.Value == tQuantity).Key;
                        }
                    } else {
                        item.IsScale1 = false;
                        item.IsPlotted = false;
                    }
                }
            }
        }

        private void yChannelItem_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            var item = sender as ChannelItem;
            if (e.PropertyName == nameof(item.IsPlotted)) {
                if (item.IsPlotted) {
                    item.IsEval = true;
                    var channelX = channels[currentXChannelItem];
                    var channelY = channels[item];
                    Channel channelX2 = null;
                    Channel channelY2 = null;
                    // Companion channels for the curve: with time on X, the Y quantity's default X
                    // channel; with time on Y, the X quantity's default X channel. If no such
                    // quantity exists, the companion is null.
                    if (channelX.TimeChannelType == TimeChannelType.T && channelY.ParentQuantity != null && channelY.ParentQuantity.DefaultXQuantity != null)
                        channelX2 = Channels.FirstOrDefault(x => x.ParentQuantity == channelY.ParentQuantity.DefaultXQuantity);
                    if (channelY.TimeChannelType == TimeChannelType.T && channelX.ParentQuantity != null && channelX.ParentQuantity.DefaultXQuantity != null)
                        channelY2 = Channels.FirstOrDefault(x => x.ParentQuantity == channelX.ParentQuantity.DefaultXQuantity);
                    var curve = new Curve(channelX, channelY, null, channelX2, channelY2);
                    Curves.Add(curve);
                    curves.Add(item, curve);
                    // The curve's colour is copied to the item and, for real quantities, stored in
                    // Colors so other views show the same colour.
                    item.LineColor = curve.Color;
                    if (yChannelQuantities[item] is CASSYQuantity) {
                        Colors[(CASSYQuantity)yChannelQuantities[item], "Color"].Value = curve.Color;
                    }
                    // The first plotted curve takes scale 1 and the second takes scale 2; later
                    // ones take no scale until a slot frees up.
                    if (Y1ScaleChannel == null) {
                        Y1ScaleChannel = channelY;
                        item.IsScale1 = true;
                    } else if (Y2ScaleChannel == null) {
                        Y2ScaleChannel = channelY;
                        item.IsScale2 = true;
                    }
                    activeChannels.Add(channelY);
                    // Plotting the current X channel as Y moves X back to n or t, depending on the
                    // measurement mode.
                    if (channelY == XScaleChannel) {
                        SetAutoXChannel();
                    }
                } else {
                    item.IsEval = false;
                    item.IsScale1 = false;
                    item.IsScale2 = false;
                    // IsPlotted is already false here, so setting it again keeps the item out of
                    // the LastOrDefault search below.
                    item.IsPlotted = false;
                    item.LineColor = Color.Black;
                    if (yChannelQuantities[item] is CASSYQuantity) {
                        Colors[(CASSYQuantity)yChannelQuantities[item], "Color"].Value = Color.Transparent;
                    }
                    var curve = curves[item];
                    var channel = channels[item];
                    if (Y1ScaleChannel == curve.YAxis) {
                        // Scale 1 passes to the last plotted Y item still on show; if none is
                        // left, scale 1 is cleared.
                        var last = yChannelItems.LastOrDefault(x => x.IsPlotted);
                        if (last != null) {
                            last.IsScale1 = true;
                            last.IsScale2 = false;
                        } else {
                            Y1ScaleChannel = null;
                        }
                    }
                    if (Y2ScaleChannel == curve.YAxis) {
                        Y2ScaleChannel = null;
                    }
                    curve.Dispose();
                    curves.Remove(item);
                    int i = 0;
                    // Finds the first slot that holds this channel and removes only that one
                    // entry, leaving later duplicates in place.
                    for (; i < activeChannels.Count && activeChannels[i] != channel; i++) { }
                    if (i < activeChannels.Count) {
                        activeChannels.RemoveAt(i);
                    }
                }
            } else if (e.PropertyName == nameof(item.IsScale1)) {
                if (item.IsScale1) {
                    item.IsPlotted = true;
                    Y1ScaleChannel = channels[item];
                    // Scale 1 is exclusive, so every other Y item loses it; each of those runs the
                    // else branch below.
                    foreach (var xitem in yChannelQuantities.Keys.Where(x => x != item)) {
                        xitem.IsScale1 = false;
                    }
                } else {
                    if (item.IsPlotted) {  // not selected via xitem
                        // A plotted item keeps scale 1 when no other item holds it, so there is
                        // always a scale 1 while anything is plotted.
                        if (yChannelQuantities.All(x => !x.Key.IsScale1)) {
                            item.IsScale1 = true;
                        }
                    }
                }
            } else if (e.PropertyName == nameof(item.IsScale2)) {
                if (item.IsScale2) {
                    item.IsPlotted = true;
                    Y2ScaleChannel = channels[item];
                    foreach (var xitem in yChannelQuantities.Keys.Where(x => x != item)) {
                        xitem.IsScale2 = false;
                    }
                } else {
                    // Scale 2 may end up empty, and its channel is cleared only when no Y item
                    // claims it.
                    if (yChannelQuantities.All(x => !x.Key.IsScale2)) {
                        Y2ScaleChannel = null;
                    }
                }
            } else if (e.PropertyName == nameof(item.IsEval)) {
                // Turning IsEval off on a plotted item is undone, and instead opens a sheet
                // listing evaluation names. The item rides along in Data so the answer can find
                // its curve.
                if (!item.IsEval && item.IsPlotted) {
                    item.IsEval = true;
                    var actionSheet = ActionSheet.Create(Evaluations.Evaluations.EvaluationNames, Languages.Evaluation);
                    actionSheet.Answered += actionSheet_Answered;
                    actionSheet.Data = item;
                    ActionSheet.Add(actionSheet);
                }
            }
        }
        void actionSheet_Answered(object sender, EventArgs e) {
            var actionSheet = (ActionSheet)sender;
            // Each sheet is answered once, so the handler unsubscribes itself first.
            actionSheet.Answered -= actionSheet_Answered;
            // This answer opens a second sheet listing the current evaluations and stops there; no
            // evaluation is created.
            if (actionSheet.Answer == "???remove???") {
                var options = (from x in Curves.Evaluations select x.ToString()).ToArray();
                var removeActionSheet = ActionSheet.Create(options);
                ActionSheet.Add(removeActionSheet);
                return;
            }
            MessagingCenter.Send(this, "close settings");
            try {
                // The lookup throws KeyNotFoundException when the item no longer has a curve, for
                // example after it was unplotted while the sheet was open; in that case nothing is
                // added.
                var curve = curves[(ChannelItem)actionSheet.Data];
                Curves.MarkerCurve = curve;
                var addActionSheet = Evaluations.Evaluations.Create(actionSheet.Answer, Curves);
                if (addActionSheet != null) {
                    addActionSheet.Init(curve);
                    Curves.Evaluations.Add(addActionSheet);
                    // The new evaluation enters editing mode and is parked as pending, so the user
                    // completes it on the marker curve.
                    addActionSheet.Editing = true;
                    Curves.PendingEvaluation = addActionSheet;
                }
            } catch (KeyNotFoundException) { }
        }

        void tChannel_Changed(object sender, ChangedEventArgs e) {
            if (e.Changed == ChangedEvent.Zoom || e.Changed == ChangedEvent.Range) {
                var channel = Channels[1];//tchannel
                var range = channel.Range;
                if (channel.AutoTimeRange) {
                    // With AutoTimeRange on, the t channel's range is widened to cover every
                    // time-type channel that has an X item. For example, t at 0..10 and another
                    // time channel at 2..15 give 0..15.
                    range = channels.Where(x => x.Value.TimeChannelType == TimeChannelType.T && XChannels.Contains(x.Key)).Select(x => x.Value.Range).Aggregate(range, (x, y) => new Range(Math.Min(x.Min, y.Min), Math.Max(x.Max, y.Max)));
                }
                channel.Range = range;
            }
        }
    }
}
