/*
 * Carries the McaSettings whose calibration changed and whether the change was global. The
 * parameterless constructor leaves Settings null and Global false.
 */
using System;

namespace WELVAVEX.Api.IOs
{
	public class CalibrationChangedEventArgs : EventArgs
	{
		private McaSettings settings;
		private bool global;
		public McaSettings Settings
		{
			get
			{
				return this.settings;
			}
		}
		public bool Global
		{
			get
			{
				return this.global;
			}
		}
		public CalibrationChangedEventArgs()
		{
		}
		public CalibrationChangedEventArgs(McaSettings settings, bool global)
		{
			this.settings = settings;
			this.global = global;
		}
	}
}
