/*
 * Declares the shared enumerations of the API: product and type codes, DAC settings, measuring
 * ranges, timer, trigger and oscilloscope settings, WiFi, X-ray, function generator and
 * converter-controller states. Most are plain numeric codes. The types marked [Flags] pack bits or
 * bit fields into one value. Several members are aliases, so one number can have more than one
 * name.
 */
using System;
using System.Text;

namespace WELVAVEX.Api
{
	/// <summary>
	/// The values fall into two blocks: 0x1xxx for the CASSY Lab 2.x group and the groups after it,
	/// and 0x2xxx for CASSY Lab (1.x). A member with a 2 suffix sits one above its base, for
	/// example CASSY 0x1000 and CASSY2 0x1001.
	/// </summary>
	public enum Pids
	{
		// CASSY Lab 1.x
		None			= 0x0000,

		// CASSY Lab 2.x
		CASSY			= 0x1000,
		CASSY2			= 0x1001,
		PocketCASSY		= 0x1010,
		PocketCASSY2	= 0x1011,
		PocketBattery	= 0x1012,
		MobileCASSY		= 0x1020,
		MobileCASSY2	= 0x1021,
		MicroCASSYVoltage = 0x1031,
		MicroCASSYCurrent = 0x1032,
		MicroCASSYTime		= 0x1033,
		MicroCASSYTemperature = 0x1035,
		MicroCASSYPH		= 0x1038,
		PowerAnalyserCASSY	= 0x1040,
		ConverterControllerCASSY = 0x1042,
		MachineTestCASSY	= 0x1043,

		// CASSY Com3Lab
		Jwm				= 0x1080,
		DmmP			= 0x1081,
		UmiP			= 0x1090,
		UmiC			= 0x10A0,
		UmiB			= 0x10B0,

		// CASSY X-Ray
		XRay			= 0x1100,
		XRay2			= 0x1101,
		XRayCT			= 0x1110,

		// CASSY Video COM
		VideoCom		= 0x1200,

		// Motor
		Motor			= 0x1210,

		// CASSY Lab (1.x)
		Com3Lab			= 0x2000,
		TelePort		= 0x2010,
		NetworkAnalyser	= 0x2020,
		PowerControl	= 0x2030,
		MachineTest		= 0x2040,
		MostAnalyser	= 0x2050,
		MostAnalyser2	= 0x2051,
		AbsEsp			= 0x2060,
		AutoDatabus		= 0x2070,
		Mct				= 0x2080,
		Hybrid			= 0x2090,
		HeatControl		= 0x20A0,
	}

	/// <summary>
	/// Unknown is -1 and None is 0, so default(CASSYTypes) is None, not Unknown. Com3Lab2 (0x80) is
	/// declared out of numeric order, so declaration order does not follow the values. From 0x100
	/// up, the codes inside a block step by 4, as in 0x100, 0x104, 0x108 and 0x10C.
	/// </summary>
	public enum CASSYTypes
	{
		Unknown					= -1,
		None					= 0x00,
		Sensor					= 0x01,
		Power					= 0x02,
		Sensor2					= 0x03,
		Sensor3					= 0x04,
		Profi					= 0x07,
		Display					= 0x0B,
		Mobile					= 0x0C,
		Pocket					= 0x0D,
		NetAna					= 0x0E,
		MicroVoltage			= 0x10,
		MicroCurrent			= 0x11,
		MicroTemperature		= 0x14,
		MicroPH					= 0x17,
		Mobile2					= 0x1C,
		Pocket2					= 0x1D,
		PocketBattery			= 0x1E,
		WiFiAdapter				= 0x1F,

		Com3Lab2				= 0x80,
		Jwm						= 0x20,
		UmiP					= 0x21,
		UmiC					= 0x22,
		UmiB					= 0x23,
		PowerAnalyser			= 0x28,
		ConverterController		= 0x2A,
		MachineTest				= 0x2B,

