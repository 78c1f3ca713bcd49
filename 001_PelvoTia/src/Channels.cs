/*
 * Holds an observable list of Channel objects and loads or saves its xchannel index as XML
 * attributes, alongside an event-args type carrying a min, max and Range. Read moves the reader to
 * the named element before ReadAttributes parses it, while Write emits xchannel and the current
 * count. ValueCount and Last are computed from the items on each call.
 */
using System;
using System.Linq;
using System.Xml;
using System.Collections.ObjectModel;

namespace PelvoTia
{
    public class Channels : ObservableCollection<Channel>
    {

        public void Read(XmlReader xml, string xmlName)
        {
            // If the reader is not already on the named element, it skips forward among siblings
            // to one with that name.
            if (xml.Name != xmlName)
                xml.ReadToNextSibling(xmlName);
            ReadAttributes(xml, null);
        }

        public Channels() : base()
        { }

        public void Write(XmlWriter xml, object reference)
        {
            WriteAttributes(xml, null);
        }

        protected Channel CreateItem(XmlReader xml, object reference)
        {
            return null;
        }

        public int LoadedXIndex { get; set; }


        protected void ReadAttributes(XmlReader xml, object reference)
        {
            // Defaults to -1 so a missing xchannel attribute leaves no index.
            LoadedXIndex = -1;
            for (int i = 0; i < xml.AttributeCount; i++)
            {
                xml.MoveToAttribute(i);
                if (xml.Name == "xchannel")
                {
                    LoadedXIndex = xml.ReadContentAsInt();
                }
            }
        }

        protected void WriteAttributes(XmlWriter xml, object reference)
        {
            xml.WriteAttributeString("xchannel", XmlConvert.ToString(LoadedXIndex));
            xml.WriteAttributeString("count", XmlConvert.ToString(base.Count));
        }


        public int ValueCount
        {
            get
            {
                // Takes the largest channel ValueCount, so channels with 3 and 5 values give 5,
                // and an empty collection gives 0.
                int count = 0;
                foreach (Channel channel in this)
                    if (channel.ValueCount > count)
                        count = channel.ValueCount;
                return count;
            }
        }


        /// <summary>
        /// Indexes Count - 1, so an empty collection throws ArgumentOutOfRangeException.
        /// </summary>
        public Channel Last { get { return base[base.Count - 1]; } }

    }


    public class OutOfRangeEventArgs : EventArgs
    {
        double min;
        double max;
        Range range;


        public OutOfRangeEventArgs(double min, double max, Range range)
        {
            this.min = min;
            this.max = max;
            this.range = range;
        }


        public double Max { get { return max; } }

        public double Min { get { return min; } }

        public Range Range { get { return range; } }
    }
}
