/*
 * Holds an output quantity's formula in an exchangeable IParser. The default NullParser stores
 * formula text without parsing it, reports no error position and raises FormulaParsed only when
 * its Value changes. Whenever the current parser raises FormulaParsed, the quantity signals a
 * configuration change on the CASSY and a text change. Its Text shows the parsed math formula when
 * there is one. The formula and the toggle flag are saved to and read from XML attributes.
 */
using System;
using System.Xml;
using WELVAVEX.Components;

namespace WELVAVEX.Api.IOs {
  internal class NullParser : IParser {
    private string formula = "0";
    private double val;

    public string Formula {
      get { return formula; }
      set { formula = value; }
    }

    public string MathFormula {
      get { return null; }
    }

    public int ErrorPosition {
      get { return -1; }
    }

    public double Value {
      get { return val; }
      set { SetValue(value); }
    }

    public bool IsConstant {
      get { return true; }
    }

    public event EventHandler FormulaParsed;

    private void SetValue(double value) {
      if (val != value) {
        val = value;
        OnFormulaParsed();
      }
    }

    protected internal void OnFormulaParsed() {
      if (FormulaParsed != null) FormulaParsed(this, EventArgs.Empty);
    }
  }

  internal class CASSYFormulaQuantity : CASSYEmptyFastOscilloscopeQuantity, IShowInvalidMark, IOutputFormula, IPersistent {
    private IParser parser;

    /// <summary>
    /// A non-negative error position means the parser found an error in the formula.
    /// </summary>
    public bool ShowInvalidMark { get { return parser.ErrorPosition >= 0; } }

    public override string Text {
      get {
        if (!string.IsNullOrEmpty(parser.MathFormula))
          return base.Text + " = " + parser.MathFormula;
        else return base.Text;
      }
    }

    public bool Toggle { get; set; }

    public virtual ValueDisplay ValueDisplay {
      get { return ValueDisplay.None; }
    }

    public IParser Parser {
      get { return parser; }
      set { SetParser(value); }
    }

    public override QuantityType QuantityType { get { return QuantityType.Output; } }

    public CASSYFormulaQuantity(CASSYIO output,
                                string name,
                                string symbol)
      : base(output, name, symbol) {
      Parser = new NullParser();
    }

    public void ReadAttributes(AnsiStreamReader reader, bool addedLine) {}

    public void ReadAttribute(XmlReader xml) {
      switch (xml.Name) {
        case "formula":
          Parser.Formula = xml.ReadContentAsString();
          break;
        case "toggle":
          Toggle = xml.ReadContentAsBoolean();
          break;
      }
    }

    public void WriteAttributes(XmlWriter xml) {
      xml.WriteAttributeString("formula", Parser.Formula);
      // Toggle is written only when true; when reading, a missing attribute leaves it unchanged.
      if (Toggle)
        xml.WriteAttributeString("toggle", XmlConvert.ToString(Toggle));
    }

    private void SetParser(IParser value) {
      if (parser != value) {
        // The formula text moves to the new parser and the event handler moves with it, so a
        // replacement keeps the formula and the old parser no longer notifies this quantity; with
        // no previous parser the formula starts as "0".
        string tmp = "0";
        if (parser != null) {
          tmp = parser.Formula;
          parser.FormulaParsed -= parser_FormulaParsed;
        }
        parser = value;
        if (parser != null) {
          parser.Formula = tmp;
          parser.FormulaParsed += parser_FormulaParsed;
        }
      }
    }

    private void parser_FormulaParsed(object sender, EventArgs e) {
      CASSY.OnConfigChanged();
      OnTextChanged();
    }

    internal override void SetMeasuredValue() {}
  }
}
