/*
 * Detects when a trigger quantity crosses a threshold: either an analog value against TriggerValue
 * in the rising or falling sense, or a digital quantity's trigger state. GetSignal is polled and
 * returns true once per new crossing; with DurationActive it then starts a dead time of Duration
 * seconds that ends with a single false. Settings are stored as prefixed XML attributes, with the
 * trigger quantity saved as its index in TriggerQuantities and resolved once that list is
 * assigned. Changing quantity, value, direction or duration raises TriggerParameterChanged, and
 * changing activity or quantity forgets the last sample.
 */
using System;
using System.Xml;

namespace WELVAVEX.Api.IOs
{
  public class Threshold
  {
    #region Fields

    private bool triggerActive;
    private CASSYQuantity triggerQuantity;
    private double triggerValue;
    private double lastValue;
    /// <summary>
    /// Last digital level, null until the first sample after a reset.
    /// </summary>
    private bool? lastLevel;
    private bool triggerRising;
    private bool durationActive;
    /// <summary>
    /// Start of the running dead time; DateTime.MinValue means none.
    /// </summary>
    private DateTime lastTime;

    #endregion Fields

    #region Properties

    public bool TriggerActive
    {
      get { return triggerActive; }
      set { SetTriggerActive(value); }
    }
    public CASSYQuantity TriggerQuantity
    {
      get { return triggerQuantity; }
      set { SetTriggerQuantity(value); }
    }
    public CASSYQuantity[] TriggerQuantities
    {
      get { return triggerQuantities; }
      set { SetTriggerQuantities(value); }
    }
    public double TriggerValue
    {
      get { return triggerValue; }
      set { SetTriggerValue(value); }
    }
    public bool TriggerRising
    {
      get { return triggerRising; }
      set { SetTriggerRising(value); }
    }
    public bool DurationActive
    {
      get { return durationActive; }
      set { SetDurationActive(value); }
    }
    public int Duration
    {
      get { return duration; }
      set { SetDuration(value); }
    }

    public event EventHandler TriggerParameterChanged;

    #endregion Properties

    #region Constructors

    public Threshold(bool first) { TriggerRising = first; }

    #endregion Constructors

    #region Methods

    public void ReadAttribute(XmlReader xml, string name)
    {
      switch (name)
      {
        case "active": TriggerActive = xml.ReadContentAsBoolean(); break;
        // The index is kept pending, since the quantity list may not be assigned yet.
        case "quantityindex": triggerQuantityIndex = xml.ReadContentAsInt(); break;
        case "value": TriggerValue = xml.ReadContentAsDouble(); break;
        case "rising": TriggerRising = xml.ReadContentAsBoolean(); break;
        case "durationactive": DurationActive = xml.ReadContentAsBoolean(); break;
        case "duration": Duration = xml.ReadContentAsInt(); break;
      }
    }

    public void WriteAttributes(XmlWriter xml, string prefix)
    {
      if (TriggerActive) xml.WriteAttributeString(prefix + "active", XmlConvert.ToString(TriggerActive));
      var index = Array.IndexOf(TriggerQuantities, TriggerQuantity);
      if (index >= 0) xml.WriteAttributeString(prefix + "quantityindex", XmlConvert.ToString(index));
      if (TriggerValue != 0) xml.WriteAttributeString(prefix + "value", XmlConvert.ToString(TriggerValue));
      // Direction is always written. Other values are written only when they differ from their
      // defaults (inactive, 0, duration 1), and the index only when the quantity is in the list.
      xml.WriteAttributeString(prefix + "rising", XmlConvert.ToString(TriggerRising));
      if (DurationActive) xml.WriteAttributeString(prefix + "durationactive", XmlConvert.ToString(DurationActive));
      if (Duration != 1) xml.WriteAttributeString(prefix + "duration", XmlConvert.ToString(Duration));
    }

    #endregion Methods

    #region Helper methods

