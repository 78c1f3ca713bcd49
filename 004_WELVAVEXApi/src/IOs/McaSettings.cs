/*
 * Holds the settings of one MCA run: mode, channel count, times, counts, display maximum, gain,
 * energy calibration and coincidence window. The setters compare before assigning and raise one of
 * four grouped events only on a real change. Gain is stored as a polarity, a preamp step and a DA
 * value, and it is rebuilt from these when read. Settings are read from and written to the
 * attributes of a "run" XML element through RunSettings. GetEnergy converts a channel to energy
 * using the zero-, one- or two-point calibration.
 */
using System;
using System.Xml;

namespace WELVAVEX.Api.IOs
{
	public class McaSettings : RunSettings
	{
		private const double VKAMaxU = 2.605814814814815;
		private const int PostAmpGainMax = 127;
		private const int PostAmpGainMin = 19;
		/// <summary>
		/// The actual gain of each preamp step, used to compute and reconstruct the DA value.
		/// </summary>
		private readonly double[] PreAmpGain = new double[]
		{
			1.0,
			2.03,
			4.72,
			8.91
		};
		/// <summary>
		/// Ascending thresholds for choosing a preamp step. The leading 0 makes every clamped gain
		/// of at least 0.98 land on step 0 or higher.
		/// </summary>
		private readonly double[] PreAmpCompareGain = new double[]
		{
			0.0,
			1.95,
			4.8,
			8.91
		};
		private McaMode mcaMode = McaMode.MultiChannel;
		private int channelCount = 512;
		private double elapsedTime;
		private double plannedTime;
		private double counts;
		/// <summary>
		/// The default of 10 matches the lower limit that the XML reader enforces for "max".
		/// </summary>
		private double max = 10.0;
		private int polarity;
		private int preAmp;
		private int daValue;
		private int calibrationPoints;
		private double bin1;
		private double energy1;
		private double bin2;
		private double energy2;
		private double coincidenceMin;
		private double coincidenceMax;
		/// <summary>
		/// A value of -1 stays until a run index is assigned.
		/// </summary>
		private int runIndex = -1;
		public event EventHandler McaModeChannelCountChanged;
		public event EventHandler TimesCountsMaxChanged;
		public event EventHandler GainCoincidenceMinMaxChanged;
		public event EventHandler<CalibrationChangedEventArgs> CalibrationChanged;
		internal int RunIndex
		{
			get
			{
				return this.runIndex;
			}
			set
			{
				this.runIndex = value;
			}
		}
		public McaMode McaMode
		{
			get
			{
				return this.mcaMode;
			}
			set
			{
				this.SetMcaMode(value);
			}
		}
		public int ChannelCount
		{
			get
			{
				return this.channelCount;
			}
			set
			{
				this.SetChannelCount(value);
			}
		}
		public double ElapsedTime
		{
			get
			{
				return this.elapsedTime;
			}
			set
			{
				this.SetElapsedTime(value);
			}
		}
		public double PlannedTime
		{
			get
			{
				return this.plannedTime;
			}
			set
			{
				this.SetPlannedTime(value);
			}
		}
		public double Counts
		{
			get
			{
				return this.counts;
			}
			set
			{
				this.SetCounts(value);
			}
		}
		public double Max
		{
			get
			{
				return this.max;
			}
			set
			{
				this.SetMax(value);
			}
		}
		public double Gain
		{
			get
			{
				// Rebuilt as polarity · PreAmpGain · daValue / 127 · VKAMaxU, rounded to two
				// decimals. For example, preamp 0 with daValue 49 gives 1.01, or -1.01 with
				// negative polarity.
				return (double)this.polarity * Math.Round(this.PreAmpGain[this.preAmp] * (double)this.daValue / 127.0 * 2.605814814814815 * 100.0) / 100.0;
			}
			set
			{
				this.SetGain(value);
			}
		}
		/// <summary>
		/// Exposes the preamp step index 0–3 directly as a CASSYRanges value.
		/// </summary>
		internal CASSYRanges PreAmp
		{
			get
			{
				return (CASSYRanges)this.preAmp;
			}
		}
		internal int DAValue
		{
			get
			{
				// Bit 128 marks any polarity not above zero. For example, polarity -1 with daValue
				// 49 gives 177.
				return ((this.polarity > 0) ? 0 : 128) | this.daValue;
			}
		}
		public int CalibrationPoints
		{
			get
			{
				return this.calibrationPoints;
			}
			protected set
			{
				this.calibrationPoints = value;
			}
		}
		public double Bin1
		{
			get
			{
				return this.bin1;
			}
			protected set
			{
				this.bin1 = value;
			}
		}
		public double Energy1
		{
			get
			{
				return this.energy1;
			}
			protected set
			{
				this.energy1 = value;
			}
		}
		public double Bin2
		{
			get
			{
				return this.bin2;
			}
			protected set
			{
				this.bin2 = value;
			}
		}
		public double Energy2
		{
			get
			{
				return this.energy2;
			}
			protected set
			{
				this.energy2 = value;
			}
		}
		public double CoincidenceMin
		{
			get
			{
				return this.coincidenceMin;
			}
			set
			{
				this.SetCoincidenceMin(value);
			}
		}
		public double CoincidenceMax
		{
			get
			{
				return this.coincidenceMax;
			}
			set
			{
				this.SetCoincidenceMax(value);
			}
		}
		/// <summary>
		/// Setting Gain to -1.0 gives polarity -1, preamp 0 and daValue 49, so Gain reads -1.01.
		/// </summary>
		internal McaSettings()
		{
			this.Gain = -1.0;
		}
		/// <summary>
		/// Copies fields directly, so no events fire and no subscribers are carried over.
		/// </summary>
		internal McaSettings(McaSettings settings)
		{
			this.runIndex = settings.runIndex;
			this.mcaMode = settings.mcaMode;
			this.channelCount = settings.ChannelCount;
			this.elapsedTime = settings.elapsedTime;
			this.plannedTime = settings.PlannedTime;
			this.counts = settings.counts;
			this.max = settings.max;
			this.polarity = settings.polarity;
			this.preAmp = settings.preAmp;
			this.daValue = settings.daValue;
			this.calibrationPoints = settings.calibrationPoints;
			this.bin1 = settings.bin1;
			this.energy1 = settings.energy1;
			this.bin2 = settings.bin2;
			this.energy2 = settings.energy2;
			this.coincidenceMin = settings.coincidenceMin;
			this.coincidenceMax = settings.coincidenceMax;
		}
		/// <summary>
		/// Field initializers run before the base constructor, so the gain tables and defaults
		/// exist when RunSettings calls back into ReadAttributes. Polarity stays 0 unless a "gain"
		/// attribute is read.
		/// </summary>
		internal McaSettings(XmlReader xml) : base(xml)
		{
		}
		/// <summary>
		/// Each attribute is dispatched by name, and unknown names are ignored. Skip then moves the
		/// reader past the whole element.
		/// </summary>
		protected override void ReadAttributes(XmlReader xml)
		{
			for (int i = 0; i < xml.AttributeCount; i++)
			{
				xml.MoveToAttribute(i);
				this.ReadAttribute(xml);
			}
			xml.Skip();
		}
		internal void ReadAttribute(XmlReader xml)
		{
			string name;
			switch (name = xml.Name)
			{
			case "mcamode":
				this.mcaMode = (McaMode)xml.ReadContentAsInt();
				return;
			case "channelcount":
				this.channelCount = xml.ReadContentAsInt();
				return;
			case "elapsedtime":
				this.elapsedTime = xml.ReadContentAsDouble();
				return;
			case "plannedtime":
				this.plannedTime = xml.ReadContentAsDouble();
				return;
			case "counts":
				this.counts = xml.ReadContentAsDouble();
				return;
			case "max":
				// Stored values below 10 are raised to 10.
				this.max = Math.Max(xml.ReadContentAsDouble(), 10.0);
				return;
			case "gain":
				// Goes through SetGain, so the stored gain is clamped and quantized and may raise
				// GainCoincidenceMinMaxChanged.
				this.Gain = xml.ReadContentAsDouble();
				return;
			case "calibrationpoints":
				this.calibrationPoints = xml.ReadContentAsInt();
				return;
			case "bin1":
				this.bin1 = xml.ReadContentAsDouble();
				return;
			case "energy1":
				this.energy1 = xml.ReadContentAsDouble();
				return;
			case "bin2":
				this.bin2 = xml.ReadContentAsDouble();
				return;
			case "energy2":
				this.energy2 = xml.ReadContentAsDouble();
				return;
			case "coincidencemin":
				this.coincidenceMin = xml.ReadContentAsDouble();
				return;
			case "coincidencemax":
				this.coincidenceMax = xml.ReadContentAsDouble();
				return;
			}
		}
		/// <summary>
		/// Optional values are written only when positive or non-zero. bin1 and energy1 need at
		/// least one calibration point, and bin2 and energy2 need two. Gain is written as the
		/// rounded getter value.
		/// </summary>
		internal override void WriteAttributes(XmlWriter xml)
		{
			xml.WriteAttributeString("mcamode", XmlConvert.ToString((int)this.mcaMode));
			xml.WriteAttributeString("channelcount", XmlConvert.ToString(this.channelCount));
			if (this.elapsedTime > 0.0)
			{
				xml.WriteAttributeString("elapsedtime", XmlConvert.ToString(this.elapsedTime));
			}
			if (this.plannedTime > 0.0)
			{
				xml.WriteAttributeString("plannedtime", XmlConvert.ToString(this.plannedTime));
			}
			if (this.counts > 0.0)
			{
				xml.WriteAttributeString("counts", XmlConvert.ToString(this.counts));
			}
			xml.WriteAttributeString("max", XmlConvert.ToString(this.max));
			xml.WriteAttributeString("gain", XmlConvert.ToString(this.Gain));
			if (this.calibrationPoints > 0)
			{
				xml.WriteAttributeString("calibrationpoints", XmlConvert.ToString(this.calibrationPoints));
				xml.WriteAttributeString("bin1", XmlConvert.ToString(this.bin1));
				xml.WriteAttributeString("energy1", XmlConvert.ToString(this.energy1));
			}
			if (this.calibrationPoints > 1)
			{
				xml.WriteAttributeString("bin2", XmlConvert.ToString(this.bin2));
				xml.WriteAttributeString("energy2", XmlConvert.ToString(this.energy2));
			}
			if (this.coincidenceMin != 0.0)
			{
				xml.WriteAttributeString("coincidencemin", XmlConvert.ToString(this.coincidenceMin));
			}
			if (this.coincidenceMax != 0.0)
			{
				xml.WriteAttributeString("coincidencemax", XmlConvert.ToString(this.coincidenceMax));
			}
		}
		private void SetMcaMode(McaMode value)
		{
			if (this.mcaMode != value)
			{
				this.mcaMode = value;
				this.OnMcaModeChannelCountChanged();
			}
		}
		/// <summary>
		/// Bins are scaled by the channel ratio. For example, going from 512 to 1024 moves bin 100
		/// to 200. Energies are untouched, scaling is skipped when either count is 0, and no
		/// calibration event is raised.
		/// </summary>
		private void SetChannelCount(int value)
		{
			if (this.channelCount != value)
			{
				if (value != 0 && this.channelCount != 0)
				{
					double factor = (double)value / (double)this.channelCount;
					this.bin1 *= factor;
					this.bin2 *= factor;
				}
				this.channelCount = value;
				this.OnMcaModeChannelCountChanged();
			}
		}
		private void OnMcaModeChannelCountChanged()
		{
			if (this.McaModeChannelCountChanged != null)
			{
				this.McaModeChannelCountChanged(this, EventArgs.Empty);
			}
		}
		private void SetElapsedTime(double value)
		{
			if (this.elapsedTime != value)
			{
				this.elapsedTime = value;
				this.OnTimesCountsMaxChanged();
			}
		}
		private void SetPlannedTime(double value)
		{
			if (this.plannedTime != value)
			{
				this.plannedTime = value;
				this.OnTimesCountsMaxChanged();
			}
		}
		private void SetCounts(double value)
		{
			if (this.counts != value)
			{
				this.counts = value;
				this.OnTimesCountsMaxChanged();
			}
		}
		private void SetMax(double value)
		{
			if (this.max != value)
			{
				this.max = value;
				this.OnTimesCountsMaxChanged();
			}
		}
		private void OnTimesCountsMaxChanged()
		{
			if (this.TimesCountsMaxChanged != null)
			{
				this.TimesCountsMaxChanged(this, EventArgs.Empty);
			}
		}
		/// <summary>
		/// The sign gives the polarity, with 0 treated as negative. The magnitude is clamped to
		/// 0.98–20. The preamp step is the highest whose threshold does not exceed the gain, and
		/// the DA value is scaled into 19–127. For example, gain 5 gives step 2 (4.8) and daValue
		/// round(5 / 4.72 · 127 / 2.6058) = 52, which reads back as 5.04.
		/// </summary>
		private void SetGain(double gain)
		{
			int polarity = this.polarity;
			int preAmp = this.preAmp;
			int daValue = this.daValue;
			this.polarity = Math.Sign(gain);
			if (this.polarity == 0)
			{
				this.polarity = -1;
			}
			gain = Math.Abs(gain);
			if (gain < 0.98)
			{
				gain = 0.98;
			}
			if (gain > 20.0)
			{
				gain = 20.0;
			}
			this.preAmp = Array.BinarySearch<double>(this.PreAmpCompareGain, gain);
			if (this.preAmp < 0)
			{
				// A miss returns the complement of the insertion index, so subtracting one gives
				// the last threshold below the gain. For example, 20 inserts at 4, which gives
				// step 3. An exact match such as 1.95 is used as is.
				this.preAmp = ~this.preAmp - 1;
			}
			this.daValue = (int)Math.Round(gain / this.PreAmpGain[this.preAmp] * 127.0 / 2.605814814814815);
			if (this.daValue < 19)
			{
				this.daValue = 19;
			}
			if (this.daValue > 127)
			{
				this.daValue = 127;
			}
			// The event fires only when the stored triple changes, not when a different gain
			// quantizes to the same values.
			if (this.polarity != polarity || this.preAmp != preAmp || this.daValue != daValue)
			{
				this.OnGainCoincidenceMinMaxChanged();
			}
		}
		/// <summary>
		/// Clears the point count and bins but keeps the energies, with a non-global event. The
		/// coincidence window is always zeroed through its setters, which can raise
		/// GainCoincidenceMinMaxChanged.
		/// </summary>
		internal void RemoveCalibration()
		{
			if (this.calibrationPoints != 0)
			{
				this.calibrationPoints = 0;
				this.bin1 = (this.bin2 = 0.0);
				this.OnCalibrationChanged(false);
			}
			this.CoincidenceMin = (this.CoincidenceMax = 0.0);
		}
		/// <summary>
		/// Clears all calibration values. With nothing to clear, a global call still raises the
		/// event.
		/// </summary>
		public void ResetCalibration(bool isGlobal)
		{
			if (this.calibrationPoints != 0)
			{
				this.calibrationPoints = 0;
				this.bin1 = (this.bin2 = 0.0);
				this.energy1 = (this.energy2 = 0.0);
				this.OnCalibrationChanged(isGlobal);
				return;
			}
			if (isGlobal)
			{
				this.OnCalibrationChanged(isGlobal);
			}
		}
		/// <summary>
		/// One-point calibration: the second point is zeroed. The event fires on any change, or
		/// always when the call is global.
		/// </summary>
		public void SetCalibration(double b1, double e1, bool isGlobal)
		{
			if (this.calibrationPoints != 1 || this.bin1 != b1 || this.energy1 != e1)
			{
				this.calibrationPoints = 1;
				this.bin1 = b1;
				this.energy1 = e1;
				this.bin2 = 0.0;
				this.energy2 = 0.0;
				this.OnCalibrationChanged(isGlobal);
				return;
			}
			if (isGlobal)
			{
				this.OnCalibrationChanged(isGlobal);
			}
		}
		public void SetCalibration(double b1, double e1, double b2, double e2, bool isGlobal)
		{
			if (this.calibrationPoints != 2 || this.bin1 != b1 || this.energy1 != e1 || this.bin2 != b2 || this.energy2 != e2)
			{
				this.calibrationPoints = 2;
				this.bin1 = b1;
				this.energy1 = e1;
				this.bin2 = b2;
				this.energy2 = e2;
				this.OnCalibrationChanged(isGlobal);
				return;
			}
			if (isGlobal)
			{
				this.OnCalibrationChanged(isGlobal);
			}
		}
		/// <summary>
		/// Compares only the values the current point count uses, copies all five, and raises a
		/// non-global event.
		/// </summary>
		internal void CopyCalibrationFrom(McaSettings settings)
		{
			if (this.calibrationPoints != settings.CalibrationPoints || (this.calibrationPoints >= 1 && (this.bin1 != settings.bin1 || this.energy1 != settings.energy1)) || (this.calibrationPoints == 2 && (this.bin2 != settings.bin2 || this.energy2 != settings.energy2)))
			{
				this.calibrationPoints = settings.calibrationPoints;
				this.bin1 = settings.bin1;
				this.bin2 = settings.bin2;
				this.energy1 = settings.energy1;
				this.energy2 = settings.energy2;
				this.OnCalibrationChanged(false);
			}
		}
		private void OnCalibrationChanged(bool isGlobal)
		{
			if (this.CalibrationChanged != null)
			{
				this.CalibrationChanged(this, new CalibrationChangedEventArgs(this, isGlobal));
			}
		}
		/// <summary>
		/// One point gives a line through the origin: bin 100 at 662 maps channel 200 to 1324. Two
		/// points interpolate linearly: (100, 100) and (300, 500) map channel 200 to 300. With no
		/// calibration, the channel is returned unchanged.
		/// </summary>
		public double GetEnergy(double channel)
		{
			double result;
			switch (this.calibrationPoints)
			{
			case 1:
				result = channel * this.energy1 / this.bin1;
				break;
			case 2:
				result = this.energy1 + (channel - this.bin1) * (this.energy2 - this.energy1) / (this.bin2 - this.bin1);
				break;
			default:
				result = channel;
				break;
			}
			return result;
		}
		/// <summary>
		/// The coincidence limits share the gain change event.
		/// </summary>
		private void SetCoincidenceMin(double value)
		{
			if (this.coincidenceMin != value)
			{
				this.coincidenceMin = value;
				this.OnGainCoincidenceMinMaxChanged();
			}
		}
		private void SetCoincidenceMax(double value)
		{
			if (this.coincidenceMax != value)
			{
				this.coincidenceMax = value;
				this.OnGainCoincidenceMinMaxChanged();
			}
		}
		private void OnGainCoincidenceMinMaxChanged()
		{
			if (this.GainCoincidenceMinMaxChanged != null)
			{
				this.GainCoincidenceMinMaxChanged(this, EventArgs.Empty);
			}
		}
	}
}
