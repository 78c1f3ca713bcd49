/*
 * Drives a binary output from two Threshold objects: Threshold01 switches it on and Threshold10
 * switches it off, both picking their trigger quantity from the shared TriggerQuantities list.
 * SetMeasuredValue updates BinaryValue, raises BinaryValueChanged on a change and reports 1 or 0,
 * inverted by Toggle outside process mode. The state, the toggle flag and both threshold settings
 * round-trip through XML attributes.
 */
using System;
using System.Xml;

namespace WELVAVEX.Api.IOs
{
  class CASSYThresholdQuantity : CASSYEmptyFastOscilloscopeQuantity, IThresholds, IPersistent
  {
    #region Fields

    private CASSYQuantity[] triggerQuantities;

    #endregion Fields

    #region Properties

    public bool Toggle { get; set; }
    public bool BinaryValue { get; set; }
    public Threshold Threshold01 { get; }
    public Threshold Threshold10 { get; }

    public CASSYQuantity[] TriggerQuantities
    {
      get { return triggerQuantities; }
      set { SetTriggerQuantities(value); }
    }

    public override QuantityType QuantityType => QuantityType.Output;

    public event EventHandler BinaryValueChanged;

    #endregion Properties

    #region Constructors

    public CASSYThresholdQuantity(CASSYIO output, string name, string symbol) : base(output, name, symbol)
    {
      triggerQuantities = new CASSYQuantity[0];
      // The on threshold reacts to a rising condition, the off threshold to a falling one.
      Threshold01 = new Threshold(true);
      Threshold10 = new Threshold(false);
    }

    #endregion Constructors

    #region Internals

    public void ReadAttributes(AnsiStreamReader reader, bool addedLine) { }

    public void ReadAttribute(XmlReader xml)
    {
      switch (xml.Name)
      {
        case "binaryvalue": BinaryValue = xml.ReadContentAsBoolean(); return;
        case "toggle":      Toggle = xml.ReadContentAsBoolean();      return;
      }
      // The nine-character prefix is cut off, so "trigger01value" reaches Threshold01 as "value".
      if (xml.Name.StartsWith("trigger01")) Threshold01.ReadAttribute(xml, xml.Name.Substring(9));
      if (xml.Name.StartsWith("trigger10")) Threshold10.ReadAttribute(xml, xml.Name.Substring(9));
    }

    public void WriteAttributes(XmlWriter xml)
    {
      // Only non-default settings are written, and a threshold without a trigger quantity is left
      // out entirely.
      if (BinaryValue) xml.WriteAttributeString("binaryvalue", XmlConvert.ToString(BinaryValue));
      if (Toggle) xml.WriteAttributeString("toggle", XmlConvert.ToString(Toggle));
      if (Threshold01.TriggerQuantity != null) Threshold01.WriteAttributes(xml, "trigger01");
      if (Threshold10.TriggerQuantity != null) Threshold10.WriteAttributes(xml, "trigger10");
    }

    #endregion Internals

    #region Methods

    /// <summary>
    /// Both thresholds get the same list, which also lets them resolve a quantity index read from
    /// XML.
    /// </summary>
    void SetTriggerQuantities(CASSYQuantity[] value)
    {
      triggerQuantities = value;
      Threshold01.TriggerQuantities = triggerQuantities;
      Threshold10.TriggerQuantities = triggerQuantities;
    }

    #endregion Methods

    #region Overrides

    internal override void SetMeasuredValue()
    {
      var value = BinaryValue;
      // Each threshold may report an edge only while it could change the state (off for 01, on for
      // 10) and while the other one is not in its dead time.
      var signal01 = Threshold01.GetSignal(!value && !Threshold10.IsDeadTimeSet);
      var signal10 = Threshold10.GetSignal(value && !Threshold01.IsDeadTimeSet);
      // A true signal sets the state. A false one marks the end of a dead time and reverts the
      // state unless the opposite threshold is configured to do that. With only Threshold01 set
      // and a duration, the output is therefore a pulse of that length.
      if (signal01 != null)
        if (signal01.Value) value = true;
        else if (!Threshold10.TriggerActive || Threshold10.TriggerQuantity == null) value = false;
      if (signal10 != null)
        if (signal10.Value) value = false;
        else if (!Threshold01.TriggerActive || Threshold01.TriggerQuantity == null) value = true;
      if (BinaryValue != value)
      {
        BinaryValue = value;
        BinaryValueChanged?.Invoke(this, EventArgs.Empty);
      }
      // Toggle changes only the reported value, not BinaryValue or the event.
      if (OscilloscopeMode != MeasurementMode.Process && Toggle) value = !value;
      MeasuredValue = value ? 1 : 0;
    }

    #endregion Overrides
  }
}
