/*
 * Keeps an observable list of curve evaluations and relays each member's Changed event through one
 * collection-level Changed event. It subscribes when an item is added or replaced, and
 * unsubscribes when an item is removed, replaced or cleared. A static table lists the evaluation
 * types, some on their own and some grouped under localized titles. It supplies the display names
 * and lets Create build an evaluation from such a name by reflection. Read only positions the
 * reader on the "evaluations" element, and Write only emits a count attribute.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Xml;
using Xamarin.Forms;

namespace PelvoTia.Evaluations
{
    public class Evaluations : ObservableCollection<Evaluation>
    {

        public Evaluations()
        {
            // Hooked once here, so every later Add, Remove or Replace passes through the handler.
            CollectionChanged += Evaluations_CollectionChanged;
        }



        public void Read(XmlReader xml, Curves curves)
        {
            if (xml.Name != "evaluations")
                xml.ReadToNextSibling("evaluations");
        }



        /// <summary>
        /// Keeps the table's shape: a type becomes its display name, and a group becomes a (title,
        /// names) tuple.
        /// </summary>
        public static object[] EvaluationNames { get { return ConvertType(evaluationsTypes); } }

        static object[] ConvertType(object[] types)
        {
            return types.Select(x =>
            {
                if (x is Type)
                    return GetName((Type)x);
                else
                {
                    var typesTuple = (Tuple<string, object[]>)x;
                    // Recurses into the group's members; the cast to object lets both branches of
                    // the lambda return one type.
                    return (object)Tuple.Create(typesTuple.Item1, ConvertType(typesTuple.Item2));
                }
            }).ToArray();
        }



        public static string GetName(Type type)
        {
            // Looks up a static property named "Eval_" plus the class name, e.g. Eval_YMeanValue
            // for YMeanValue. If there is none, the bare class name is returned.
            var info = typeof(Languages).GetTypeInfo().GetDeclaredProperty("Eval_" + type.Name);
            if (info != null)
                return (string)info.GetValue(null);
            else
                return type.Name;
        }

        public static Evaluation Create(string name, Curves curves)
        {
            Type type;
            // Opens only one level of groups and keeps only Type entries, so the search covers the
            // top-level types and each group's members.
            var types = evaluationsTypes.SelectMany(x => x is Tuple<string, object[]> ? ((Tuple<string, object[]>)x).Item2 : new[] { x }).OfType<Type>();
            try
            {
                // First throws InvalidOperationException when no localized name matches. The catch
                // then retries against raw class names, so Create accepts either form.
                type = types.First(x =>
                {
                    var info = typeof(Languages).GetTypeInfo().GetDeclaredProperty("Eval_" + x.Name);
                    if (info != null && (string)info.GetValue(null) == name)
                        return true;
                    return false;
                });
            }
            catch (InvalidOperationException)
            {
                type = types.FirstOrDefault(x => x.Name == name);
            }
            if (type != null)
                return (Evaluation)Activator.CreateInstance(type, curves);
            else
                return null;
        }



        static object[] evaluationsTypes = { typeof(YMeanValue), typeof(Tangent),
                                             Tuple.Create(Languages.Eval_Lines, new object[] { typeof(YLineFit), typeof(OLineFit) }),
                                             Tuple.Create(Languages.Eval_Parabolas, new object[] { typeof(YParabolaFit), typeof(OParabolaFit) }),
                                             Tuple.Create(Languages.Eval_Hyperbola, new object[] { typeof(Hyperbola1Fit), typeof(Hyperbola2Fit) }),
                                             Tuple.Create(Languages.Eval_Exp, new object[] { typeof(ExpFit), typeof(EnvFit) }),
                                             Tuple.Create(Languages.Eval_Integrals, new object[] { typeof(XIntegral), typeof(PeakIntegral), typeof(OriginIntegral) }),
                                             typeof(EquivalencePoint), typeof(SystoleDiastole) };

        public void Write(XmlWriter xml, Curves curves)
        {
            WriteAttributes(xml, curves);
        }

        protected void WriteAttributes(XmlWriter xml, object reference)
        {
            xml.WriteAttributeString("count", XmlConvert.ToString(Count));
        }

        public event EventHandler<ChangedEventArgs> Changed;



        /// <summary>
        /// Searches in two passes, so a direct hit on any evaluation wins over a background hit.
        /// This way, one evaluation's background cannot shadow another's shape. Hidden and
        /// read-only evaluations are skipped.
        /// </summary>
        public Evaluation GetSelectedEvaluation(Point pos)
        {
            foreach (var evaluation in this)
                if (evaluation.Visible && !evaluation.ReadOnly && evaluation.IsSelected(pos))
                    return evaluation;
            foreach (var evaluation in this)
                if (evaluation.Visible && !evaluation.ReadOnly && evaluation.IsSelectedBackground(pos))
                    return evaluation;
            return null;
        }



        void Evaluations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        // Reads only the first new item, matching the single-item events that Add
                        // and Insert raise.
                        var evaluation = (Evaluation)e.NewItems[0];
                        evaluation.Changed += Evaluation_Changed;
                        // Fires a Complete change at once, so listeners redraw for the newly added
                        // evaluation.
                        Evaluation_Changed(evaluation, new ChangedEventArgs(ChangedEvent.Complete));
                        break;
                    }
                case NotifyCollectionChangedAction.Remove:
                    {
                        var evaluation = (Evaluation)e.OldItems[0];
                        evaluation.Changed -= Evaluation_Changed;
                        break;
                    }
                case NotifyCollectionChangedAction.Replace:
                    // Handles a Replace as a Remove followed by an Add. The old item loses its
                    // subscription, and the new one gains it along with its Complete notification.
                    Evaluations_CollectionChanged(sender, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, e.OldItems[0], e.OldStartingIndex));
                    Evaluations_CollectionChanged(sender, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, e.NewItems[0], e.NewStartingIndex));
                    break;
                // The Reset raised by Clear needs nothing more; ClearItems has already detached
                // the handlers. Move throws.
                case NotifyCollectionChangedAction.Reset:
                    break;
                default: throw new NotSupportedException();
            }
        }

        protected override void ClearItems()
        {
            // The Reset event carries no old items, so handlers must be detached here while the
            // items are still present.
            foreach (Evaluation evaluation in this)
                evaluation.Changed -= Evaluation_Changed;
            base.ClearItems();
        }

        void Evaluation_Changed(object sender, ChangedEventArgs e)
        {
            if (Changed != null)
                Changed(sender, e);
        }
    }
}
