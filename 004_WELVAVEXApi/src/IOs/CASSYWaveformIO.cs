using System;
using System.Xml;
using WELVAVEX.Components;

namespace WELVAVEX.Api.IOs
{
	/// <summary>
	/// Output driven by the function generator. The IO holds the waveform settings, so that all its
	/// output quantities share them; the quantities listen to the three events and send the changes
	/// to the generator.
	/// </summary>
	public abstract class CASSYWaveformIO : CASSYIO
	{
		private bool singleShot;
		private Waveforms waveform = Waveforms.Sin;
		private IWaveformParser waveformParser;
		private IParser frequencyParser;
		private IParser amplitudeParser;
		private IParser offsetParser;
		private IParser ratioParser;

		/// <summary>
		/// Raised when the formula of the user waveform has been parsed.
		/// </summary>
		public event EventHandler WaveformFormulaChanged;

		/// <summary>
		/// Raised when SingleShot changes.
		/// </summary>
		public event EventHandler SingleShotChanged;

		/// <summary>
		/// Raised when the waveform or the value of frequency, amplitude, offset or ratio changes.
		/// </summary>
		public event EventHandler ParameterChanged;

		protected CASSYWaveformIO(CASSY cassy, int ab)
			: base(cassy, ab, 0)
		{
			// Placeholder parsers keep the properties from being null; each setter hands the
			// formula over to the parser set later.
			WaveformParser = new NullWaveformParser();
			FrequencyParser = new NullParser();
			AmplitudeParser = new NullParser();
			OffsetParser = new NullParser();
			RatioParser = new NullParser();
			FrequencyParser.Formula = "50";
			FrequencyParser.Value = 50.0;
			AmplitudeParser.Formula = "1";
			AmplitudeParser.Value = 1.0;
			RatioParser.Formula = "50";
			RatioParser.Value = 50.0;
		}

		public bool SingleShot
		{
			get { return singleShot; }
			set
			{
				if (singleShot != value)
				{
					singleShot = value;
					SingleShotChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		public Waveforms Waveform
		{
			get { return waveform; }
			set
			{
				if (waveform != value)
				{
					waveform = value;
					OnParameterChanged(this, EventArgs.Empty);
				}
			}
		}

		public IWaveformParser WaveformParser
		{
			get { return waveformParser; }
			set { waveformParser = (IWaveformParser)ExchangeParser(waveformParser, value, OnWaveformFormulaChanged); }
		}

		public IParser FrequencyParser
		{
			get { return frequencyParser; }
			set { frequencyParser = ExchangeParser(frequencyParser, value, OnParameterChanged); }
		}

		public IParser AmplitudeParser
		{
			get { return amplitudeParser; }
			set { amplitudeParser = ExchangeParser(amplitudeParser, value, OnParameterChanged); }
		}

		public IParser OffsetParser
		{
			get { return offsetParser; }
			set { offsetParser = ExchangeParser(offsetParser, value, OnParameterChanged); }
		}

		public IParser RatioParser
		{
			get { return ratioParser; }
			set { ratioParser = ExchangeParser(ratioParser, value, OnParameterChanged); }
		}

		/// <summary>
		/// Loading sets the fields and formulas only; the generator is set up later by InitRange.
		/// </summary>
		internal override void ReadAttribute(XmlReader xml)
		{
			switch (xml.Name)
			{
				case "singleshot":
					singleShot = xml.ReadContentAsBoolean();
					break;
				case "waveform":
					waveform = (Waveforms)xml.ReadContentAsInt();
					break;
				case "waveformformula":
					WaveformParser.Formula = xml.ReadContentAsString();
					break;
				case "frequencyformula":
					FrequencyParser.Formula = xml.ReadContentAsString();
					break;
				case "amplitudeformula":
					AmplitudeParser.Formula = xml.ReadContentAsString();
					break;
				case "offsetformula":
					OffsetParser.Formula = xml.ReadContentAsString();
					break;
				case "ratioformula":
					RatioParser.Formula = xml.ReadContentAsString();
					break;
				default:
					base.ReadAttribute(xml);
					break;
			}
		}

		internal override void WriteAttributes(XmlWriter xml)
		{
			base.WriteAttributes(xml);
			xml.WriteAttributeString("singleshot", XmlConvert.ToString(singleShot));
			xml.WriteAttributeString("waveform", XmlConvert.ToString((int)waveform));
			xml.WriteAttributeString("waveformformula", WaveformParser.Formula);
			xml.WriteAttributeString("frequencyformula", FrequencyParser.Formula);
			xml.WriteAttributeString("amplitudeformula", AmplitudeParser.Formula);
			xml.WriteAttributeString("offsetformula", OffsetParser.Formula);
			xml.WriteAttributeString("ratioformula", RatioParser.Formula);
		}

		/// <summary>
		/// Reassigning the same parser does nothing. Otherwise the formula moves from the old parser
		/// to the new one ("0" on the first assignment) and the handler moves with it.
		/// </summary>
		private static IParser ExchangeParser(IParser oldParser, IParser newParser, EventHandler handler)
		{
			if (oldParser != newParser)
			{
				string formula = "0";
				if (oldParser != null)
				{
					formula = oldParser.Formula;
					oldParser.FormulaParsed -= handler;
				}
				if (newParser != null)
				{
					newParser.Formula = formula;
					newParser.FormulaParsed += handler;
				}
			}
			return newParser;
		}

		private void OnWaveformFormulaChanged(object sender, EventArgs e)
		{
			WaveformFormulaChanged?.Invoke(this, EventArgs.Empty);
		}

		private void OnParameterChanged(object sender, EventArgs e)
		{
			ParameterChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
