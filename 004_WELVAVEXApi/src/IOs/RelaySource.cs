using System;
using System.Drawing;
using System.Collections.ObjectModel;
using System.Globalization;

namespace WELVAVEX.Api.IOs {
  /// <summary>
  /// Represents the built-in relay and source.
  /// </summary>
  public class RelaySource : CASSYIO {

    #region Quantities

    /// <summary>
    /// Represents a relay the source switches on and off.
    /// </summary>
    internal class Relay : WELVAVEX.Api.IOs.CASSYFormulaQuantity, IToggle {

      #region Properties

      /// <summary>
      /// Gets a boolean value indicating whether the quantity is binary.
      /// </summary>
      /// <value><c>true</c> if the quantity is binary; otherwise, <c>false</c>.</value>
      public override Boolean Binary {
        get { return true; }
      }

      /// <summary>
      /// Gets the <see cref="ValueDisplays"/> value of the quantity.
      /// </summary>
      /// <value>The value display.</value>
      public override ValueDisplay ValueDisplay {
        get { return ValueDisplay.Boolean; }
      }

      /// <summary>
      /// Gets the symbol of the quantity.
      /// </summary>
      /// <value>The symbol.</value>
      public override String Symbol {
        get { return String.Format(CultureInfo.InvariantCulture, "R_{0}", Input.CASSY.Index); }
      }

      #endregion

      #region Construction and Destruction

      /// <summary>
      /// Initializes a new instance of this class.
      /// </summary>
      /// <param name="output">The output that is responsible for this quantity.</param>
      public Relay(CASSYIO output)
        : base(output, Properties.Resources.QuantityRelay, "R") {
        // Binary range 0 to 1; the relay starts switched off.
        Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 1, 0.5, 0, Units.None));
        Parser.Formula = "0";
        Parser.Value = 0;
      }

      #endregion

      #region Methods

      /// <summary>
      /// Called when the signal generator is disconnected or the program closes.
      /// </summary>
      internal override void ExitRange() {
        // Switches the relay off when leaving; only CASSYException is caught, so a CASSY without
        // IRelay throws here.
        try {
          (CASSY as IRelay).Relay = false;
        } catch (CASSYException) { }
      }

      /// <summary>
      /// Sets the up-to-date measured value.
      /// </summary>
      internal override void SetMeasuredValue() {
        Double measuredValue = Parser.Value;
        if (!Double.IsNaN(measuredValue)) {
          // Toggle inverts the value outside fast oscilloscope mode; otherwise any nonzero value
          // becomes 1.
          if (this.OscilloscopeMode != MeasurementMode.FastOscilloscope && Toggle) {
            measuredValue = (measuredValue == 0) ? 1 : 0;
          } else {
            measuredValue = measuredValue == 0 ? 0 : 1;
          }
          (CASSY as IRelay).Relay = measuredValue != 0;
        }
        // NaN is still stored as the measured value but not sent to the relay.
        MeasuredValue = measuredValue;
      }

