namespace WELVAVEX.Api.IOs
{
	// Boxes of older CASSY generations. They are no longer built and are compatible with no CASSY;
	// their types stay so that the boxes that replace them can take over their settings in
	// ConvertFrom. A quantity that the old box did not carry is null.

	public class Box524438 : CASSYIO
	{
		public Box524438(CASSY cassy, int ab) : base(cassy, ab, 524438) { }
		public CASSYQuantity QuantityU { get; protected set; }
	}

	public class Box524016AnalogIn : CASSYIO
	{
		public Box524016AnalogIn(CASSY cassy, int ab) : base(cassy, ab, 524016) { }
		public CASSYQuantity QuantityUA { get; protected set; }
		public CASSYQuantity QuantityUB { get; protected set; }
		public CASSYQuantity QuantityCosPhi { get; protected set; }
	}

	public class Box524016AnalogOut : CASSYIO
	{
		public Box524016AnalogOut(CASSY cassy, int ab) : base(cassy, ab, 524016) { }
		public CASSYQuantity QuantityUX { get; protected set; }
	}

	public class Box524436 : CASSYIO
	{
		public Box524436(CASSY cassy, int ab) : base(cassy, ab, 524436) { }
		public CASSYQuantity QuantityBA { get; protected set; }
		public CASSYQuantity QuantityBT { get; protected set; }
	}

	public class Box524434 : CASSYIO
	{
		public Box524434(CASSY cassy, int ab) : base(cassy, ab, 524434) { }
		public CASSYQuantity QuantityF { get; protected set; }
	}

	public class Box5240491_0 : CASSYIO
	{
		public Box5240491_0(CASSY cassy, int ab) : base(cassy, ab, 5240491) { }
		public CASSYQuantity QuantityL { get; protected set; }
		public CASSYQuantity QuantityU { get; protected set; }
	}

	public class Box524031 : CASSYIO
	{
		public Box524031(CASSY cassy, int ab) : base(cassy, ab, 524031) { }
		public CASSYQuantity QuantityS { get; protected set; }
	}
}
