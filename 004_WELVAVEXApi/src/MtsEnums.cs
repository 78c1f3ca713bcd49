/*
 * Declares the Mts enumerations: the selected function, clearance levels, status codes, function
 * states, and the modes of the motor, generator, load simulation, mechanic and switch-output
 * settings.
 */
namespace WELVAVEX.Api
{
	public enum MtsFunction
	{
		MotorTest			= 0,
		GeneratorTest		= 1,
		LoadSimulation		= 2,
		GeneratorControl	= 3,
		Mechanic			= 4,
		PowerAnalyser		= 5,
		Test				= 6,
	}

	public enum MtsClearance
	{
		Reset				= 0,
		WaitingClearance	= 1,
		Clearance			= 2,
		Running				= 3,
		Synchronized		= 4,
		/// <summary>
		/// Waiting for clearance is the last level without clearance; Clearance and above are
		/// greater than Ok.
		/// </summary>
		Ok					= WaitingClearance,
	}

	/// <summary>
	/// There is no 0 member, so default(MtsStatus) has no name. WaitingClearance, Clearance,
	/// Running and Synchronized have the same numbers, 1 to 4, as in MtsClearance, and every other
	/// code is 10 or more.
	/// </summary>
	public enum MtsStatus
	{
		WaitingClearance	= 1,
		Clearance			= 2,
		Running				= 3,
		Synchronized		= 4,
		NoDigin3			= 10,
		IErr				= 11,
		TMov				= 12,
		NoCover				= 13,
		TempDut				= 14,
		TorqueProtection	= 15,
		TRov				= 16,
	}

	/// <summary>
	/// Mask 0x0F holds the state number 0 to 6 and LastValue 0x80 is a separate bit. So (value
	/// &amp; Mask) == RampToStep holds for 0x83 as well as for 3.
	/// </summary>
	public enum MtsFunctionState
	{
		Manual				= 0,
		RampToStart			= 1,
		RampToStop			= 2,
		RampToStep			= 3,
		WaitInStep			= 4,
		WaitReadout			= 5,
		WaitAtStart			= 6,
		Mask				= 0x0F,
		LastValue			= 0x80,
	}

	public enum MtsMotorTestMode
	{
		ManualRpm				= 0,
		AutomaticRpm			= 1,
		ManualTorque			= 2,
		AutomaticTorque			= 3,
		AutomaticTorqueStepsDIN	= 4,
		AutomaticTorqueStepsLD	= 5,
	}

	public enum MtsMotorTestRampType
	{
		RampDown				= 0,
		RampUp					= 1,
	}

	public enum MtsGeneratorTestExcitation
	{
		Off						= 0,
		Manual					= 1,
		Ramp					= 2,
	}

	public enum MtsLoadSimulationMode
	{
		RpmMode					= 0,
		TimeMode				= 1,		// Rpm(t[s])
	}

	public enum MtsLoadSimulationType
	{
		Startup					= 0,
		Running					= 1,
	}

	public enum MtsMechanicMode
	{
		Static					= 0,
		Dynamic					= 1,
	}

	public enum MtsSwitchOutputMode
	{
		None					= 0,
		Rpm						= 1,
		Current					= 2,
	}
}
