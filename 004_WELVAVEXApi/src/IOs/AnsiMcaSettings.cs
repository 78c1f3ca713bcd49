/*
 * Builds MCA run settings from one parameter line read through an AnsiStreamReader, then takes the
 * following line as the run comment. Second-detector values (McaMode2, Gain2, the second
 * coincidence window) and the timestamp are kept here, and everything else goes into the
 * McaSettings base.
 */
using System;
using System.IO;

namespace WELVAVEX.Api.IOs
{
	public class AnsiMcaSettings : McaSettings
	{
		private int ab;
		private double gain2;
		private McaMode mcaMode2;
		private double coincidenceMin2;
		private double coincidenceMax2;
		private DateTime dateTime;
		private string comment;
		public int AB
		{
			get
			{
				return this.ab;
			}
		}
		public McaMode McaMode2
		{
			get
			{
				return this.mcaMode2;
			}
		}
		public double Gain2
		{
			get
			{
				return this.gain2;
			}
		}
		public double CoincidenceMin2
		{
			get
			{
				return this.coincidenceMin2;
			}
		}
		public double CoincidenceMax2
		{
			get
			{
				return this.coincidenceMax2;
			}
		}
		public DateTime DateTime
		{
			get
			{
				return this.dateTime;
			}
		}
		public string Comment
		{
			get
			{
				return this.comment;
			}
		}
		/// <summary>
		/// Every field is peeked by its parameter index on the current line, so all peeks must come
		/// before the ReadLine calls that move the reader on.
		/// </summary>
		public AnsiMcaSettings(AnsiStreamReader reader, int ab, int runIndex)
		{
			this.ab = ab;
			base.RunIndex = runIndex;
			// Coincidence and AntiCoincidence are kept in McaMode2, and the base mode becomes
			// MultiChannel. For example, a Coincidence value gives McaMode MultiChannel and
			// McaMode2 Coincidence. Any other value except SingleChannel also maps to
			// MultiChannel, and McaMode2 keeps its default.
			McaMode mcaMode = (McaMode)reader.PeekParameterAsInt(8);
			switch (mcaMode)
			{
			case McaMode.Coincidence:
				this.mcaMode2 = McaMode.Coincidence;
				this.McaMode = McaMode.MultiChannel;
				break;
			case McaMode.AntiCoincidence:
				this.mcaMode2 = McaMode.AntiCoincidence;
				this.McaMode = McaMode.MultiChannel;
				break;
			case McaMode.SingleChannel:
				this.McaMode = McaMode.SingleChannel;
				break;
			default:
				this.McaMode = McaMode.MultiChannel;
				break;
			}
			// ChannelCount goes through the rescaling setter, but bins are still zero here and are
			// assigned afterwards, so the file's bin values are not scaled.
			base.ChannelCount = reader.PeekParameterAsInt(18);
			base.CalibrationPoints = reader.PeekParameterAsInt(3);
			base.Bin1 = reader.PeekParameterAsDouble(4);
			base.Energy1 = reader.PeekParameterAsDouble(5);
			base.Bin2 = reader.PeekParameterAsDouble(6);
			base.Energy2 = reader.PeekParameterAsDouble(7);
			base.ElapsedTime = reader.PeekParameterAsDouble(11);
			base.PlannedTime = reader.PeekParameterAsDouble(12);
			// Gain passes through SetGain and is clamped and quantized; gain2 is stored exactly as
			// read.
			base.Gain = reader.PeekParameterAsDouble(14);
			this.gain2 = reader.PeekParameterAsDouble(15);
			this.coincidenceMin2 = reader.PeekParameterAsDouble(16);
			this.coincidenceMax2 = reader.PeekParameterAsDouble(17);
			this.dateTime = this.DateTime.FromOADate(reader.PeekParameterAsDouble(19));
			// The first ReadLine consumes the parameter line that was only peeked.
			reader.ReadLine();
			this.comment = reader.ReadLine();
		}
	}
}
