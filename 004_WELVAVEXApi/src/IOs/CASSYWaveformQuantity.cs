using System;
using System.Linq;
using System.Xml;

namespace WELVAVEX.Api.IOs
{
  /// <summary>
  /// Repräsentiert eine Quantity auf einer Signalausgabe (i.A. der Funktionsgenerator).
  /// </summary>
  abstract class CASSYWaveformQuantity : CASSYQuantity<CASSYWaveformIO>,
      IWaveform, WELVAVEX.Components.IShowInvalidMark {
    #region Data Members

    /// <summary>
    /// The waveform last sent to the function generator.
    /// </summary>
    private Waveforms waveform;
    /// <summary>
    /// Cached copy of the last parameters sent; amplitude and offset are stored as rounded DA
    /// units, not volts, so they compare directly with the converted parser values.
    /// </summary>
    private double frequency;
    private int amplitude;
    private int offset;
    private int ratio;
        
    #endregion
    //-------------------------------------------------------------------------

    #region Properties



    /// <summary>
    /// Gets a boolean value indicating whether the voltage is controlled in the range of the quantity.
    /// </summary>
    public abstract bool VoltageControl { get; }

    /// <summary>
    /// Gets the current status of the function generator.
    /// </summary>
    private FunctionGeneratorInitStates FunctionGeneratorInitStatus {
      // Falls back to Complete when the CASSY is not a function generator, so callers treat such a
      // device as fully initialised.
      get { return this.GetFunctionGeneratorInitStatus(); }
    }

    /// <summary>
    /// Gets the difference in AB numbers between this quantity and the input quantity.
    /// </summary>
    public override int AB {
      get { return 0; }
    }

    /// <summary>
    /// Gets a boolean value indicating whether the measurement values are associated with the input or the output.
    /// </summary>
    public override bool MeasurementOriginOfInput {
      get { return true; }
    }

    /// <summary>
    /// Gets a boolean value indicating whether the associated channel is a fast oscilloscope channel.
    /// </summary>
    public override bool IsFastOscilloscopeChannel {
      get { return GetFastOscilloscopeChannel(); }
    }

    /// <summary>
    /// Gets a boolean value indicating whether the signal mark shall be shown for the quantity.
    /// </summary>
    public bool ShowInvalidMark {
      get {
        // The waveform formula only counts as invalid for user-drawn waveforms; parser errors on
        // the numeric parameters always mark the quantity, but only while it is selected.
        return Selected && ((Waveform == Waveforms.User && WaveformParser.ErrorPosition >= 0)
          || FrequencyParser.ErrorPosition >= 0 || AmplitudeParser.ErrorPosition >= 0
          || OffsetParser.ErrorPosition >= 0 || RatioParser.ErrorPosition >= 0);
      }
    }

    /// <summary>
    /// Gets or sets a boolean value determining whether one shots or a series of signals are applied.
    /// </summary>
    public bool SingleShot {
      get { return Input.SingleShot; }
      set { Input.SingleShot = value; }
    }

    /// <summary>
    /// Gets or sets the waveform of the quantity.
    /// </summary>
    /// <value>The waveform.</value>
    public Waveforms Waveform {
      get { return Input.Waveform; }
      set { Input.Waveform = value; }
    }


    /// <summary>
    /// Gets or sets the parser of waveforms.
    /// </summary>
    /// <value>The data parser.</value>
    public IWaveformParser WaveformParser {
      get { return this.Input.WaveformParser; }
      set { Input.WaveformParser = value; }
    }

    /// <summary>
    /// Gets an object to evaluate mathematical expressions that define the frequency.
    /// </summary>
    /// <value>The frequency parser.</value>
    public WELVAVEX.Components.IParser FrequencyParser {
      get { return this.Input.FrequencyParser; }
      set { Input.FrequencyParser = value; }
    }
    /// <summary>
    /// Gets an object to evaluate mathematical expressions that define the amplitude.
    /// </summary>
    /// <value>The amplitude parser.</value>
    public WELVAVEX.Components.IParser AmplitudeParser {
      get { return this.Input.AmplitudeParser; }
      set { Input.AmplitudeParser = value; }
    }
    /// <summary>
    /// Gets an object to evaluate mathematical expressions that define the offset.
    /// </summary>
    /// <value>The offset parser.</value>
    public WELVAVEX.Components.IParser OffsetParser {
      get { return this.Input.OffsetParser; }
      set { Input.OffsetParser = value; }
    }
    /// <summary>
    /// Gets an object to evaluate mathematical expressions that define the ratio.
    /// </summary>
    /// <value>The parser.</value>
    public WELVAVEX.Components.IParser RatioParser {
      get { return this.Input.RatioParser; }
      set { Input.RatioParser = value; }
    }
    #endregion
    //-------------------------------------------------------------------------

    #region Construction and Destruction

    /// <summary>
    /// Initializes a new instance of the <see cref="CASSYWaveformQuantity"/> class.
    /// </summary>
    /// <param name="input">The input.</param>
    /// <param name="name">The name.</param>
    /// <param name="symbol">The symbol.</param>
    protected CASSYWaveformQuantity(CASSYWaveformIO input, String name, String symbol)
      : this(input, name, symbol, String.Empty) {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CASSYWaveformQuantity"/> class.
    /// </summary>
    /// <param name="input">The input.</param>
    /// <param name="name">The name.</param>
    /// <param name="symbol">The symbol.</param>
    /// <param name="comment">The comment.</param>
    protected CASSYWaveformQuantity(CASSYWaveformIO input, String name, String symbol, String comment)
      : base(input, name, symbol, comment) {
      // The handlers only act while the quantity is selected, so attaching them here costs nothing
      // for unselected quantities.
      this.Input.WaveformFormulaChanged += Input_WaveformFormulaParsed;
      this.Input.SingleShotChanged += Input_SingleShotChanged;
      this.Input.ParameterChanged += Input_ParameterChanged;
      this.OriginChanged += Output_OriginChanged;
    }

    /// <summary>
    /// Reads the default state of the object from a stream.
    /// </summary>
    /// <param name="reader">The stream reader.</param>
    /// <param name="addedLine">if set to <c>true</c> the current line has already been read and does not need to be read by the call.</param>
    public void ReadAttributes(AnsiStreamReader reader, Boolean addedLine) { }

    /// <summary>
    /// Reads the state of the object from an XML reader.
    /// </summary>
    /// <param name="xml">The XML reader.</param>
    public void ReadAttribute(XmlReader xml) {
      this.Input.ReadAttribute(xml);
    }

    /// <summary>
    /// Writes the state of the object to an XML writer.
    /// </summary>
    /// <param name="xml">The XML writer.</param>
    public void WriteAttributes(XmlWriter xml) {
      if (this.Selected) this.Input.WriteAttributes(xml);
    }
    #endregion
    //-------------------------------------------------------------------------

    #region Methods

    /// <summary>
    /// Gets the function generator init status.
    /// </summary>
    /// <returns>State.</returns>
    private FunctionGeneratorInitStates GetFunctionGeneratorInitStatus() {
      try {
        // A failed cast gives null and the property access throws, which is caught below and
        // mapped to Complete.
        return (this.CASSY as IFunctionGenerator).FunctionGeneratorInitStatus;
      }
      catch (NullReferenceException ) { }
      return FunctionGeneratorInitStates.Complete;
    }

    /// <summary>
    /// Gets a boolean value indicating whether the associated channel is a fast oscilloscope channel.
    /// </summary>
    private bool GetFastOscilloscopeChannel() {
      // Uses the cached waveform, not the Input one, so the answer reflects what was last sent
      // until the next parameter change.
      switch(this.waveform) {
        case Waveforms.DC:
          // DC needs only a constant offset; user waveforms ignore the ratio; every other waveform
          // needs all four parameters constant.
          return this.OffsetParser.IsConstant;
        case Waveforms.User:
          return this.FrequencyParser.IsConstant  && this.AmplitudeParser.IsConstant
          && this.OffsetParser.IsConstant;
        default:
          return this.FrequencyParser.IsConstant  && this.AmplitudeParser.IsConstant
          && this.OffsetParser.IsConstant && this.RatioParser.IsConstant;
      
      }
        
    }

    /// <summary>
    /// Called if the formula of the waveform has been parsed.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    private void Input_WaveformFormulaParsed(object sender, EventArgs e) {
      // A formula with an error is not sent; passing None forces both the waveform upload and the
      // generator init in InitRange.
      if (this.Selected && this.WaveformParser.ErrorPosition < 0) {
        InitRange(FunctionGeneratorInitStates.None);
      }
    }

    /// <summary>
    /// Called if one shots or a series of signals are applied.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    private void Input_SingleShotChanged(object sender, EventArgs e) {
      if (this.Selected) {
        StopFunctionGenerator(true);
        // Clearing the Init bit forces InitRange to reinitialise the generator while the
        // user-waveform bit is kept, so no new waveform array is uploaded.
        InitRange(this.FunctionGeneratorInitStatus & ~FunctionGeneratorInitStates.Init);
      }
    }