      #endregion
    }

    /// <summary>
    /// Represents a source the source switches over to.
    /// </summary>
    private class Source : WELVAVEX.Api.IOs.CASSYFormulaQuantity, IToggle {

      #region Properties

      /// <summary>
      /// Gets a boolean value indicating whether the quantity is binary.
      /// </summary>
      /// <value><c>true</c> if the quantity is binary; otherwise, <c>false</c>.</value>
      public override Boolean Binary {
        get { return true; }
      }

      /// <summary>
      /// Gets the <see cref="ValueDisplays"/> value of the quantity.
      /// </summary>
      /// <value>The value display.</value>
      public override ValueDisplay ValueDisplay {
        get { return ValueDisplay.Percent; }
      }

      /// <summary>
      /// Gets the symbol of the quantity.
      /// </summary>
      /// <value>The symbol.</value>
      public override String Symbol {
        get { return String.Format(CultureInfo.InvariantCulture, "S_{0}", Input.CASSY.Index); }
      }

      #endregion

      #region Construction and Destruction

      /// <summary>
      /// Initializes a new instance of this class.
      /// </summary>
      /// <param name="output">The output that is responsible for this quantity.</param>
      public Source(CASSYIO output)
        : base(output, Properties.Resources.QuantitySource, "S") {
        Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 1, 0.5, 0, Units.None));
        // The source starts at 1, which ExitRange also restores.
        Parser.Formula = "1";
        Parser.Value = 1;
      }

      #endregion

      #region Methods

      /// <summary>
      /// Called when the signal generator is disconnected or the program closes.
      /// </summary>
      internal override void ExitRange() {
        try {
          (CASSY as ISource).Source = 1;
        } catch (NullReferenceException) { } catch (CASSYException) { }
      }

      /// <summary>
      /// Sets the up-to-date measured value.
      /// </summary>
      internal override void SetMeasuredValue() {
        Double measuredValue = Parser.Value;
        if (!Double.IsNaN(measuredValue)) {
          if (this.OscilloscopeMode != MeasurementMode.FastOscilloscope && Toggle) {
            // Only the exact values 0 and 1 are toggled; fractional values pass through unchanged.
            if (measuredValue == 0 || measuredValue == 1)
              measuredValue = 1 - measuredValue;
          }
          (CASSY as ISource).Source = measuredValue;
          // Fractional values, for example 0.25, are shown with two decimals; 0 and 1 with none.
          Range.Dec = (measuredValue > 0 && measuredValue < 1) ? 2 : 0;
        }
        MeasuredValue = measuredValue;
      }

      #endregion
    }
    #endregion

    #region Properties
    
    /// <summary>
    /// Gets the relay.
    /// </summary>
    /// <value>The relay.</value>
    public CASSYQuantity QuantityR {
      get { return this.quantityR; }
    }

    /// <summary>
    /// Gets the Source.
    /// </summary>
    /// <value>The source.</value>
    public CASSYQuantity QuantityS {
      get { return this.quantityS; }
    }

    private CASSYQuantity quantityR;
    private CASSYQuantity quantityS;

    /// <summary>
    /// Gets the name of the sensor box.
    /// </summary>
    /// <value>The name of the sensor box.</value>
    public override String SensorBoxName {
      get { return "";  }
    }

    /// <summary>
    /// Gets the name of the socket.
    /// </summary>
    /// <value>The name of the socket.</value>
    public override String SocketName {
      get { return String.Format(CultureInfo.InvariantCulture, "_RS{0}", CASSY.Index); }
    }

    /// <summary>
    /// Gets a <see cref="T:ReadOnlyCollection`1"/> containing the <see cref="T:CASSYTypes"/> the input is compatible with.
    /// </summary>
    /// <value>Representing the <see cref="T:CASSYTypes"/>s the input is compatible with.</value>
    public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs {
      get { return CASSYIO.SensorsCollection; }
    }
    #endregion

    #region Construction and Destruction

    /// <summary>
    /// Initializes a new instance of this class.
    /// </summary>
    /// <param name="cassy">The CASSY the input will belong to.</param>
    public RelaySource(CASSY cassy)
      : base(cassy, 2, 0) {
      this.quantityR = new Relay(this);
      this.quantityS = new Source(this);
      // Offers relay only, source only, and both together as configurations.
      AddConfiguration(new CASSYQuantity[] { this.quantityR });
      AddConfiguration(new CASSYQuantity[] { this.quantityS });
      AddConfiguration(new CASSYQuantity[] { this.quantityR, this.quantityS });
    }

    #endregion

    #region Methods

    /// <summary>
    /// The new (from version 3.2 and later) index for information stored without index.
    /// </summary>
    /// <param name="inputIndex">The input index used in (from version 3.2 and later).</param>
    /// <param name="channelIndex">The channel index or -1, if not involved.</param>
    /// <param name="quantityIndex">The quantity index or -1, if not involved.</param>
    /// <param name="rangeIndex">The range index or -1, if not involved.</param>
    protected override CASSYQuantity GetCASSYQuantityFromOldIndexes(Int32 inputIndex, Int32 channelIndex, Int32 quantityIndex, Int32 rangeIndex) {
      // Maps the old input indexes 2 and 3 to relay and source; any other index gives null.
      switch (inputIndex) {
        case 2:
          return this.QuantityR;
        case 3:
          return this.QuantityS;
      }
      return null;
    }

    /// <summary>
    /// Sets the state of all sensor box quantities to valid.
    /// </summary>
    /// <returns>The assumed type of sensor box or 0 if none.</returns>
    internal override Int32 SetSensorBoxValid() {
      return SensorBox;
    }

    /// <summary>
    /// Draws the graphic that represents the CASSY in experiment state.
    /// </summary>
    /// <param name="g">Provides useful information for drawing the CASSY graphic.</param>
    /// <returns>The full <see cref="System.Drawing.Rectangle"/> area used to draw the entire CASSY graphic.</returns>
    internal override Rectangle DrawGraphic(BoxGraphics g) {
      g.DrawSymbol(g.SocketR - g.X19mm, SymbolStyle.Left, QuantityR);
      g.DrawSocket(g.SocketR - g.X19mm, Api.Sockets.Red4mm, QuantityR.Selected);
      g.DrawSocket(g.SocketR, Api.Sockets.Red4mm, QuantityR.Selected);
      g.DrawSocket(g.SocketR + g.X19mm, Api.Sockets.Red4mm, QuantityR.Selected);
      g.DrawSymbol(g.SocketR + g.Y19mm - g.X19mm, SymbolStyle.Left, QuantityS);
      g.DrawSocket(g.SocketR + g.Y19mm - g.X19mm, Api.Sockets.Blue4mm, QuantityS.Selected);
      g.DrawSocket(g.SocketR + g.Y19mm + g.X19mm, Api.Sockets.Red4mm, QuantityS.Selected);
      return g.FullRect;
    }

    /// <summary>
    /// Called if the box has been clicked.
    /// </summary>
    /// <param name="g">Provides useful information for drawing the CASSY graphic.</param>
    /// <param name="pos">The position clicked.</param>
    /// <param name="set">Whether to set the quantity.</param>
    /// <returns><c>true</c> if a quantity has been set; otherwise, <c>false</c>.</returns>
    internal override Boolean Select(BoxGraphics g, Point pos, Boolean set) {
      if (pos.Y < (g.SocketI.Y + g.SocketU.Y) / 2)
        Select(QuantityR, set);
      else Select(QuantityS, set);
      return true;
    }
    #endregion
  }
}
