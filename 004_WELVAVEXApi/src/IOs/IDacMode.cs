/*
 * Declares the quantities U, I, P, U2 and I2 and a RangeChanged event. DacInput and DacOutputGain
 * are read-only, so both are set together through SetDacMode.
 */
using System;

namespace WELVAVEX.Api.IOs
{
	public interface IDacMode : IPersistent
	{
		CASSYQuantity U					{ get; }
		CASSYQuantity I					{ get; }
		CASSYQuantity P					{ get; }
		CASSYQuantity U2				{ get; }
		CASSYQuantity I2				{ get; }

		DacInput DacInput				{ get; }
		DacOutputGain DacOutputGain		{ get; }
		void SetDacMode(DacInput dacInput, DacOutputGain dacOutputGain);
		double Gain1					{ get; }

		event EventHandler RangeChanged;
	}
}