    /// <summary>
    /// Called if one of the parameters frequency, amplitude, offset, or duty cycle has changed.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    private void Input_ParameterChanged(object sender, EventArgs e) {
      if (this.Selected) {
        Double frequency = this.FrequencyParser.Value;
        Double amplitude = this.AmplitudeParser.Value;
        Double offset = this.OffsetParser.Value;
        Double ratio = this.RatioParser.Value;
        // Any NaN parameter leaves the generator untouched, keeping the last valid settings
        // active.
        if (!Double.IsNaN(frequency) && !Double.IsNaN(amplitude) && !Double.IsNaN(offset) && !Double.IsNaN(ratio)) {
          amplitude = CASSY.VAToDA(amplitude, Range.Range1);
          offset = CASSY.VAToDA(offset, Range.Range1);
          // Values outside the Int32 range fall back to 0 (ratio to 50) so the later casts cannot
          // overflow.
          amplitude = amplitude >= Int32.MinValue && amplitude <= Int32.MaxValue ? Math.Round(amplitude) : 0;
          offset = offset >= Int32.MinValue && offset <= Int32.MaxValue ? Math.Round(offset) : 0;
          ratio = ratio >= Int32.MinValue && ratio <= Int32.MaxValue ? Math.Round(ratio) : 50;
          // Resends only when something changed or the device is not fully initialised; this
          // handler runs on every measured value, so skipping equal values avoids flooding the
          // device.
          if (this.FunctionGeneratorInitStatus != FunctionGeneratorInitStates.Complete || this.waveform != this.Waveform
            || this.frequency != frequency || this.amplitude != amplitude || this.offset != offset || this.ratio != ratio) {
            this.waveform = this.Waveform;
            this.frequency = frequency;
            this.amplitude = (Int32)amplitude;
            this.offset = (Int32)offset;
            this.ratio = (Int32)ratio;
            InitRange(this.FunctionGeneratorInitStatus & ~FunctionGeneratorInitStates.Init);
          }
        }
      }
    }

    /// <summary>
    /// Called if the the origin of calculated values has changed.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    private void Output_OriginChanged(object sender, EventArgs e) {
      // A new origin changes the limits set in InitRange, so the generator is reinitialised but
      // the waveform array is not resent.
      InitRange(this.FunctionGeneratorInitStatus & ~FunctionGeneratorInitStates.Init);
    }

    /// <summary>
    /// Sets this instance to its default state.
    /// </summary>
    internal override void InitRange() {
      InitRange(this.FunctionGeneratorInitStatus);
    }

    /// <summary>
    /// Sets this instance to its default state.
    /// </summary>
    internal void InitRange(FunctionGeneratorInitStates initStatus) {
      // Uploads the waveform array only when the status lacks the UserWaveform bit.
      if (Selected && this.CASSY.Valid && (initStatus & FunctionGeneratorInitStates.UserWaveform) == 0) {
        try {
          System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
          Double max = 0;
          Int32 adMax = WELVAVEX.Api.CASSY.GetADMax(Range.Range1);
          Double[] data = new Double[this.WaveformParser.Length];
          for(int i = 0; i < data.Length; i++) {
            data[i] = this.WaveformParser.GetValue(i);
            // One infinite or NaN sample aborts the upload completely; the finally block still
            // restores the cursor.
            if (Double.IsInfinity(data[i]) || Double.IsNaN(data[i])) return;
            max = Math.Max(Math.Abs(data[i]), max);
          }
          Int16[] digitalData = new Int16[data.Length];
          for(int i = 0; i < data.Length; i++) {
            // Scales so the largest absolute sample maps to adMax; for example samples 0.5 and -2
            // with adMax 2000 give 500 and -2000. An all-zero waveform gives all zeros instead of
            // dividing by zero.
            digitalData[i] = max > 0 ? (Int16)Math.Round(adMax * data[i] / max) : (Int16)0;
          }
          (this.CASSY as IFunctionGenerator).SendWaveformArray(digitalData);
        } catch(CASSYException) {
        } catch(NullReferenceException) {
        } finally {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }
      }
      // Second stage runs only when the Init bit is clear, so callers can force it by masking that
      // bit out.
      if (Selected && this.CASSY.Valid && (initStatus & FunctionGeneratorInitStates.Init) == 0) {
        try {
          Double meanTime = 0.1;
          // A left origin clips negative output and a right origin clips positive output.
          Double minValue = this.Origin == IOs.Origin.Left ? 0 : this.Range.Min;
          Double maxValue = this.Origin == IOs.Origin.Right ? 0 : this.Range.Max;
          IFunctionGenerator functionGenerator = this.CASSY as IFunctionGenerator;
          functionGenerator.SetLimits(0, Range.Range1, minValue, maxValue);
          if (this.SingleShot) {
            // In single-shot mode the DAC starts at 0 and the generator runs immediately only in
            // slow oscilloscope mode.
            functionGenerator.SetDac(0, Range.Range1, 0);
            functionGenerator.InitFunctionGenerator(this.Waveform, this.frequency, this.amplitude, this.offset, this.ratio);
            if (this.OscilloscopeMode == MeasurementMode.SlowOscilloscope)
              functionGenerator.StartFunctionGenerator(true);
          } else {
            functionGenerator.SetDac(0, Range.Range1, this.offset);
            // DC or frequencies below 0.01 only set the DAC to the offset and never start the
            // generator.
            if (this.Waveform != Waveforms.DC && this.frequency >= 0.01) {
              functionGenerator.InitFunctionGenerator(this.Waveform, this.frequency, this.amplitude, this.offset, this.ratio);
              functionGenerator.StartFunctionGenerator(true);
              if (this.frequency > 0) {
                if (this.frequency < 10) {
                  // Below 10 the mean time is one period, capped at 5; above, it is the largest
                  // whole number of periods within 0.1, for example 25 gives floor(2.5)/25 = 0.08.
                  meanTime = Math.Min(1 / this.frequency, 5);
                } else {
                  meanTime = Math.Floor(0.1 * this.frequency) / this.frequency;
                }
              }
            }
          }
          // Assigns only on change, avoiding side effects of the MeanTime setter.
          if (this.MeanTime != meanTime) this.MeanTime = meanTime;
        } catch(CASSYException) {
        } catch(NullReferenceException) {
        }
      }
    }

    /// <summary>
    /// Called when the signal generator is disconnected or the program closes.
    /// </summary>
    internal override void ExitRange() {
      StopFunctionGenerator(false);
      MeanTime = 0.1;
    }

    /// <summary>
    /// Sets the up-to-date measured value.
    /// </summary>
    internal override void SetMeasuredValue() {
      // In fast oscilloscope mode parameters are not re-evaluated per value, so the generator
      // keeps its settings.
      if (this.OscilloscopeMode != MeasurementMode.FastOscilloscope)
        Input_ParameterChanged(this, EventArgs.Empty);
      base.SetMeasuredValue();
    }
    #endregion
  }
}