		XRay					= 0x30,
		XRay2					= 0x31,

		Ascii					= 0x100,
		Balance					= 0x104,
		Irpd					= 0x108,
		Level					= 0x10C,

		VideoCom				= 0x180,

		Mfa2001					= 0x200,
		RotatingAntennaPlatform	= 0x204,


		TempLogger				= 0x300,
		Photometer6673491		= 0x304,
		Photometer6673493		= 0x308,
		Hygrophil				= 0x30C,
	}

	public enum DacInput
	{
		None					= 0,		// In case of Sensor|None => UserDac
		I						= 1,
		U						= 2,
		P						= 3,
		WaveForm				= 4,
		Test1					= 6,
		Test256					= 7,
		IplusI					= 8,
		IminusI					= 9,
		UplusU					= 10,
		UminusU					= 11,
		II						= 12,
		UU						= 13,
	}

	/// <summary>
	/// The members run from Off 0 to Gain640 15 in increasing gain, so every code fits in four
	/// bits.
	/// </summary>
	public enum DacGain
	{
		Off						= 0,
		Gain1					= 1,
		Gain1_024				= 2,
		Gain2_5					= 3,
		Gain2_56				= 4,
		Gain6_4					= 5,
		Gain10					= 6,
		Gain10_24				= 7,
		Gain25					= 8,
		Gain25_6				= 9,
		Gain64					= 10,
		Gain100					= 11,
		Gain102_4				= 12,
		Gain250					= 13,
		Gain256					= 14,
		Gain640					= 15,
	}

	public enum CASSYStates
	{
		Ok						= 0,
		IdError					= 1,
		RamError				= 2,
		AdError					= 3,
	}

	public enum FirmwareStates
	{
		Ok						= 0,
		Older					= 1,
		Newer					= 2,
		Error					= 3,
	}

	/// <summary>
	/// Most members are whole multi-bit codes, not single bits, so compare them by equality: U10V
	/// (0xC8).HasFlag(U1V 0xC0) is true. Some names share a value, such as Range0 and SD0 or Range4
	/// and PowerAnalyserOffset, and ToString on such a value may return either name.
	/// </summary>
	[Flags]
	public enum CASSYRanges
	{
		Unchanged = 0xFF,
		U250V = 0x89,
		U100V = 0x88,
		U30V = 0xA8,
		U10V = 0xC8,
		U3V = 0xE8,
		U10VB = 0x80,
		U3VB = 0xA0,
		U1V = 0xC0,
		U0V3 = 0xE0,
		U0V1 = 0x8F,
		I3A = 0x90,
		I1A = 0xB0,
		I0A3 = 0xD0,
		I0A1 = 0xF0,
		I0A03 = 0x97,
		IReserved0 = 0x98,
		IReserved1 = 0xB8,
		IReserved2 = 0xD8,
		IReserved3 = 0xF8,
		MiniDin3V3 = 0x430,
		MiniDin3V3Scl0 = 0x438,
		MiniDin3V3Pca9536 = 0x450,
		MiniDin1V65 = 0x498,
		MiniDin1V65Scl0 = 0x4B8,
		MiniDin1V65Pca9536 = 0x4D8,
		MiniDin1V65Pca9536SD1Offset = 0x418,
		MiniDin1V65Pca9536SD3Offset = 0x458,
		Box3V = 0x420,
		Box2V5 = 0x410,
		Box1V = 0x408,
		Box0V3 = 0x428,
		Box0V1 = 0x448,
		Box0V03 = 0x468,
		Box0V01 = 0x440,
		Box0V003 = 0x460,

