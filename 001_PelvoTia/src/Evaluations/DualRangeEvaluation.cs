using System;
using Xamarin.Forms;
using System.Xml;

namespace PelvoTia.Evaluations
{
  /// <summary>
  /// Eine Berechnung, die zwei bestimmte, von der Schülerin oder dem Schüler 
  /// aus der Kurve ausgewählte Ausschnitte betrifft.
  /// </summary>
  public abstract class DualRangeEvaluation : Evaluation
  {
    /// <summary>
    /// Both ranges use -1 for "not selected"; unlike RangeEvaluation, there is no Int32.MaxValue
    /// end marker here.
    /// </summary>
    private int firstIndex1;
    private int lastIndex1;
    private int firstIndex2;
    private int lastIndex2;
    private bool reverse;
    /// <summary>
    /// FirstRange tells whether the first range is done, so input can go to the second one.
    /// </summary>
    private bool firstRange;

    /// <summary>
    /// Ist der zweite Index fest (nämlich firstIndex2 bzw. lastIndex2) und der 
    /// erste verschiebbar (nämlich firstIndex1 bzw. lastIndex1)?
    /// </summary>
    protected bool Reverse { get { return reverse; } set { reverse = value; } }

    /// <summary>
    /// True genau dann, wenn der erste Bereich der Auswertung bereits erstellt worden ist.
    /// </summary>
    protected bool FirstRange { get { return firstRange; } set { firstRange = value; } }

    /// <summary>
    /// Der Index der Kurve des ersten Datenpunktes des ersten Ausschnitts.
    /// </summary>
    public int FirstIndex1 { get { return firstIndex1; } protected set { firstIndex1 = value; } }

    /// <summary>
    /// Der Index der Kurve des letzten Datenpunktes des ersten Ausschnitts.
    /// </summary>
    public int LastIndex1 { get { return lastIndex1; } protected set { lastIndex1 = value; } }

    /// <summary>
    /// Der kleinere der Werte FirstIndex1 und LastIndex1.
    /// </summary>
    public int MinIndex1 { get { return Math.Min(firstIndex1, lastIndex1); } }

    /// <summary>
    /// Der größere der Werte FirstIndex1 und LastIndex1.
    /// </summary>
    public int MaxIndex1 { get { return Math.Max(firstIndex1, lastIndex1); } }

    /// <summary>
    /// Der Index der Kurve des ersten Datenpunktes des zweiten Ausschnitts.
    /// </summary>
    public int FirstIndex2 { get { return firstIndex2; } protected set { firstIndex2 = value; } }

    /// <summary>
    /// Der Index der Kurve des letzten Datenpunktes des zweiten Ausschnitts.
    /// </summary>
    public int LastIndex2 { get { return lastIndex2; } protected set { lastIndex2 = value; } }

    /// <summary>
    /// Der kleinere der Werte FirstIndex2 und LastIndex2.
    /// </summary>
    public int MinIndex2 { get { return Math.Min(firstIndex2, lastIndex2); } }

    /// <summary>
    /// Der größere der Werte FirstIndex2 und LastIndex2.
    /// </summary>
    public int MaxIndex2 { get { return Math.Max(firstIndex2, lastIndex2); } }

    /// <summary>
    /// Erzeugt einen leeren DualRangeEvaluation.
    /// </summary>
    protected DualRangeEvaluation(string xmlName, Curves curves, bool pending)
      : base(xmlName, curves, pending)
    {
      // All four indexes at -1 mark an evaluation that has nothing selected yet.
      firstIndex1 =lastIndex1 =firstIndex2 =lastIndex2 =-1;
    }

    /// <summary>
    /// Erzeugt einen DualRangeEvaluation für die angegebenen Kurventeile.
    /// </summary>
    /// <param name="xmlName"></param>
    /// <param name="curve"></param>
    /// <param name="firstIndex1"></param>
    /// <param name="lastIndex1"></param>
    /// <param name="firstIndex2"></param>
    /// <param name="lastIndex2"></param>
    protected DualRangeEvaluation(string xmlName, Curve curve,
      int firstIndex1, int lastIndex1, int firstIndex2, int lastIndex2)
      : base(xmlName, curve)
    {
      this.firstIndex1 = firstIndex1;
      this.lastIndex1 = lastIndex1;
      this.firstIndex2 = firstIndex2;
      this.lastIndex2 = lastIndex2;

      // Calculate runs in the constructor, before the subclass constructor body has run.
      Visible = Calculate();
    }

    /// <summary>
    /// Erzeugt einen DualRangeEvaluation, der im Kurvenmenü aussehen soll wie der 
    /// in der XML-Datei beschriebene, der aber nicht wirklich erzeugt wird.
    /// </summary>
    /// <param name="xml"></param>
    protected DualRangeEvaluation(XmlReader xml, Curves curves)
      : base(xml, curves)
    {
      // The fields are assigned directly, so the stored indexes are kept exactly.
      firstIndex1 = XmlConvert.ToInt32(xml.GetAttribute("i0"));
      lastIndex1 = XmlConvert.ToInt32(xml.GetAttribute("i1"));
      firstIndex2 = XmlConvert.ToInt32(xml.GetAttribute("j0"));
      lastIndex2 = XmlConvert.ToInt32(xml.GetAttribute("j1"));
    }

    /// <summary>
    /// Speichert in der XML-Datei.
    /// </summary>
    /// <param name="xml"></param>
    protected override void Write(XmlWriter xml)
    {
      base.Write(xml);
      // The attribute names i0/i1 match RangeEvaluation, and j0/j1 hold the second range.
      xml.WriteAttributeString("i0", XmlConvert.ToString(firstIndex1));
      xml.WriteAttributeString("i1", XmlConvert.ToString(lastIndex1));
      xml.WriteAttributeString("j0", XmlConvert.ToString(firstIndex2));
      xml.WriteAttributeString("j1", XmlConvert.ToString(lastIndex2));
    }

    /// <summary>
    /// Ändert die Indexe der Anfangs- und Endpunkte entsprechend dem Vorkommen 
    /// der darin vorkommenden Datenpunkte in der neuen X-Achse.
    /// </summary>
    /// <param name="newAxis"></param>
    public void ChangeXIndexes(Channel newAxis)
    {
      // All four lookups read the old axis before any index is changed; indexes not found are
      // kept.
      int i= Evaluation.FindIndexOf(newAxis, XAxis[FirstIndex1]);
      int j= Evaluation.FindIndexOf(newAxis, XAxis[LastIndex1]);
      int i2= Evaluation.FindIndexOf(newAxis, XAxis[FirstIndex2]);
      int j2= Evaluation.FindIndexOf(newAxis, XAxis[LastIndex2]);
      if (i >= 0) FirstIndex1 = i;
      if (j >= 0) LastIndex1 = j;
      if (i2 >= 0) FirstIndex2 = i2;
      if (j2 >= 0) LastIndex2 = j2;
    }
  }
}
