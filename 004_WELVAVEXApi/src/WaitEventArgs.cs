/*
 * Event arguments carrying a single Abort flag that handlers can read or set.
 */
using System;

namespace WELVAVEX.Api
{
	public class WaitEventArgs : EventArgs
	{
		private bool abort;

		public bool Abort
		{
			get
			{
				return abort;
			}
			set
			{
				abort = value;
			}
		}
	}
}