		None = 0,
		SD0 = 0x01,
		SD1 = 0x02,
		SD2 = 0x04,
		/// <summary>
		/// The SD lines combine into the named values: SD10 = SD1|SD0 = 0x03, SD20 = 0x05, SD21 =
		/// 0x06 and SD210 = SD2|SD1|SD0 = 0x07. SD3 (0x08) is a separate bit.
		/// </summary>
		SD10 = 0x03,
		SD20 = 0x05,
		SD21 = 0x06,
		SD210 = 0x07,
		SD3 = 0x08,
		/// <summary>
		/// Single range bits n = 1 &lt;&lt; n, for boxes that switch one line of the range byte.
		/// </summary>
		Range0 = 0x01,
		Range4 = 0x10,

		TypeK1V = 0x478,
		TypeK0V1 = 0x470,

		Ntc = 0x4F8,
		Gain1 = 0x1F8,
		Phase1 = 0x1D8,
		Ref1 = 0x1B8,
		Tune = 0x198,
		Gain2 = 0x178,
		Phase2 = 0x158,
		Ref2 = 0x138,

		/// <summary>
		/// The Jwm voltage codes are 0x200 to 0x206 and the current codes are 0x210 to 0x216. Each
		/// current code is a voltage code with 0x10 added, for example Jwm50V 0x201 and Jwm2A
		/// 0x211. Jwm250VM adds 0x80 to Jwm250V.
		/// </summary>
		Jwm250VM = 0x280,
		Jwm250V = 0x200,
		Jwm50V = 0x201,
		Jwm5V = 0x202,
		Jwm0V5 = 0x203,
		Jwm0V05 = 0x205,
		Jwm0V005 = 0x206,
		Jwm10A = 0x210,
		Jwm2A = 0x211,
		Jwm0A2 = 0x212,
		Jwm0A02 = 0x213,
		Jwm0A002 = 0x215,
		Jwm0A0002 = 0x216,

		/// <summary>
		/// The power analyser codes start at 0x800, and bits 0xC0 (PowerAnalyserInputMask) choose
		/// the input: A 0x800, B 0x840, C 0x880, D 0x8C0. So (range &amp; 0xC0) == 0x40 picks out
		/// input B. Offset 0x10, DisableOffsetCorrection 0x08 and Polarity 0x04 are single bits
		/// below that field.
		/// </summary>
		PowerAnalyserInputMask = 0xC0,
		PowerAnalyserInputA = 0x800,
		PowerAnalyserInputB = 0x840,
		PowerAnalyserInputC = 0x880,
		PowerAnalyserInputD = 0x8C0,
		PowerAnalyserOffset = 0x10,
		PowerAnalyserDisableOffsetCorrection = 0x08,
		PowerAnalyserPolarity = 0x04,
		PowerAnalyser1000V = 0x820,
		PowerAnalyser100V = 0x821,
		PowerAnalyser25A = 0x801,
		PowerAnalyser2A5 = 0x800,
		PowerAnalyserDac10V = 0x822,
		PowerAnalyserInternalInputA3V3 = 0x900,
		PowerAnalyserInternalInputB3V3 = 0x901,
		PowerAnalyserInternalInputC3V3 = 0x902,
		/// <summary>
		/// The SPI inputs (internal, external, DAC C) share the 3.3 V codes of the internal inputs.
		/// </summary>
		SpiIntern = PowerAnalyserInternalInputA3V3,
		SpiExternDacC = PowerAnalyserInternalInputC3V3,
		/// <summary>
		/// Flags kept above the 16-bit range code: they leave the range block (0xFF00) and the range
		/// byte sent to the device unchanged and are masked out before the range is scaled.
		/// </summary>
		PowerAnalyserOffset2 = 0x10000,
		PowerAnalyserDisableSessionValidation = 0x20000,
		DisableOverrangeProtection = 0x40000,
	}

	/// <summary>
	/// Mask 0x1F is the OR of the five flags, so (value &amp; Mask) drops every other bit.
	/// </summary>
	[Flags]
	public enum ExpertModes
	{
		None				= 0,
		Expert				= 0x01,
		Screenshot			= 0x02,
		DiagramDisable		= 0x04,
		ClockDisable		= 0x08,
		CalculatorDisable	= 0x10,
		Mask				= 0x1F,
	}

