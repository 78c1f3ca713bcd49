namespace WELVAVEX.Api.IOs
{
	/// <summary>
	/// Placeholder waveform parser, the IWaveformParser counterpart of NullParser: the formula is
	/// stored but not evaluated, and the samples are those last given to SetWaveform.
	/// </summary>
	internal class NullWaveformParser : NullParser, IWaveformParser
	{
		private double[] values = new double[0];

		public int Length
		{
			get { return values.Length; }
		}

		/// <summary>
		/// A new waveform counts as a parsed formula, so listeners send it on.
		/// </summary>
		public void SetWaveform(double[] values)
		{
			this.values = values;
			OnFormulaParsed();
		}

		public double GetValue(int index)
		{
			return values[index];
		}
	}
}
