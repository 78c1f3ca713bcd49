/*
 * Models a six-quantity multichannel analyser input on a CASSY and runs its spectrum acquisition.
 * One McaSettings object per box holds the mode, channel count, times, gain, coincidence window
 * and calibration. Its change events are re-raised by the box and again by each Mca524058
 * quantity, which is how N, X and E rebuild their value lists. During a measurement N drives the
 * timer: InitRange starts it, each SetMeasuredValue call reads part of the spectrum and updates
 * elapsed time, counts, rate R and dead time T, and a restart or finished pass starts the timer
 * again. A static list of live boxes lets a multichannel N find a coincidence box on the same
 * CASSY, and the other way round, while N also keeps one McaSettings per stored run for saving,
 * loading and calibration copying.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Xml;
using WELVAVEX.Components;

namespace WELVAVEX.Api.IOs
{
  public class Box524058 : CASSYIO
  {
    /// <summary>
    /// Shared by every instance. Boxes join in OnAddedToCASSYIOs and leave in
    /// OnRemovedFromCASSYIOs, and the two sibling lookups below scan it for boxes on the same
    /// CASSY.
    /// </summary>
    private static List<Box524058> myInputs = new List<Box524058>();

    private CASSYQuantity quantityX;
    private CASSYQuantity quantityE;
    private CASSYQuantity quantityN;
    private CASSYQuantity quantityU;
    private CASSYQuantity quantityR;
    private CASSYQuantity quantityT;

    /// <summary>
    /// Written only through the Settings setter, so the event subscriptions always follow the
    /// object currently held.
    /// </summary>
    private McaSettings settings = null;

    private McaSettings Settings
    {
      get
      {
        return settings;
      }
      set
      {
        SetSettings(value);
      }
    }

    /// <summary>
    /// Event raised, if mode or channel count are changed
    /// </summary>
    public event System.EventHandler McaModeChannelCountChanged;
    /// <summary>
    /// Event raised, if values are changed
    /// </summary>
    public event System.EventHandler TimesCountsMaxChanged;
    /// <summary>
    /// Event raised, if values are changed
    /// </summary>
    public event System.EventHandler GainCoincidenceMinMaxChanged;
    /// <summary>
    /// Event raised, if values are changed
    /// </summary>
    public event System.EventHandler<CalibrationChangedEventArgs> CalibrationChanged;

    #region Quantities

    /// <summary>
    /// Quantity N524058
    /// </summary>
    public CASSYQuantity QuantityN
    {
      get
      {
        return quantityN;
      }
    }

    /// <summary>
    /// QuantityX
    /// </summary>
    public CASSYQuantity QuantityX
    {
      get
      {
        return quantityX;
      }
    }

    /// <summary>
    /// QuantityE
    /// </summary>
    public CASSYQuantity QuantityE
    {
      get
      {
        return quantityE;
      }
    }

    /// <summary>
    /// QuantityU
    /// </summary>
    public CASSYQuantity QuantityU
    {
      get
      {
        return quantityU;
      }
    }

    /// <summary>
    /// QuantityR
    /// </summary>
    public CASSYQuantity QuantityR
    {
      get
      {
        return quantityR;
      }
    }

    /// <summary>
    /// QuantityT
    /// </summary>
    public CASSYQuantity QuantityT
    {
      get
      {
        return quantityT;
      }
    }


    #endregion Quantities

    #region Overrides

    /// <summary>
    /// Compatible CASSYs
    /// </summary>
    public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
    {
      get
      {
        return CASSYIO.SensorsPocketCollection;
      }
    }

    internal override double DefaultOscilloscopeInterval
    {
      get
      {
        return 1; //us
      }
    }

    internal override double DefaultOscilloscopeTime
    {
      get
      {
        return 100; //us
      }
    }

    #endregion Overrides
    // -------------------------------------------------------------------------

    /// <summary>
    /// Mcaconstructor
    /// </summary>
    /// <param name="cassy">CASSY of the IO</param>
    /// <param name="ab">AB number of the IO</param>
    public Box524058(CASSY cassy, int ab) : this(cassy, ab, false)
    {
    }

    /// <summary>
    /// Mcaconstructor
    /// </summary>
    /// <param name="cassy">CASSY of the IO</param>
    /// <param name="ab">AB number of the IO</param>
    /// <param name="labm">Enables the LabM only configs</param>
    public Box524058(CASSY cassy, int ab, bool labm) :
      base(cassy, ab, 524058)
    {
      // Assigned before the quantities exist, so the four events SetSettings raises here reach no
      // Mca524058 quantity yet. The N, X and E constructors sync themselves by calling their own
      // handlers directly.
      Settings = new McaSettings();

      quantityN = new N524058(this);
      quantityX = new X524058(this);
      quantityE = new E524058(this);
      quantityU = new U524058(this);
      quantityR = new R524058(this);
      quantityT = new T524058(this);

      // With labm the two-quantity N and X configuration is registered ahead of the eight that
      // every box gets, giving nine configurations instead of eight.
      if(labm)
      {
        AddConfiguration(new CASSYQuantity[] { quantityN, quantityX }, new DefaultAxes(quantityX, quantityN));
      }
      AddConfiguration(new CASSYQuantity[] { quantityN, quantityX, quantityE },
                       new DefaultAxes(quantityX, quantityN));
      AddConfiguration(new CASSYQuantity[] { quantityN, quantityX, quantityE, quantityU },
                       new DefaultAxes(quantityX, quantityN));
      AddConfiguration(new CASSYQuantity[] { quantityN, quantityX, quantityE, quantityR },
                       new DefaultAxes(quantityX, quantityN));
      AddConfiguration(new CASSYQuantity[] { quantityN, quantityX, quantityE, quantityT },
                       new DefaultAxes(quantityX, quantityN));
      AddConfiguration(new CASSYQuantity[] { quantityN, quantityX, quantityE, quantityU, quantityR },
                       new DefaultAxes(quantityX, quantityN));
      AddConfiguration(new CASSYQuantity[] { quantityN, quantityX, quantityE, quantityU, quantityT },
                       new DefaultAxes(quantityX, quantityN));
      AddConfiguration(new CASSYQuantity[] { quantityN, quantityX, quantityE, quantityR, quantityT },
                       new DefaultAxes(quantityX, quantityN));
      AddConfiguration(new CASSYQuantity[] { quantityN, quantityX, quantityE, quantityU, quantityR, quantityT },
                       new DefaultAxes(quantityX, quantityN));

      // Only N and X stay visible after construction.
      quantityE.Visible = false;
      quantityU.Visible = false;
      quantityR.Visible = false;
      quantityT.Visible = false;
    }

    /// <summary>
    /// Convert to LabM
    /// </summary>
    /// <returns>True</returns>
    public override bool ConvertQuantitiesToLabm()
    {
      // Each quantity is removed and added back in the order N, X, E, U, R, T before the
      // configurations are registered. The first configuration is the N and X pair that the
      // constructor adds only when labm is true.
      RemoveQuantity(quantityN);
      RemoveQuantity(quantityX);
      RemoveQuantity(quantityE);
      RemoveQuantity(quantityU);
      RemoveQuantity(quantityR);
      RemoveQuantity(quantityT);
      AddQuantity(quantityN);
      AddQuantity(quantityX);
      AddQuantity(quantityE);
      AddQuantity(quantityU);
      AddQuantity(quantityR);
      AddQuantity(quantityT);

      AddConfiguration(new CASSYQuantity[] { quantityN, quantityX }, new DefaultAxes(quantityX, quantityN));
      AddConfiguration(new CASSYQuantity[] { quantityN, quantityX, quantityE },
                       new DefaultAxes(quantityX, quantityN));
      AddConfiguration(new CASSYQuantity[] { quantityN, quantityX, quantityE, quantityU },
                       new DefaultAxes(quantityX, quantityN));
      AddConfiguration(new CASSYQuantity[] { quantityN, quantityX, quantityE, quantityR },
                       new DefaultAxes(quantityX, quantityN));
      AddConfiguration(new CASSYQuantity[] { quantityN, quantityX, quantityE, quantityT },
                       new DefaultAxes(quantityX, quantityN));
      AddConfiguration(new CASSYQuantity[] { quantityN, quantityX, quantityE, quantityU, quantityR },
                       new DefaultAxes(quantityX, quantityN));
      AddConfiguration(new CASSYQuantity[] { quantityN, quantityX, quantityE, quantityU, quantityT },
                       new DefaultAxes(quantityX, quantityN));
      AddConfiguration(new CASSYQuantity[] { quantityN, quantityX, quantityE, quantityR, quantityT },
                       new DefaultAxes(quantityX, quantityN));
      AddConfiguration(new CASSYQuantity[] { quantityN, quantityX, quantityE, quantityU, quantityR, quantityT },
                       new DefaultAxes(quantityX, quantityN));
      return true;
    }

    /// <summary>
    /// Begin to convert to LabX
    /// </summary>
    protected override void BeginConvertToLabX()
    {
      // A selection of exactly two quantities drops the configuration at index 1. With any other
      // count the configurations are left as they are.
      if(SelectedQuantities.Count == 2)
      {
        RemoveConfiguration(1);
      }
    }

    /// <summary>
    /// Draw the IO
    /// </summary>
    /// <param name="g">Graphic to draw with</param>
    /// <returns>Size of the drawn box</returns>
    internal override Rectangle DrawGraphic(BoxGraphics g)
    {
      // The DIN socket is drawn in the state of U's selection and the BNC socket in the state of
      // N's.
      g.DrawBox(g.BigBox, SensorBoxValid);
      g.DrawSymbol(g.SocketU + g.Y19mmDiv2, SymbolStyle.Left, this);
      g.DrawSocket(g.SocketI - g.Y19mmDiv2, Sockets.Din, QuantityU.Selected);
      g.DrawSocket(g.SocketU + g.Y19mmDiv2, Sockets.Bnc, QuantityN.Selected);
      return g.BigBox;
    }

    /// <summary>
    /// Select a quantity according to the given position
    /// </summary>
    /// <param name="g">Graphic of box</param>
    /// <param name="pos">Position</param>
    /// <param name="set">Select</param>
    /// <returns>True always</returns>
    internal override bool Select(BoxGraphics g, Point pos, bool set)
    {
      // Clicks above the current socket's Y set or clear U, and clicks at or below it set or clear
      // R. N always receives the same set value, whichever half was hit.
      if(pos.Y < g.SocketI.Y)
      {
        Select(QuantityU, set);
      }
      else
      {
        Select(QuantityR, set);
      }
      Select(QuantityN, set);
      return true;
    }

    private void SetSettings(McaSettings value)
    {
      // Assigning the object already held does nothing. Otherwise the handlers move from the old
      // object to the new one, so edits to a replaced settings object no longer reach this box.
      // All four events are then raised at once, so listeners can pick up every value of the new
      // object.
      if(settings != value)
      {
        if(settings != null)
        {
          settings.McaModeChannelCountChanged -= settings_McaModeChannelCountChanged;
          settings.TimesCountsMaxChanged -= settings_TimesCountsMaxChanged;
          settings.GainCoincidenceMinMaxChanged -= settings_GainCoincidenceMinMaxChanged;
          settings.CalibrationChanged -= settings_CalibrationChanged;
        }
        settings = value;
        if(settings != null)
        {
          settings.McaModeChannelCountChanged += settings_McaModeChannelCountChanged;
          settings.TimesCountsMaxChanged += settings_TimesCountsMaxChanged;
          settings.GainCoincidenceMinMaxChanged += settings_GainCoincidenceMinMaxChanged;
          settings.CalibrationChanged += settings_CalibrationChanged;
          settings_McaModeChannelCountChanged(this, System.EventArgs.Empty);
          settings_TimesCountsMaxChanged(this, System.EventArgs.Empty);
          settings_GainCoincidenceMinMaxChanged(this, System.EventArgs.Empty);
          settings_CalibrationChanged(this, new CalibrationChangedEventArgs());
        }
      }
    }

    private void settings_McaModeChannelCountChanged(object sender, System.EventArgs e)
    {
      // Each forwarder replaces the sender with this box, so subscribers see the box rather than
      // the settings object. Copying the delegate to a local first keeps the null check and the
      // call on the same delegate.
      System.EventHandler handler = this.McaModeChannelCountChanged;
      if(handler != null)
      {
        handler(this, e);
      }
    }

    private void settings_TimesCountsMaxChanged(object sender, System.EventArgs e)
    {
      System.EventHandler handler = this.TimesCountsMaxChanged;
      if(handler != null)
      {
        handler(this, e);
      }
    }

    private void settings_GainCoincidenceMinMaxChanged(object sender, System.EventArgs e)
    {
      System.EventHandler handler = this.GainCoincidenceMinMaxChanged;
      if(handler != null)
      {
        handler(this, e);
      }
    }

    private void settings_CalibrationChanged(object sender, CalibrationChangedEventArgs e)
    {
      System.EventHandler<CalibrationChangedEventArgs> handler = this.CalibrationChanged;
      if(handler != null)
      {
        handler(this, e);
      }
    }

    /// <summary>
    /// Called, when added to list of CASSYIOs
    /// </summary>
    /// <param name="translating">True while translating</param>
    internal override void OnAddedToCASSYIOs(bool translating)
    {
      // Joining the static list makes this box visible to the sibling lookups of other boxes on
      // the same CASSY.
      myInputs.Add(this);
    }

    /// <summary>
    /// Called, when removed from list of CASSYIOs
    /// </summary>
    /// <param name="translating">True while translating</param>
    internal override void OnRemovedFromCASSYIOs(bool translating)
    {
      myInputs.Remove(this);
    }

    private N524058 GetCoincidenceQuantityOnSameCASSY()
    {
      // Returns the N quantity of the first listed box on this CASSY whose N is selected and whose
      // mode is Coincidence or AntiCoincidence, or null if none matches. A multichannel N uses it
      // in InitRange to program the coincidence window.
      foreach(Box524058 input in myInputs)
      {
        if(input.CASSY == this.CASSY && input.QuantityN.Selected)
        {
          if(input.Settings.McaMode == McaMode.Coincidence ||
            input.Settings.McaMode == McaMode.AntiCoincidence)
          {
            return input.QuantityN as N524058;
          }
        }
      }
      return null;
    }

    private N524058 GetMultiChannelQuantityOnSameCASSY()
    {
      // Counterpart of the coincidence lookup: it finds the selected multichannel N on this CASSY.
      // A coincidence box flags that N for restart when its gain or window changes.
      foreach(Box524058 input in myInputs)
      {
        if(input.CASSY == this.CASSY && input.QuantityN.Selected && input.Settings.McaMode == McaMode.MultiChannel)
        {
          return input.QuantityN as N524058;
        }
      }
      return null;
    }

    #region Quantities

    /// <summary>
    /// Base of N, X and E. Every property reads or writes the owning box's current McaSettings, so
    /// the three quantities always share one set of values, and each instance re-raises the box's
    /// four settings events with itself as sender.
    /// </summary>
    private abstract class Mca524058 : CASSYShortSymbolQuantity<Box524058>, IMca
    {

      /// <summary>
      /// True unless in single channel mode
      /// </summary>
      public override bool IsMcaOscilloscopeChannel
      {
        get
        {
          return McaMode != McaMode.SingleChannel;
        }
      }

      /// <summary>
      /// True for Analog Trigger channel
      /// </summary>
      public override bool IsAnalogTriggerChannel
      {
        get
        {
          return false;
        }
      }

      internal override bool DefaultOpen
      {
        get
        {
          return false;
        }
      }

      /// <summary>
      /// Corresponding settings
      /// </summary>
      public McaSettings Settings
      {
        get
        {
          return Input.Settings;
        }
      }

      /// <summary>
      /// Mca mode
      /// </summary>
      public McaMode McaMode
      {
        get
        {
          return Settings.McaMode;
        }
        set
        {
          Settings.McaMode = value;
        }
      }

      /// <summary>
      /// Mca channel count
      /// </summary>
      public int ChannelCount
      {
        get
        {
          return Settings.ChannelCount;
        }
        set
        {
          Settings.ChannelCount = value;
        }
      }

      /// <summary>
      /// Planned measurement time
      /// </summary>
      public double PlannedTime
      {
        get
        {
          return Settings.PlannedTime;
        }
      }

      /// <summary>
      /// Elapsed time since planned measurement start
      /// </summary>
      public double ElapsedTime
      {
        get
        {
          return Settings.ElapsedTime;
        }
      }

      /// <summary>
      /// Measured counts since planned measurement start
      /// </summary>
      public double Counts
      {
        get
        {
          return Settings.Counts;
        }
      }

      /// <summary>
      /// Gain given in percent
      /// </summary>
      public double Gain
      {
        get
        {
          return Settings.Gain;
        }
        set
        {
          Settings.Gain = value;
        }
      }

      /// <summary>
      /// Coincidence minimum given in percent
      /// </summary>
      public double CoincidenceMin
      {
        get
        {
          return Settings.CoincidenceMin;
        }
        set
        {
          Settings.CoincidenceMin = value;
        }
      }

      /// <summary>
      /// Coincidence maximum given in percent
      /// </summary>
      public double CoincidenceMax
      {
        get
        {
          return Settings.CoincidenceMax;
        }
        set
        {
          Settings.CoincidenceMax = value;
        }
      }

      public virtual bool CalibrationIsGlobal
      {
        get
        {
          // Every quantity answers with N's result, which compares the live calibration against
          // all stored runs.
          return (Input.QuantityN as N524058).CalibrationIsGlobal;
        }
      }

      public int CalibrationPoints
      {
        get
        {
          return Settings.CalibrationPoints;
        }
      }

      public double Bin1
      {
        get
        {
          return Settings.Bin1;
        }
      }

      public double Energy1
      {
        get
        {
          return Settings.Energy1;
        }
      }

      public double Bin2
      {
        get
        {
          return Settings.Bin2;
        }
      }

      public double Energy2
      {
        get
        {
          return Settings.Energy2;
        }
      }

      /// <summary>
      /// Get energy for the given channel within calibration range
      /// </summary>
      /// <param name="channel"></param>
      /// <returns></returns>
      public double GetEnergy(double channel)
      {
        return Settings.GetEnergy(channel);
      }

      /// <summary>
      /// Reset calibration
      /// </summary>
      /// <param name="isGlobal"></param>
      public void ResetCalibration(bool isGlobal)
      {
        Settings.ResetCalibration(isGlobal);
      }

      /// <summary>
      /// Set the first (and only) calibrated channel with its energy
      /// </summary>
      /// <param name="bin1"></param>
      /// <param name="energy1"></param>
      /// <param name="isGlobal"></param>
      public void SetCalibration(double bin1, double energy1, bool isGlobal)
      {
        Settings.SetCalibration(bin1, energy1, isGlobal);
      }

      /// <summary>
      /// Set the first and second calibrated channel with their energies
      /// </summary>
      /// <param name="bin1"></param>
      /// <param name="energy1"></param>
      /// <param name="bin2"></param>
      /// <param name="energy2"></param>
      /// <param name="isGlobal"></param>
      public void SetCalibration(double bin1, double energy1, double bin2, double energy2, bool isGlobal)
      {
        Settings.SetCalibration(bin1, energy1, bin2, energy2, isGlobal);
      }

      public IQuantity QuantityE
      {
        get
        {
          return Input.QuantityE;
        }
      }

      public IQuantity QuantityX
      {
        get
        {
          return Input.QuantityX;
        }
      }

      /// <summary>
      /// Event raised, if mode or channel count are changed
      /// </summary>
      public event System.EventHandler McaModeChannelCountChanged;
      /// <summary>
      /// Event raised, if values are changed
      /// </summary>
      public event System.EventHandler TimesCountsMaxChanged;
      /// <summary>
      /// Event raised, if values are changed
      /// </summary>
      public event System.EventHandler GainCoincidenceMinMaxChanged;
      /// <summary>
      /// Event raised, if values are changed
      /// </summary>
      public event System.EventHandler<CalibrationChangedEventArgs> CalibrationChanged;

      // -----------------------------------------------------------------------

      /// <summary>
      /// Mca quantity constructor
      /// </summary>
      /// <param name="input">Corresponding input</param>
      /// <param name="name">Name to use</param>
      /// <param name="symbol">Symbol to use</param>
      protected Mca524058(Box524058 input, string name, string symbol) :
        base(input, name, symbol)
      {
        // Subscribing here means each N, X and E instance hears every settings change of its box
        // from construction on. The subclasses then hook their own handlers onto the re-raised
        // events.
        Input.McaModeChannelCountChanged += Input_McaModeChannelCountChanged;
        Input.TimesCountsMaxChanged += Input_TimesCountsMaxChanged;
        Input.GainCoincidenceMinMaxChanged += Input_GainCoincidenceMinMaxChanged;
        Input.CalibrationChanged += Input_CalibrationChanged;
      }

      private void Input_McaModeChannelCountChanged(object sender, System.EventArgs e)
      {
        System.EventHandler handler = this.McaModeChannelCountChanged;
        if(handler != null)
        {
          handler(this, e);
        }
      }

      private void Input_TimesCountsMaxChanged(object sender, System.EventArgs e)
      {
        System.EventHandler handler = this.TimesCountsMaxChanged;
        if(handler != null)
        {
          handler(this, e);
        }
      }

      private void Input_GainCoincidenceMinMaxChanged(object sender, System.EventArgs e)
      {
        System.EventHandler handler = this.GainCoincidenceMinMaxChanged;
        if(handler != null)
        {
          handler(this, e);
        }
      }

      private void Input_CalibrationChanged(object sender, CalibrationChangedEventArgs e)
      {
        System.EventHandler<CalibrationChangedEventArgs> handler = this.CalibrationChanged;
        if(handler != null)
        {
          handler(this, e);
        }
      }

      /// <summary>
      /// Left empty, so X and E do nothing when the oscilloscope starts. N overrides it to load
      /// starting values and start the timer.
      /// </summary>
      internal override void InitOscilloscope(double timeInterval, int pretriggerValueCount, int oscilloscopeValueCount)
      {
      }
    }

    /// <summary>
    /// N quantity of the Mca524058
    /// </summary>
    private class N524058 : Mca524058, IRunPersistent, IPersistent, ILoadedMcaSettings, IMcaControl, IMcaInit, IScaleMinMax
    {
      /// <summary>
      /// One McaSettings per stored run, indexed like the runs. Insert, Remove, Select and Accept
      /// keep it in step, and WriteAttributes writes the live settings only when it is non-empty.
      /// </summary>
      private List<McaSettings> settingsList = new List<McaSettings>();
      /// <summary>
      /// True while a multichannel pass is reading data, and ReadValues fetches nothing while it is
      /// false. It is set by InitOscilloscope when planned time remains, and ReadValues renews it
      /// at the end of a pass only if time is still owed.
      /// </summary>
      private bool running = false;
      /// <summary>
      /// Set when the planned time, gain or coincidence window changes. The next multichannel
      /// SetMeasuredValue then adds the timer's remaining time to missingTime and resets the timer.
      /// </summary>
      private bool restart = false;
      /// <summary>
      /// Set by Stop and handled like restart, except that missingTime is cleared, so the run ends
      /// instead of resuming.
      /// </summary>
      private bool stop = false;
      /// <summary>
      /// The spectrum is read in combs interleaved slices, and comb is the slice read next.
      /// lastComb is -1 until a restart, stop or stopped timer marks the slice at which the current
      /// pass ends.
      /// </summary>
      private int lastComb;
      private int comb;
      private int combs;
      /// <summary>
      /// Counter value and clock time of the previous rate update, both reset by InitRange.
      /// </summary>
      private double lastCount;
      /// <summary>
      /// Seconds of planned measuring time not yet handed to the timer. Planned-time changes and
      /// restarts add to it, and InitRange passes it to ResetTimer and then clears it.
      /// </summary>
      private double missingTime;
      private System.DateTime lastTime;

      #region Quantity

      /// <summary>
      /// True: N is Mca Y quantity
      /// </summary>
      public override bool IsMcaY
      {
        get
        {
          return true;
        }
      }

      /// <summary>
      /// Default X quantity
      /// </summary>
      public override IQuantity DefaultXQuantity
      {
        get
        {
          return Input.QuantityX;
        }
      }

      #endregion Quantity

      #region Scaling

      public override bool CalibrationIsGlobal
      {
        get
        {
          return GetCalibrationIsGlobal();
        }
      }

      #endregion Scaling

      #region Range

      /// <summary>
      /// Default minimum
      /// </summary>
      public double DefaultMin
      {
        get
        {
          return 0;
        }
      }

      /// <summary>
      /// Default maximum
      /// </summary>
      public double DefaultMax
      {
        get
        {
          return 10;
        }
      }

      public void ResetScale(bool xyAxes)
      {
        // Max passes through DefaultMax - 1 (9) before being set to DefaultMax (10), in both the
        // live and the current run settings. Elapsed time and counts go back to zero in both.
        Settings.Max = runSettings.Max = DefaultMax - 1;
        Settings.Max = runSettings.Max = DefaultMax;
        Settings.ElapsedTime = runSettings.ElapsedTime = 0;
        Settings.Counts = runSettings.Counts = 0;
      }

      #endregion Range

      #region Delegate

      private double RealPlannedTime
      {
        get
        {
          // A planned time of zero or less is replaced by the fixed value 2.1474836e+07, so the
          // elapsed and missing time arithmetic always works with a positive planned time.
          return PlannedTime > 0 ? PlannedTime : 2.1474836e+07;
        }
      }

      public new double PlannedTime
      {
        get
        {
          return base.PlannedTime;
        }
        set
        {
          SetPlannedTime(value);
        }
      }

      #endregion Delegate

      #region Constructor

      /// <summary>
      /// N quantity constructor
      /// </summary>
      /// <param name="input">Input to use</param>
      public N524058(Box524058 input) :
        base(input, WELVAVEX.Api.Properties.Resources.QuantityEvents, "N")
      {
        // One range from DefaultMin 0 to DefaultMax 10, with the midpoint 5 as the last argument.
        Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD2,
                                  1, DefaultMin, DefaultMax, (DefaultMin + DefaultMax) / 2));
        McaModeChannelCountChanged += new System.EventHandler(N524058_McaModeChannelCountChanged);
        TimesCountsMaxChanged += new System.EventHandler(N524058_TimesCountsMaxChanged);
        GainCoincidenceMinMaxChanged += new System.EventHandler(N524058_GainCoincidenceMinMaxChanged);
        CalibrationChanged += new System.EventHandler<CalibrationChangedEventArgs>(N524058_CalibrationChanged);
        OscilloscopeModeChanged += new System.EventHandler(N524058_OscilloscopeModeChanged);
        // The handler is called once directly because no settings event fires after this
        // subscription. In multichannel mode it sizes the value list to the channel count.
        MeasuredValue = 0;
        N524058_McaModeChannelCountChanged(this, System.EventArgs.Empty);
      }

      private void N524058_TimesCountsMaxChanged(object sender, System.EventArgs e)
      {
        // The y range follows Settings.Max, which ReadValues raises as the counts grow.
        Range.Max = Settings.Max;
      }

      private void N524058_McaModeChannelCountChanged(object sender, System.EventArgs e)
      {
        if(McaMode == McaMode.MultiChannel)
        {
          // The list is rebuilt only if its length differs, so a mode event with an unchanged
          // channel count keeps the counts collected so far. Notification pauses while the list is
          // refilled with zeros.
          if(values.Count != ChannelCount)
          {
            values.Clear();
            values.PauseNotification = true;
            for(int i = 0; i < ChannelCount; i++)
            {
              values.Add(0);
            }
            values.PauseNotification = false;
          }
        }
        else
        {
          // Outside multichannel mode N holds no per-channel values.
          values.Clear();
        }

      }

      private void N524058_GainCoincidenceMinMaxChanged(object sender, System.EventArgs e)
      {
        // In coincidence modes the restart is flagged on the multichannel N on the same CASSY,
        // whose InitRange programs this box's window; with no such N nothing is flagged. In any
        // other mode this N restarts itself.
        if(McaMode == McaMode.Coincidence || McaMode == McaMode.AntiCoincidence)
        {
          N524058 input = Input.GetMultiChannelQuantityOnSameCASSY();
          if(input != null)
          {
            input.restart = true;
          }
        }
        else
        {
          restart = true;
        }
      }

      #endregion Constructor

      #region Delegates

      private void SetPlannedTime(double value)
      {
        // Example: going from 100 s to 150 s adds 50 s to missingTime, which the restart then
        // hands to the timer. If both values are zero or less, both map to the same substitute and
        // nothing is added.
        if(Settings.PlannedTime != value)
        {
          missingTime += (value > 0 ? value : 2.1474836e+07) - RealPlannedTime;
          Settings.PlannedTime = value;
          restart = true;
        }
      }

      #endregion Delegates

      #region Methods

      /// <summary>
      /// Stop MCA measuerment before set state is reached
      /// </summary>
      public void Stop()
      {
        // Only a multichannel run can be stopped. With stop set, SetMeasuredValue resets the
        // timer, clears missingTime and marks lastComb. ReadValues then returns true until comb
        // wraps round to lastComb, where running becomes false and the loop ends. A
        // NullReferenceException or CASSYException ends the stop without reaching the caller.
        if(McaMode == McaMode.MultiChannel)
        {
          stop = true;
          try
          {
          SetMeasuredValue();
          while(ReadValues());
        }
        catch(System.NullReferenceException)
          {}
        catch(CASSYException)
          {}
        }
      }

      internal override void InitRange()
      {
        // Only a selected N touches the hardware. A NullReferenceException or CASSYException skips
        // the remaining steps without reaching the caller.
        if(Selected)
        {
          try
          {
          // Rate bookkeeping starts fresh, and any pending restart or stop is dropped because the
          // timer is reset below.
          lastCount = 0;
          lastTime = System.DateTime.Now;
          restart = false;
          stop = false;
          // With the oscilloscope off the timer is only reset. A multichannel run instead sets the
          // gain, any coincidence box on the same CASSY, the timer with the accumulated missing
          // time and then the sliding scale, in that order.
          if(OscilloscopeMode == MeasurementMode.Off)
          {
            ResetTimerCASSY();
          }
          else if(McaMode == McaMode.MultiChannel)
          {
            lastComb = -1;
            comb = 0;
            // Example: 512 channels with no TimerCASSY2 give 4 slices of 128 channels. With
            // TimerCASSY2 all channels are read in a single slice.
            combs = (TimerCASSY2 != null) ? 1 : ChannelCount / 128;
            N524058 input = Input.GetCoincidenceQuantityOnSameCASSY();
            if(input != null)
            {
              input.InitCoincidence();
            }
            InitGain();
            // missingTime is handed to the timer and then cleared, so the same seconds are not
            // added again on the next restart.
            TimerCASSY.ResetTimer(AB, TimerModes.Mca, true, missingTime);
            missingTime = 0;
            InitSlidingScale();
          }
        }
        catch(System.NullReferenceException)
          {}
        catch(CASSYException)
          {}
      }
      }

      private void InitGain()
      {
        // The input is first switched with SD1 set, then the DAValue is sent over SPI in 8-bit
        // mode, and the input is switched again with the preamp bits.
        CASSY.GetInput(AB, Range.Range1 | CASSYRanges.SD1);
        CASSY.SendSerialSensorData(AB, SerialMode.Spi8Bits, Settings.DAValue);
        CASSY.GetInput(AB, Range.Range1 | Settings.PreAmp);
      }

      private void InitSlidingScale()
      {
        // Uses the same range with the Range0 bit cleared, plus the preamp bits.
        CASSY.GetInput(AB, (Range.Range1 & ~CASSYRanges.Range0) | Settings.PreAmp);
      }

      /// <summary>
      /// InitCoincidence
      /// </summary>
      private void InitCoincidence()
      {
        InitGain();
        // Each percentage is scaled to 0..2047; for example, a CoincidenceMin of 10 gives
        // round(204.7) = 205.
        int min = (int)System.Math.Round(2047 * CoincidenceMin / 100);
        int max = (int)System.Math.Round(2047 * CoincidenceMax / 100);
        if(McaMode == McaMode.Coincidence)
        {
          // Coincidence passes the smaller bound first and AntiCoincidence the larger, whatever
          // order the two percentages were set in. Both pass -16 and 16 as the last two arguments.
          TimerCASSY.ResetMcaCoincidenceTimer(AB, System.Math.Min(min, max), System.Math.Max(min, max), -16, 16);
        }
        if(McaMode == McaMode.AntiCoincidence)
        {
          TimerCASSY.ResetMcaCoincidenceTimer(AB, System.Math.Max(min, max), System.Math.Min(min, max), -16, 16);
        }
        InitSlidingScale();
      }

      internal override void ExitRange()
      {
        // Leaving the range always resets the timer.
        ResetTimerCASSY();
      }

      internal override void SetMeasuredValue()
      {
        TimerCounter counter = TimerCASSY.GetTimerCounter(AB);
        switch(McaMode)
        {
          // Modes other than single channel and multichannel report NaN.
          default:
            MeasuredValue = double.NaN;
            break;
          case McaMode.SingleChannel:
            SetMeasuredRateDeadTime(counter);
            // Single-channel mode updates only R and T, and N itself reads 0.
            MeasuredValue = 0;
            break;
          case McaMode.MultiChannel:
            SetMeasuredRateDeadTime(counter);
            if(running)
            {
              // Elapsed time is the planned time less the time still owed and the time left on the
              // timer. For example, 100 s planned, 0 s missing and 60 s remaining give 40 s.
              Settings.ElapsedTime = RealPlannedTime - missingTime - counter.RemainingTime;
            }
            // A restart carries the timer's remaining time into missingTime so InitRange can
            // resume it, while a stop drops it. lastComb is set only if it is still unmarked, so
            // the current slice becomes the end of the pass.
            if(restart || stop)
            {
              if(stop)
              {
                missingTime = 0;
              }
              else
              {
                missingTime += counter.RemainingTime;
              }
              ResetTimerCASSY();
              if(lastComb < 0)
              {
                lastComb = comb;
              }
              restart = false;
              stop = false;
            }
            // A stopped timer is restarted at once when the oscilloscope is off. Otherwise it only
            // marks where the slice cycle ends.
            if((TimerCASSY.TimerStatus & TimerStates.EStopped) != 0)
            {
              if(OscilloscopeMode == MeasurementMode.Off)
              {
                InitRange();
              }
              else
              {
                if(lastComb < 0)
                {
                  lastComb = comb;
                }
              }
            }
            ReadValues();
            break;
        }
      }

      private void SetMeasuredRateDeadTime(TimerCounter timerCounter)
      {
        System.DateTime currentTime = System.DateTime.Now;
        double seconds = (currentTime - lastTime).TotalSeconds;
        // Rate and dead time update only after more than 0.9 s, and lastCount and lastTime move
        // only then, so each rate spans at least that long.
        if(seconds > 0.9)
        {
          // Example: counts rising from 1000 to 2000 over 1.0 s give a rate of 1000 per second and
          // a dead time of 1000 * 7e-05 * 100 = 7, which is capped at 100. Both read NaN when no
          // pass is running.
          double rate = (timerCounter.Counts - lastCount) / seconds;
          double deadTime = rate * 7e-05 * 100;
          if(Input.QuantityR.Selected)
          {
            Input.QuantityR.MeasuredValue = running ? rate : double.NaN;
          }
          if(Input.QuantityT.Selected)
          {
            Input.QuantityT.MeasuredValue = running ? (deadTime < 100 ? deadTime : 100) : double.NaN;
          }
          lastTime = currentTime;
          lastCount = timerCounter.Counts;
        }
      }

      private bool ReadValues()
      {
        if(running)
        {
          double count = 0;
          double max = 0;
          // Reads one interleaved slice. With 512 channels and 4 slices, slice 1 requests 128
          // values with the arguments 4, 128, 16 and 4, and value i is added to channel i * 4 + 1,
          // so the four slices together cover channels 0 to 511.
          ushort[] values = TimerCASSY.GetMcaArray(AB,
                                                                            comb * 2048 / ChannelCount,
                                                                            ChannelCount / combs,
                                                                            2048 * combs / ChannelCount,
                                                                            2048 / ChannelCount);
          this.values.PauseNotification = true;
          // With an invalid timer status the fetched values are not added, but the slice index
          // still advances below.
          if(TimerCASSY.TimerStatus != TimerStates.Invalid)
          {
            for(int i = 0; i < ChannelCount / combs; i++)
            {
              int index = i * combs + comb;
              this.values[index] += values[i];
              count += values[i];
              // The last channel adds to the count but is left out of the peak used for scaling.
              if(index < ChannelCount - 1)
              {
                max = System.Math.Max(this.values[index], max);
              }
            }
          }
          this.values.PauseNotification = false;
          Settings.Counts += count;
          // The display maximum grows in steps of the cube root of 10 until it exceeds the peak by
          // 1 percent. For example, a Max of 10 and a peak of 50 go 10, 21.5, 46.4, 100.
          while(Settings.Max < max * 1.01)
          {
            Settings.Max *= System.Math.Pow(10, 1.0 / 3);
          }
          MeasuredValue = Settings.Counts;
          // When the slice index wraps to lastComb the pass is over. Reading continues only if
          // time is still owed, and InitRange restarts the timer with it.
          comb = ++comb % combs;
          if(comb == lastComb)
          {
            running = missingTime > 0;
            InitRange();
          }
        }
        return running;
      }

      private double[] startingValues = null;

      /// <summary>
      /// Kept until InitOscilloscope rebins them into the channel list. Null or empty arrays make
      /// that method start from zero.
      /// </summary>
      public void SetStartingValues(double[] values)
      {
        startingValues = values;
      }

      internal override void InitOscilloscope(double timeInterval, int pretriggerValueCount, int oscilloscopeValueCount)
      {
        if(McaMode == McaMode.MultiChannel)
        {
          double[] values;
          if(startingValues != null && startingValues.Length >= 1)
          {
            values = startingValues;
          }
          else
          {
            values = new double[1];
            Settings.ElapsedTime = 0;
          }
          // More stored values than channels are summed in groups. For example, 1024 values into
          // 512 channels put values 2i and 2i+1 into channel i, and values beyond the last whole
          // group are not used.
          if(values.Length >= ChannelCount)
          {
            int valueCount = values.Length / ChannelCount;
            for(int i = 0; i < ChannelCount; i++)
            {
              this.values[i] = 0;
              for(int j = 0; j < valueCount; j++)
              {
                if(i * valueCount + j < values.Length)
                {
                  this.values[i] += values[i * valueCount + j];
                }
              }
            }
          }
          else
          {
            // Fewer values than channels are spread evenly. For example, 256 values into 512
            // channels give each channel half of value i / 2, and the default single zero spreads
            // as zero everywhere.
            int valueCount = ChannelCount / values.Length;
            for(int i = 0; i < ChannelCount; i++)
            {
              this.values[i] = (i / valueCount < values.Length) ? values[i / valueCount] / valueCount : 0;
            }
          }
          double count = 0;
          for(int i = 0; i < ChannelCount; i++)
          {
            count += this.values[i];
          }
          Settings.Counts = count;
          // If planned time remains, the difference becomes missingTime, the timer starts with it
          // and reading resumes. Otherwise running stays as it was and no timer is started.
          if(RealPlannedTime > ElapsedTime)
          {
            missingTime = RealPlannedTime - ElapsedTime;
            InitRange();
            running = true;
          }
        }
      }

      #endregion Methods

      #region Persistence

      /// <summary>
      /// Number of runs read from the runcount attribute.
      /// </summary>
      private int loadedCount = 0;

      public int LoadedCount
      {
        get
        {
          return loadedCount;
        }
      }

      public int Count
      {
        get
        {
          return settingsList.Count;
        }
      }

      public void ReadAttributes(AnsiStreamReader reader, bool addedLine)
      {
      }

      public void ReadAttribute(XmlReader xml)
      {
        // Only runcount is handled here; every other attribute goes to the box's live settings.
        if(xml.Name == "runcount")
        {
          loadedCount = xml.ReadContentAsInt();
        }
        else
        {
          Input.Settings.ReadAttribute(xml);
        }
      }

      public void WriteAttributes(XmlWriter xml)
      {
        if(settingsList.Count > 0)
        {
          Input.Settings.WriteAttributes(xml);
        }
      }

      public void ReadElements(XmlReader xml)
      {
      }

      public void WriteElements(XmlWriter xml)
      {
      }

      public void AddLoadedSettings(McaSettings settings)
      {
        settingsList.Add(settings);
      }

      public McaSettings GetLoadedSettings(int index)
      {
        return settingsList[index];
      }

      public void Insert(int index)
      {
        // A copy of the live settings is stored for the new run and becomes runSettings, so later
        // edits of the live object leave it unchanged.
        settingsList.Insert(index, runSettings = new McaSettings(Settings));
      }

      public void Remove(int index)
      {
        settingsList.RemoveAt(index);
      }

      public void Select(int index)
      {
        // The box receives a copy of the stored run, which goes through SetSettings and raises all
        // settings events. runSettings points at the stored entry itself.
        Input.Settings = new McaSettings(runSettings = settingsList[index]);
      }

      public void Accept(int index)
      {
        // The live object itself is stored here, so the run and the box share it until the live
        // settings are replaced.
        runSettings = settingsList[index] = Settings;
      }

      public void RemoveCalibrations()
      {
        Input.Settings.RemoveCalibration();
        foreach(McaSettings settings in settingsList)
        {
          settings.RemoveCalibration();
        }
      }

      public void Fixup()
      {
        // Entries that are not AnsiMcaSettings are dropped, then copies with Counts 0 fill gaps in
        // RunIndex until the original count is back. Example: if the second of three entries is
        // dropped, RunIndex 0 and 2 remain; at index 1 the entry with RunIndex 2 is copied, given
        // RunIndex 1 and inserted, restoring three. Nothing is refilled if no entry survives.
        int initialCount = settingsList.Count;
        for(int i = settingsList.Count - 1; i >= 0; i--)
        {
          if(!(settingsList[i] is AnsiMcaSettings))
          {
            settingsList.RemoveAt(i);
          }
        }
        if(settingsList.Count > 0)
        {
          int i = 0;
          McaSettings settings = settingsList[i];
          while(settingsList.Count < initialCount)
          {
            if(settings.RunIndex != i)
            {
              McaSettings newSettings = new McaSettings(settings);
              newSettings.RunIndex = i;
              newSettings.Counts = 0;
              settingsList.Insert(i, newSettings);
            }
            i++;
            settings = settingsList[System.Math.Min(i, settingsList.Count - 1)];
          }
        }
      }

      #endregion Persistence

      /// <summary>
      /// Settings of the run most recently inserted, selected or accepted. Calibration changes are
      /// copied into it, and ResetScale resets it too.
      /// </summary>
      private McaSettings runSettings = null;

      private void N524058_OscilloscopeModeChanged(object sender, System.EventArgs e)
      {
        // Replacing the live settings with a copy when the oscilloscope is switched off detaches
        // them from any stored run that Accept made share the same object.
        if(Selected && OscilloscopeMode == MeasurementMode.Off)
        {
          Input.Settings = new McaSettings(Input.Settings);
        }
      }

      private void N524058_CalibrationChanged(object sender, CalibrationChangedEventArgs e)
      {
        // An event without a settings object changes nothing here. Any other event updates the
        // current run, and a global change also updates every stored run.
        if(e.Settings != null)
        {
          if(runSettings != null)
          {
            runSettings.CopyCalibrationFrom(e.Settings);
          }
          if(e.Global)
          {
            foreach(McaSettings settings in settingsList)
            {
              settings.CopyCalibrationFrom(e.Settings);
            }
          }
        }
      }

      private bool GetCalibrationIsGlobal()
      {
        // An empty run list counts as global. Otherwise every run must match the live settings in
        // point count and in the bin and energy of each point in use.
        foreach(McaSettings settings in settingsList)
        {
          if(Settings.CalibrationPoints != settings.CalibrationPoints)
          {
            return false;
          }
          if(Settings.CalibrationPoints > 0)
          {
            if(Settings.Bin1 != settings.Bin1 || Settings.Energy1 != settings.Energy1)
            {
              return false;
            }
          }
          if(Settings.CalibrationPoints > 1)
          {
            if(Settings.Bin2 != settings.Bin2 || Settings.Energy2 != settings.Energy2)
            {
              return false;
            }
          }
        }
        return true;
      }
    }

    /// <summary>
    /// X quantity of the Mca524058
    /// </summary>
    private class X524058 : Mca524058
    {
      /// <summary>
      /// True for Mca X quantity
      /// </summary>
      public override bool IsMcaX
      {
        get
        {
          return true;
        }
      }

      /// <summary>
      /// Creates a new instance of this type. 
      /// </summary>
      /// <param name="input">Input to use</param>
      public X524058(Box524058 input) :
        base(input, WELVAVEX.Api.Properties.Resources.QuantityChannel, "n")
      {
        // The channel axis is preset to 0..512 until the handler below sets the maximum to the
        // last channel index.
        Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 512, 100));
        McaModeChannelCountChanged += new System.EventHandler(X524058_McaModeChannelCountChanged);
        X524058_McaModeChannelCountChanged(this, System.EventArgs.Empty);
      }

      private void X524058_McaModeChannelCountChanged(object sender, System.EventArgs e)
      {
        // In multichannel mode the values become the channel numbers 0 to ChannelCount - 1.
        // Otherwise the list stays empty, although Range.Max is still set.
        values.Clear();
        values.PauseNotification = true;
        if(McaMode == McaMode.MultiChannel)
        {
          for(int i = 0; i < ChannelCount; i++)
          {
            values.Add(i);
          }
        }
        values.PauseNotification = false;
        Range.Max = ChannelCount - 1;
      }

      internal override void SetMeasuredValue()
      {
        // Reports the channel count.
        MeasuredValue = ChannelCount;
      }
    }

    /// <summary>
    /// E quantity of the Mca524058
    /// </summary>
    private class E524058 : Mca524058
    {
      /// <summary>
      /// True for Mca X quantity
      /// </summary>
      public override bool IsMcaX
      {
        get
        {
          return true;
        }
      }

      /// <summary>
      /// Creates a new instance of this type.
      /// </summary>
      /// <param name="input">Input to use</param>
      public E524058(Box524058 input) :
        base(input, WELVAVEX.Api.Properties.Resources.QuantityEnergy, "E")
      {
        Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 1000, 500, 1, Units.Kilo + Units.ElectronVolt));
        McaModeChannelCountChanged += new System.EventHandler(E524058_McaModeChannelCountChanged);
        CalibrationChanged += new System.EventHandler<CalibrationChangedEventArgs>(E524058_CalibrationChanged);
        E524058_McaModeChannelCountChanged(this, System.EventArgs.Empty);
      }

      private void E524058_McaModeChannelCountChanged(object sender, System.EventArgs e)
      {
        values.Clear();
        if(McaMode == McaMode.MultiChannel)
        {
          for(int i = 0; i < ChannelCount; i++)
          {
            // Each channel's energy comes from the live settings, so a calibration change rebuilds
            // the whole list through E524058_CalibrationChanged.
            values.Add(Settings.GetEnergy(i));
          }
        }
        Range.Max = Settings.GetEnergy(ChannelCount - 1);
      }

      private void E524058_CalibrationChanged(object sender, CalibrationChangedEventArgs e)
      {
        E524058_McaModeChannelCountChanged(this, e);
        if(e.Global)
        {
          // A global change also calls OnGlobalCalibrationChanged.
          OnGlobalCalibrationChanged();
        }
      }

      internal override void SetMeasuredValue()
      {
        MeasuredValue = Settings.GetEnergy(ChannelCount);
      }
    }

    /// <summary>
    /// U quantity of the Mca524058
    /// </summary>
    private class U524058 : CASSYShortSymbolQuantity<Box524058>
    {
      /// <summary>
      /// Holds up to ten recent readings of at least -10; the oldest ones drop off the front.
      /// </summary>
      private List<double> lastValues = new List<double>();

      /// <summary>
      /// Creates a new instance of this type.
      /// </summary>
      /// <param name="input">Input to use</param>
      public U524058(Box524058 input) :
        base(input, WELVAVEX.Api.Properties.Resources.QuantityVoltage, "U")
      {
        Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, -1.1640625, 0, 2000, 500, 0, Units.Volt));
        Measurement = Measurement.Normal;
      }

      internal override void SetMeasuredValue()
      {
        base.SetMeasuredValue();
        if(MeasuredValue >= -10)
        {
          lastValues.Add(MeasuredValue);
          if(lastValues.Count > 10)
          {
            lastValues.RemoveAt(0);
          }
        }
        // With four or more readings, the output is the mean of the second, third and fourth
        // largest, so the single highest reading is ignored. For example, readings 1 to 5 give (4
        // + 3 + 2) / 3 = 3. Fewer readings give 0.
        if(lastValues.Count > 3)
        {
          List<double> list = new List<double>();
          foreach(double d in lastValues)
          {
            list.Add(d);
          }
          list.Sort();
          MeasuredValue = (list[list.Count - 2] + list[list.Count - 3] + list[list.Count - 4]) / 3;
        }
        else
        {
          MeasuredValue = 0;
        }
      }
    }

    /// <summary>
    /// R quantity of the Mca524058
    /// </summary>
    private class R524058 : CASSYShortSymbolQuantity<Box524058>, IRangeMax, IRange
    {

      #region Delegates

      public double RangeMax
      {
        get
        {
          return Range.Max;
        }
        set
        {
          // Zero or negative maxima are ignored.
          if(value > 0)
          {
            Range.Max = value;
          }
        }
      }

      #endregion Delegates

      /// <summary>
      /// Creates a new instance of this type.
      /// </summary>
      /// <param name="input">Input to use</param>
      public R524058(Box524058 input) :
        base(input, WELVAVEX.Api.Properties.Resources.QuantityRate, "R")
      {
        Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 1000, 500, 0, Units.PerSecond));
      }

      /// <summary>
      /// Left empty because N's SetMeasuredRateDeadTime writes this quantity's value.
      /// </summary>
      internal override void SetMeasuredValue()
      {
      }
    }

    /// <summary>
    /// T quantity of the Mca524058
    /// </summary>
    private class T524058 : CASSYShortSymbolQuantity<Box524058>
    {

      public T524058(Box524058 input) :
        base(input, WELVAVEX.Api.Properties.Resources.QuantityDeadTime, "t")
      {
        // Range from 0 to 100 percent, matching the cap N applies when it computes the dead time.
        Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 100, 50, 0, Units.Percent));
      }

      /// <summary>
      /// Left empty because N's SetMeasuredRateDeadTime writes this quantity's value.
      /// </summary>
      internal override void SetMeasuredValue()
      {
      }
    }

    #endregion Quantities
  }
}