	public enum TimerModes
	{
		Off			= 0,
		Counter		= 1,
		Bmw			= 2,
		Recorder	= 3,
		RecorderE	= 4,
		RecorderF	= 5,
		Mca			= 6,
		McaCoincidence = 7,
		RecorderUS	= 8,
		Can			= 9,
		Lin			= 10,
		RotMot		= 11,
		GMCoincidence = 12,
	}

	public enum TimerStates
	{
		Run			= 0,
		EStopped	= 1,
		FStopped	= 2,
		Stopped		= 3,
		Invalid		= 4,
		/// <summary>
		/// Names for state 0: the timer is armed and has not stopped.
		/// </summary>
		Running		= Run,
		Started		= Run,
		Ready		= Run,
	}

	/// <summary>
	/// This enum is not marked [Flags], yet Both (3) equals Rising|Falling (1|2).
	/// </summary>
	public enum TimerEdges
	{
		Off			= 0,
		Rising		= 1,
		Falling		= 2,
		Both		= 3,
	}

	[Flags]
	public enum HstgBits
	{
		None			= 0x00,
		HS0				= 0x01,
		HS1				= 0x02,
		HS2				= 0x04,
		TG				= 0x08,
		All				= 0x0F,
	}

	/// <summary>
	/// Bit 0 is the edge bit (EdgeMask). Bits 1 to 4 (InputMask 0x1E) hold the source, and every
	/// source value is even, so it never touches the edge bit. Example: InputA|Rising = 0x019, and
	/// 0x019 &amp; InputMask = 0x018 gives back InputA. The values 0x020, 0x040 and 0x080 each
	/// carry several names.
	/// </summary>
	[Flags]
	public enum TriggerBits
	{
		None			= 0x000,
		Rising			= 0x001,
		EdgeMask		= 0x001,

		FA				= 0x002,
		FB				= 0x004,
		TG				= 0x006,
		SensorA			= 0x008,
		SensorB			= 0x00A,
		EA				= 0x00C,
		EB				= 0x00E,
		PowerAnalyserTrigger	= 0x010,
		InputA			= 0x018,
		InputB			= 0x01A,
		InputMask		= 0x01E,

		SetTG2			= 0x020,
		/// <summary>
		/// SetTG (0x030) is SetTG2 (0x020) plus the 0x010 bit of PowerAnalyserTrigger, so a
		/// HasFlag(SetTG2) test is true for both.
		/// </summary>
		SetTG			= 0x030,

		TrigAsSensor	= 0x040,
		SetRelay = 0x040,
		SetSource		= 0x080,
		UipScope		= 0x0080,
		DacScope		= 0x0080,

		/// <summary>
		/// Power analyser: 4*AB selects the input, 0x10 triggers on its analog signal and 0x20 puts
		/// it into the fast oscilloscope.
		/// </summary>
		AnalogTriggerChannel1	= PowerAnalyserTrigger,
		FastOscilloscopeChannel1	= 0x020,
	}

	/// <summary>
	/// All (15) is InputA|InputB|SensorA|SensorB. U1 and I1 reuse the values 1 and 2; shifted by
	/// 2*AB with ab = 1, they become 4 and 8, the same bits as SensorA and SensorB.
	/// </summary>
	[Flags]
	public enum OscilloscopeChannels
	{
		None = 0,
		InputA = 1,
		InputB = 2,
		SensorA = 4,
		SensorB = 8,
		All = 15,
		/// <summary>
		/// Power analyser: two bits per input, U1 and I1 for input A, shifted by 2*AB.
		/// </summary>
		U1 = 1,
		I1 = 2,
	}

