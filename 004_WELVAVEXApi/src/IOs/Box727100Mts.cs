/*
 * Power-analyser box on a machine-test device. Initialising its input range also switches the
 * device to the power-analyser function, and it lists the other measuring boxes on the same device
 * that are active alongside it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
	internal class Box727100Mts : Box727100, IConcurrentIOs
	{
		#region properties

		public ReadOnlyCollection<CASSYIO> ConcurrentIOs
		{
			get { return GetConcurrentIOs(); }
		}

		#endregion

		public Box727100Mts(CASSY cassy, int ab)
			: base(cassy, ab)
		{
		}

		protected override void InitInputRange()
		{
			base.InitInputRange();

			// Any exception from the cast or the function write is ignored, so the base range
			// setup still stands.
			try { ((MachineTestCASSY)this.CASSY).Function = MtsFunction.PowerAnalyser; }
			catch { }
		}

		private ReadOnlyCollection<CASSYIO> GetConcurrentIOs()
		{
			List<CASSYIO> ios = new List<CASSYIO>();

			// Without a device collection the result is an empty list.
			if (this.CASSY.CASSYs != null)
			{
				foreach (CASSYIO item in this.CASSY.CASSYs.CASSYIOs)
				{
					// Kept only if it is another box on this same device with at least one
					// selected quantity, and is a Box7731900 but not the pendulum variant.
					if (item != this && item.CASSY == this.CASSY && item.SelectedQuantities.Count > 0 && item is Box7731900 && !(item is Box7731900Pendulum))
					{
						ios.Add(item);
					}
				}
			}

			return new ReadOnlyCollection<CASSYIO>(ios);
		}
	}
}
