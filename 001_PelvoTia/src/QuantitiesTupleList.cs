/*
 * Exposes the values of the filtered active channels as a read-only, observable list of rows for
 * display and text export. Each ChannelValueRow is created once per index in a fixed-size array
 * and refreshed in place. When the filtered channel set changes, ResetChannels rebuilds the rows
 * and resubscribes to each channel. Per-channel value changes then either extend the visible rows
 * or trigger a full recache. Count is capped at MaxShownValues, and mutating list operations throw
 * NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;

namespace PelvoTia
{
    public class QuantitiesTupleList :
        IReadOnlyList<ChannelValueRow>, INotifyCollectionChanged, IList<ChannelValueRow>, IList

    {

        /// <summary>
        /// Source of both the channel collection used for the row count and the filtered channel
        /// list that forms the row columns.
        /// </summary>
        public ChannelsCurvesViewModel ChannelsCurvesVM { get; private set; }

        /// <summary>
        /// Until the filtered channel collection first raises CollectionChanged, no channel is
        /// subscribed and Count stays 0.
        /// </summary>
        public QuantitiesTupleList(ChannelsCurvesViewModel vm)
        {
            ChannelsCurvesVM = vm;

            ((INotifyCollectionChanged)ChannelsCurvesVM.FilteredActiveChannels).CollectionChanged += Channels_CollectionChanged;

            // The backing array is sized once to Channel.MaxValues; later resets allocate a new
            // array of the same length.
            cachedValues = new ChannelValueRow[Channel.MaxValues];
            Count = 0;
        }


        /// <summary>
        /// Any change to the filtered channel set, whatever its action, rebuilds everything through
        /// ResetChannels.
        /// </summary>
        void Channels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ResetChannels();
        }

        /// <summary>
        /// Handles value changes of a single subscribed channel. Add and Replace are applied
        /// incrementally; all other actions trigger a full recache.
        /// </summary>
        void channel_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // resetEvent starts signaled and is re-set at the end, so only one channel handler
            // runs this body at a time.
            resetEvent.WaitOne();

            var channel = (Channel)sender;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Replace:
                    // check if values have been added in mid of already valid data.. this can happen when changing combinations of 8->16 or 16->32bits channels
                    if (e.NewStartingIndex < Count)
                    {
                        // only update from the point which has been changed..
                        var len = e.NewStartingIndex + e.NewItems.Count > Count ? Count - e.NewStartingIndex : e.NewItems.Count;
                        // Example: with Count 100, start 95 and 10 new items, len is 100 - 95 = 5,
                        // so rows 95 to 99 are refreshed here.
                        DoCache(e.NewStartingIndex, len);
                    }

                    // check if cache should be expanded..
                    if (e.NewStartingIndex + e.NewItems.Count > Count)
                    {
                        var oldLength = Count;
                        // Continuing the example, Count becomes 105, and rows 100 to 104 are
                        // created and announced as one Add starting at index 100. If Count is
                        // already at MaxShownValues, the clamp keeps it unchanged and no event is
                        // raised.
                        Count = e.NewStartingIndex + e.NewItems.Count;
                        if (Count > oldLength)
                        {
                            DoCache(oldLength, Count - oldLength);

                            var newItems = new List<ChannelValueRow>(Count - oldLength);
                            for (int n = oldLength; n < Count; n++)
                            {
                                // The new rows are read back after DoCache so that the event
                                // carries the cached row instances.
                                newItems.Add(this[n]);
                            }
                            OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newItems, oldLength));
                        }
                    }
                    break;
                default:
                    // all other cases, totally recache
                    DoCache(0, ((Channel)sender).ValueCount);
                    var oldCount = Count;

                    // The new count comes from the whole Channels collection, not from the sender.
                    // A Reset is raised only when the count differs; otherwise the existing rows
                    // have already been notified by DoCache.
                    Count = ChannelsCurvesVM.Channels.ValueCount;
                    
                    if (oldCount != Count)
                        OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs (NotifyCollectionChangedAction.Reset));
                    break;
            }
            resetEvent.Set();
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Copying the handler to a local keeps the null check and the invocation on the same
            // delegate.
            var handler = CollectionChanged;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Upper bound for Count. Example: a value count of 3000 is stored as 2050.
        /// </summary>
        static int MaxShownValues = 2050;


        private int count;
        public int Count
        {
            get
            {
                return count;
            }
            private set
            {
                if (value > MaxShownValues)
                {
                  count = MaxShownValues;
                }
                else
                {
                  count = value;
                }
            }
        }

        ChannelValueRow[] cachedValues;
        /// <summary>
        /// Used in ResetChannels as a seen-set, so that a channel listed twice is subscribed only
        /// once.
        /// </summary>
        Dictionary<Channel, int> oldCounts = new Dictionary<Channel, int>();
        /// <summary>
        /// Holds the channels whose CollectionChanged is currently hooked, so that the next reset
        /// can unhook exactly those.
        /// </summary>
        List<Channel> subscribedChannelList = new List<Channel>();

        AutoResetEvent resetEvent = new AutoResetEvent(true);

        void ResetChannels()
        {
              // Count is set before the array is replaced, so DoCache builds rows 0 to Count-1 in
              // the fresh array.
              Count = ChannelsCurvesVM.Channels.ValueCount;

              // nach diesem operator.. kann cachedValues nie wieder null sein!
              cachedValues = new ChannelValueRow[cachedValues.Length];
              DoCache(0, Count);

              // delete old subscription on cleared channels
              foreach (var x in subscribedChannelList)
              {
                  // Handlers are removed before new ones are added, so repeated resets do not
                  // stack duplicate subscriptions.
                  x.CollectionChanged -= channel_CollectionChanged;
              }
              subscribedChannelList.Clear();
              oldCounts.Clear();
              // add new subscription for all filtered channels

              foreach (var c in ChannelsCurvesVM.FilteredActiveChannels)
              {
                  if (!oldCounts.ContainsKey(c))
                  {
                      oldCounts.Add(c, 0);
                      c.CollectionChanged += channel_CollectionChanged;

                      subscribedChannelList.Add(c);
                  }
              }
        
              // Listeners are told to reload only after the rows and the subscriptions are
              // rebuilt.
              OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }


        // cache certain values range
        void DoCache(int offset, int range, bool alwaysUpdate = true)
        {
            // With no filtered channels, no rows are created and the indexer returns null for
            // every index.
            if (ChannelsCurvesVM.FilteredActiveChannels.Count > 0)
            {
                var channelsList = ChannelsCurvesVM.FilteredActiveChannels;
                for (int index = offset; index < offset + range; ++index)
                {
                    if (cachedValues[index] == null)
                    {
                        cachedValues[index] = new ChannelValueRow()
                        {
                            Index = index,
                            Columns = channelsList
                        };
                        // Newly created rows are not notified. Clearing the flag lasts for the
                        // rest of the loop, so existing rows later in the same range are also not
                        // notified in this call.
                        alwaysUpdate = false;
                    }
                    if (alwaysUpdate)
                        cachedValues[index].OnValuesChanged();
                }
            }
        }


        #region IReadOnlyList

        public bool IsReadOnly
        { get { return true; } }


        public IEnumerator<ChannelValueRow> GetEnumerator()
        {
            // Enumerates by index up to Count, so rows are read from the cache at the time each
            // item is requested.
            for (int i = 0; i < Count; i++)
            {
                yield return this[i];
            }
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion


        #region IList implementation

        public int IndexOf(ChannelValueRow value)
        {
            return IndexOf((object)value);
        }
        /// <summary>
        /// Matches by reference against the first Count cached rows only, and returns -1 when
        /// nothing matches.
        /// </summary>
        public int IndexOf(object value)
        {
            for (int i = 0; i < Count; i++)
                if (ReferenceEquals(cachedValues[i], value))
                    return i;
            return -1;
        }

        public string ToString(string separator = "\t", string quote = "")
        {
            string ret = string.Empty;
            // Rows that were never cached are skipped. Each remaining row contributes its values,
            // each wrapped in quote and joined by separator, followed by "\n".
            foreach (var t in this)
            {
                if (t == null)
                    continue;
                string curline = string.Empty;
                bool first = true;
                foreach (var thetuple in t)
                {
                    if (!first)
                        ret += separator;
                    first = false;
                    ret += quote;
                    ret += thetuple.ToString();
                    ret += quote;
                }
                ret += "\n";
            }
            return ret;
        }

        public string ToCSV()
        {
            string ret = string.Empty;
            // When the translated culture uses a comma as its decimal separator, fields are
            // separated by ";" so that values are not split.
            var csv_separator = Localization.TranslatedCulture.NumberFormat.CurrencyDecimalSeparator == "," ? ";" : ",";
            bool first = true;
            foreach (var c in ChannelsCurvesVM.FilteredActiveChannels)
            {
                if (!first)
                    ret += csv_separator;
                first = false;

                // A header cell reads as the parent quantity name plus a space if present, then
                // the symbol, then " / " and the unit when the unit is non-empty.
                if (c.ParentQuantity != null)
                    ret += c.ParentQuantity.Name + " ";

                ret += c.Symbol;
                if (c.Unit.Length > 0)
                    ret += " / " + c.Unit;
            }
            ret += "\n";
            // Data rows use the same separator as the header but are written without quotes.
            ret += ToString(csv_separator);
            return ret;
        }


        /// <summary>
        /// The MIN, MAX, SCALE, DEC and DEF header lines cover the filtered active channels, as the
        /// rows below do, each entry followed by a tab.
        /// </summary>
        public string ToDataLoggerString()
        {
            string ret = string.Empty;
            ret += "MIN=";
            foreach (var c in ChannelsCurvesVM.FilteredActiveChannels)
            {
                ret += c.ZoomedRange.Min.ToString() + "\t";
            }
            ret += "\nMAX=";
            foreach (var c in ChannelsCurvesVM.FilteredActiveChannels)
            {
                ret += c.ZoomedRange.Max.ToString() + "\t";
            }
            ret += "\nSCALE=";
            foreach (var c in ChannelsCurvesVM.FilteredActiveChannels)
            {
                ret += c.Scale.ToString() + "\t";
            }
            ret += "\nDEC=";
            foreach (var c in ChannelsCurvesVM.FilteredActiveChannels)
            {
                ret += c.Dec.ToString() + "\t";
            }
            ret += "\nDEF=";
            foreach (var c in ChannelsCurvesVM.FilteredActiveChannels)
            {

                // Unlike the CSV header, the parent quantity name is wrapped in double quotes
                // here.
                if (c.ParentQuantity != null)
                    ret += "\"" + c.ParentQuantity.Name + "\" ";

                ret += c.Symbol;

                if (c.Unit.Length > 0)
                    ret += " / " + c.Unit;

                ret += "\t";
            }
            ret += "\n";
            ret += ToString("\t", "");
            return ret;
        }


        #region unsupported operations

        public void CopyTo(ChannelValueRow[] array, int index)
        {
            throw new NotSupportedException();
        }
        public void CopyTo(Array array, int index)
        {
            throw new NotSupportedException();
        }


        /// <summary>
        /// Reports false even though every add and remove operation throws.
        /// </summary>
        public bool IsFixedSize
        { get { return false; } }



        public bool Contains(object item)
        {
            throw new NotSupportedException();
        }

        public bool Contains(ChannelValueRow item)
        {
            throw new NotSupportedException();
        }

        public int Add(object value)
        {
            throw new NotSupportedException();
        }
        public void Add(ChannelValueRow value)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public void Insert(int index, object value)
        {
            throw new NotSupportedException();
        }
        public void Insert(int index, ChannelValueRow value)
        {
            throw new NotSupportedException();
        }
        public void Remove(object value)
        {
            throw new NotSupportedException();
        }
        public bool Remove(ChannelValueRow value)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        #endregion

        #endregion


        #region ICollection

        public bool IsSynchronized
        { get { return false; } }

        /// <summary>
        /// Returns the list itself, so callers that lock on SyncRoot lock on this instance.
        /// </summary>
        public object SyncRoot
        { get { return this; } }

        #endregion

        #region IList

        object IList.this[int index]
        {
            get { return this[index]; }
            set { throw new NotSupportedException(); }
        }

        public ChannelValueRow this[int i]
        {
            get
            {
                // No bounds check against Count; indices below the array length but at or above
                // Count return whatever the cache holds there.
                return cachedValues[i];
            }
            set
            {
                throw new NotSupportedException();
            }
        }



        public string Title
        {
            get
            {
                
                return "abc"; 
            }
        }

        public int ColumnCount
        {
            get
            {
                // The column count is taken from the first row. It is 0 while that row has not
                // been cached, for example when no channels are filtered.
                return (this[0] == null) ? 0 : this[0].Length; 

            }
        }

        #endregion
    }
}