	/// <summary>
	/// What the inputs of a CASSYIOs are doing: not recording (Off), recording at the regular
	/// measuring interval, or recording in the slow or fast oscilloscope.
	/// </summary>
	public enum OscilloscopeMode
	{
		Off				= 0,
		Regulated		= 1,
		SlowOscilloscope	= 2,
		FastOscilloscope	= 3,
	}

	public enum OscilloscopeStates
	{
		Run				= 0,
		TriggerWaiting	= 1,
		Stopped			= 2,
		ThreadStopped	= 3,
		Complete		= 4,
	}

	public enum Watchdog
	{
		Off				= 0,
		On				= 1,
		SelfTest		= 2,
	}

	/// <summary>
	/// Mask keeps the low 30 bits and Actor is bit 30, so 0x40000005 &amp; Mask is 5 whether or not
	/// Actor is set. Bit 31 belongs to neither.
	/// </summary>
	[Flags]
	public enum SensorMTypes
	{
		Mask			= 0x3FFFFFFF,
		Actor			= 0x40000000,
	}

	/// <summary>
	/// Each volatile and persistent pair differs only in bit 0: 4 and 5, 10 and 11, 14 and 15.
	/// </summary>
	public enum SerialMode
	{
		None							= 0,
		Pca9536							= 1,
		Mcp4725VolatileWithPca9536Bit3	= 3,
		Mcp4725Volatile					= 4,
		Mcp4725Persistent				= 5,
		Spi8Bits						= 8,
		AD5142A							= 9,
		uVOffsetIVolatile				= 10,
		uVOffsetIPersistent				= 11,
		uVOffsetUVolatile				= 14,
		uVOffsetUPersistent				= 15,
		Spi16Bits						= 16,
	}

	internal enum Sockets
	{
		Red4mm		= 0,
		Blue4mm		= 1,
		Red3mm		= 2,
		Blue3mm		= 3,
		Red2mm		= 4,
		Blue2mm		= 5,
		Din			= 6,
		DriveBrake	= 7,
		GM			= 8,
		PH			= 9,
		Bnc			= 10,
		RedTypeK	= 11,
		YellowTypeK	= 12,
	}

	/// <summary>
	/// None is -1, so default(CalibrationType) is Lux (0), not None.
	/// </summary>
	internal enum CalibrationType
	{
		None		= -1,
		Lux			= 0,
		IR			= 1,
		UVA			= 2,
		UVB			= 3,
		UVC			= 4,
		pHFactor	= 9,
		pHOffset	= 10,
		LF1			= 11,
		LF2			= 12,
		O2Factor	= 13,
		O2Offset	= 14,
	}

	public enum ReactionStates
	{
		TimeValid		= 0,
		HandWaiting		= 1,
		FootWaiting		= 2,
		HandRedSignal	= 3,
		HandGreenSignal	= 4,
		HandYellowSignal= 5,
		FootSignal		= 6,
	}

	internal enum SymbolStyle
	{
		Left			= 0,
		Right			= 1,
		Top				= 2,
	}

	public enum Connection
	{
		Serial			= 0,
		Usb				= 1,
		Bluetooth		= 2,
		Lan				= 3,
	}

	public enum WiFiMode
	{
		Off				= 0,
		AP				= 1,
		Sta				= 2,
		Wps				= 3,
		Ota				= 4,
	}

	public enum WiFiBatchStatus
	{
		None			= 0,
		Starting		= 1,
		Running			= 2,
		Error			= 3,
		OK				= 4,
		OtaRequested	= 5,
		OtaError		= 6,
		OtaFactoryReset = 7,
		OtaOK			= 8,
	}

	/// <summary>
	/// The members have no explicit values, so they are DeviceArrival 0, DeviceRemoveComplete 1 and
	/// Other 2, and the default is DeviceArrival.
	/// </summary>
	public enum DeviceChangedType
	{
		DeviceArrival,
		DeviceRemoveComplete,
		Other,
	}

