using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
	/// <summary>
	/// Relay output O (AB 4) of the power analyser.
	/// </summary>
	public class Relay727100 : CASSYIO
	{
		public CASSYQuantity QuantityR { get; private set; }

		public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
		{
			get
			{
				return GetCASSYTypesCollection(CASSYTypes.PowerAnalyser, CASSYTypes.MachineTest);
			}
		}

		public Relay727100(CASSY cassy)
			: base(cassy, 4, 0)
		{
			QuantityR = new R727100(this);
			AddConfiguration(QuantityR);
		}

		/// <summary>
		/// Called whenever the selected relay quantity initialises its range.
		/// </summary>
		protected virtual void InitInputRange()
		{
		}

		private class R727100 : RelaySource.Relay
		{
			public R727100(Relay727100 output)
				: base(output)
			{
			}

			internal override void InitRange()
			{
				base.InitRange();
				if (Selected)
				{
					((Relay727100)Input).InitInputRange();
				}
			}
		}
	}
}
