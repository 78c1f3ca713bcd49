using System;

namespace WELVAVEX.Api.IOs
{
	/// <summary>
	/// Quantity of a known input class. Input gives the box with its own type, so a quantity reaches
	/// the other quantities and settings of its box without a cast.
	/// </summary>
	public abstract class CASSYQuantity<TInputClass> : CASSYQuantity where TInputClass : CASSYIO
	{
		protected CASSYQuantity(TInputClass input, String name, String symbol): this(input, name, symbol, "") {
		}

		protected CASSYQuantity(TInputClass input, String name, String symbol, String comment): base(input, name, symbol, comment) {
		}

		public new TInputClass Input {
			get {
				return (TInputClass)base.Input;
			}
		}
	}
}
