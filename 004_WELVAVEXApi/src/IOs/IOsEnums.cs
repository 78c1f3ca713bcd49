namespace WELVAVEX.Api.IOs
{
	public enum AnodeType
	{
		Fe				= 0,
		Cu				= 1,
		Mo				= 2,
		Ag				= 3,
		W				= 4,
		Au				= 5,
	}

	public enum Calibration
	{
		None			= 0,
		On				= 1,
		Off				= 2,
		/// <summary>
		/// Only the factor and offset of the measurement are set, no sensor calibration.
		/// </summary>
		MeasuringOnly	= 3,
		/// <summary>
		/// Calibration as the box was delivered (Original) or as the user set it.
		/// </summary>
		Factory			= 4,
		Original		= Factory,
		User			= 5,
	}

	public enum CalibrationValueType
	{
		None			= 0,
		Offset			= 1,
		Factor			= 2,
	}

	public enum CanLinDisplay
	{
		Raw				= 0,
		Bin				= 1,
		Hex				= 2,
	}

	/// <summary>
	/// Numbered independently of CcStatus: IErr is 3 here but 129 there. Map between them by name,
	/// not by cast.
	/// </summary>
	public enum CcError
	{
		None				= 0,
		NoClearance			= 1,
		NotActive			= 2,
		IErr				= 3,
		OverTemperature		= 4,
		NoPowerConverter	= 5,
		Inhibit				= 6,
		NoDigIn1			= 7,
		NoDigIn2			= 8,
		NoDigIn3			= 9,
		CommutationSelected	= 10,
		DcSelected			= 11,
		AdcError			= 12,
		UnknownError		= 13,
	}

	public enum CollisionSetup
	{
		BothOutside		= 0,
		LeftInBetween	= 1,
		RightInBetween	= 2,
		/// <summary>
		/// BothInBetween (3) equals LeftInBetween|RightInBetween, though the enum is not [Flags].
		/// </summary>
		BothInBetween	= 3,
	}

	/// <summary>
	/// Gain10 is 1 here but 6 in DacGain, so the two enums are not interchangeable.
	/// </summary>
	public enum DacOutputGain
	{
		Gain1			= 0,
		Gain10			= 1,
		Gain100			= 2,
	}

	public enum DefaultAxisMode
	{
		Index			= 0,
		Time			= 1,
		Quantity		= 2,
	}

	public enum Ears
	{
		None			= 0,
		Left			= 1,
		Right			= 2,
		/// <summary>
		/// Both (3) equals Left|Right numerically, without a [Flags] attribute.
		/// </summary>
		Both			= 3,
	}
}