    private void SetTriggerActive(bool value)
    {
      // Turning the trigger on or off drops the last sample and any dead time, so the next sample
      // only initializes; no change event is raised.
      if (triggerActive != value)
      {
        triggerActive = value;
        lastValue = double.NaN;
        lastLevel = null;
        lastTime = DateTime.MinValue;
      }
    }

    private void SetTriggerQuantity(CASSYQuantity value)
    {
      if (triggerQuantity != value)
      {
        triggerQuantity = value;
        lastValue = double.NaN;
        lastLevel = null;
        lastTime = DateTime.MinValue;
        TriggerParameterChanged?.Invoke(this, EventArgs.Empty);
      }
    }
    private void SetTriggerQuantities(CASSYQuantity[] value)
    {
      triggerQuantities = value;
      // A pending index picks the quantity once and is then cleared, e.g. index 2 with three
      // quantities selects the third; an out-of-range index stays pending. Otherwise a quantity
      // missing from the new list is dropped.
      if (triggerQuantityIndex >= 0 && triggerQuantityIndex < triggerQuantities.Length)
      {
        TriggerQuantity = triggerQuantities[triggerQuantityIndex];
        triggerQuantityIndex = -1;
      }
      else if (Array.IndexOf(triggerQuantities, TriggerQuantity) < 0) TriggerQuantity = null;
    }

    private void SetTriggerValue(double value)
    {
      if (triggerValue != value)
      {
        triggerValue = value;
        TriggerParameterChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    private void SetTriggerRising(bool value)
    {
      if (triggerRising != value)
      {
        triggerRising = value;
        TriggerParameterChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    private void SetDurationActive(bool value)
    {
      if (durationActive != value)
      {
        durationActive = value;
        // Switching duration mode cancels any running dead time.
        lastTime = DateTime.MinValue;
        TriggerParameterChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    private void SetDuration(int value)
    {
      if (duration != value)
      {
        duration = value;
        TriggerParameterChanged?.Invoke(this, EventArgs.Empty);
      }
    }
    private CASSYQuantity[] triggerQuantities = new CASSYQuantity[0];
    private int triggerQuantityIndex = -1;
    private int duration = 1;
    internal bool IsDeadTimeSet { get { return lastTime > DateTime.MinValue; } }
    internal bool? GetSignal(bool active)
    {
      if (!TriggerActive || TriggerQuantity == null) return null;
      var digital = TriggerQuantity as IDigitalTriggerQuantity;
      var value = TriggerQuantity.Value;
      var high = digital != null && digital.IsTriggerActive;
      if (double.IsNaN(value) && digital == null) return null;
      // The first sample after a reset becomes its own predecessor, so it never counts as a
      // crossing.
      if (double.IsNaN(lastValue)) lastValue = value; //  initialize
      if (!lastLevel.HasValue) lastLevel = high; //  initialize
      // During the dead time the samples are still tracked, so a condition that persists does not
      // fire right after the dead time ends. After Duration seconds the dead time ends with a
      // single false.
      if (IsDeadTimeSet)
      {
        lastValue = value;
        lastLevel = high;
        if (DateTime.Now < lastTime + new TimeSpan(0, 0, Duration)) return null;
        lastTime = DateTime.MinValue;
        return false;
      }
      // An analog rising trigger fires above TriggerValue and a falling one at or below it: with
      // value 5, the samples 4.9 then 5.1 fire when rising. A digital rising trigger follows the
      // active state, a falling one its absence.
      var isTriggered = digital != null ? TriggerRising == high : TriggerRising ? value > TriggerValue : value <= TriggerValue;
      var wasTriggered = digital != null ? TriggerRising == lastLevel : TriggerRising ? lastValue > TriggerValue : lastValue <= TriggerValue;
      lastValue = value;
      lastLevel = high;
      // A crossing seen while active is false is still consumed, because the last sample has
      // already been updated.
      if (active && isTriggered && !wasTriggered)
      {
        if (DurationActive) lastTime = DateTime.Now;
        return true;
      }
      return null;
    }

    #endregion Helper methods
  }
}
