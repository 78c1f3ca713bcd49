using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using PelvoTia.Evaluations;

namespace PelvoTia.Tests.App
{
    /// <summary>
    /// Channels filled by hand and evaluations run on them as a loaded file runs them.
    /// </summary>
    static class Data
    {
        public static Channel Channel(string symbol, params double[] values)
        {
            var channel = new Channel { Symbol = symbol };
            for (int i = 0; i < values.Length; i++)
                channel[i] = new ChannelValue(values[i], channel);
            return channel;
        }

        public static double[] Steps(double from, double to, double step)
        {
            return Enumerable.Range(0, (int)Math.Round((to - from) / step) + 1).Select(i => from + i * step).ToArray();
        }

        public static double Gauss(double x, double n, double µ, double σ)
        {
            return n / σ / Math.Sqrt(2 * Math.PI) * Math.Exp(-(x - µ) * (x - µ) / 2 / σ / σ);
        }

        /// <summary>
        /// Reads the evaluation over the whole curve y(x) from its file element, lets it calculate
        /// as any complete change of the curve does, and gives the element it saves.
        /// </summary>
        public static XElement Evaluate(string element, double[] x, double[] y)
        {
            Xamarin.Forms.Forms.Init(new Android.Content.Context(), null);
            Channel xChannel = Channel("x", x), yChannel = Channel("y", y);
            var curves = new Curves(null);
            new DiagramView { Curves = curves };
            curves.Add(new Curve(xChannel, yChannel, null));
            var name = element.Split(' ')[0];
            var xml = XmlReader.Create(new StringReader("<" + element + " curve=\"0\" i0=\"0\" i1=\"" + (x.Length - 1) + "\"/>"));
            var evaluation = Evaluation.Create(xml, curves);
            yChannel.OnChanged(ChangedEvent.Complete);
            var text = new StringBuilder();
            using (var writer = XmlWriter.Create(text))
                evaluation.Write(writer, curves);
            var saved = XElement.Parse(text.ToString());
            if (saved.Name != name)
                throw new InvalidOperationException(saved.Name.ToString());
            return saved;
        }

        public static double Get(this XElement element, string attribute)
        {
            return XmlConvert.ToDouble(element.Attribute(attribute).Value);
        }
    }
}