	/// <summary>
	/// GoniometerModes (0x07) covers the three goniometer bits. SaveZero (0xFFFF) sets all 16 low
	/// bits, so HasFlag on it is true for every member except Unset.
	/// </summary>
	[Flags]
	public enum XRayModes
	{
		None			= 0x0000,
		Sensor			= 0x0001,
		Target			= 0x0002,
		Coupled			= 0x0004,
		GoniometerModes	= Sensor|Target|Coupled,
		Zero			= 0x0008,
		Replay			= 0x0010,
		Scan			= 0x0020,
		Speaker			= 0x0040,
		HV				= 0x0080,
		StepperRunning	= 0x4000,
		HoldHV			= 0x8000,
		SaveZero		= 0xFFFF,
		/// <summary>
		/// No mode given. It lies outside the 16 bits that are sent, so it is never written.
		/// </summary>
		Unset			= 0x10000,
	}

    /// <summary>
    /// Complete (3) is UserWaveform|Init, so HasFlag(Init) is true for both Init and Complete.
    /// </summary>
    [Flags]
    public enum FunctionGeneratorInitStates
    {
        None = 0,
        UserWaveform = 1,
        Init = 2,
        Complete = 3,
    }

    public enum FunctionGeneratorStates
    {
        Run = 0,
        Stopped = 1,
        Invalid = 2,
    }

    public enum Waveforms
    {
        DC = 0,
        Sin = 1,
        SqrSym = 2,
        SqrAsym = 3,
        TriSym = 4,
        TriAsym = 5,
        User = 6,
        Invalid = 7,
	}

	public enum LedScheme
	{
		Off				= 0,
		Green			= 1,
		RedGreen		= 2,
		RedYellowGreen	= 3,
		YellowGreen		= 4,
		Yellow			= 5,
		Missing			= 255,		// no interface!
	}

	public enum CcMotorCommutation
	{
		None			= 0,
		Block			= 1,
		Sine			= 2,
		Digital			= 3,
	}

	public enum CcTachoInputSource
	{
		Digital			= 0,
		AnalogE2		= 1,
		Block			= 2,		// Internal
		Sine			= 3,		// Internal
	}

	public enum CcValueInputSource
	{
		Internal		= 0,
		Function		= 1,
		FactorUf		= 2,
		AnalogE1		= 3,
		AnalogE2		= 4,
	}

	public enum CcModulationMethod
	{
		Block			= 0,
		Sine			= 1,
		SineWith3rd		= 2,
		Trapezoidal		= 3,
		Av60			= 4,
	}

	public enum CcGeneratedFunctionType
	{
		Ramp			= 0,
		Sine			= 1,
		Rectangle		= 2,
		Step			= 3,
	}

	public enum CcClearance
	{
		Reset			= 0,
		Waiting			= 1,
		Approved		= 2,
		Active			= 3,
		/// <summary>
		/// No clearance, the same as Reset.
		/// </summary>
		NONE			= Reset,
	}

	public enum CcFunction
	{
		FunctionGenerator	= 0,
		FrequencyConverter	= 1,
		SpeedControl		= 2,
		PositionControl		= 3,
		PowerAnalyser		= 4,
		Test				= 255,
	}

	/// <summary>
	/// The codes split at 128: WaitingClearance, Approved and Active are 0 to 2, and every other
	/// code is 128 or more, so a test for &gt;= 128 separates the two groups.
	/// </summary>
	public enum CcStatus
	{
		WaitingClearance	= 0,
		Approved			= 1,
		Active				= 2,
		TMov				= 128,
		IErr				= 129,
		NoPowerConverter	= 130,
		Inhibit				= 131,
		NoDigIn1			= 132,
		NoDigIn2			= 133,
		NoDigIn3			= 134,
		CommutationSelected	= 135,
		DcSelected			= 136,
		AdcError			= 137,
		UnknownError		= 255,
	}
}
