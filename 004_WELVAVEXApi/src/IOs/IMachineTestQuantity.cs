namespace WELVAVEX.Api.IOs
{
	/// <summary>
	/// Marks the settings of a machine test input, such as IMtsMechanic and IMtsGeneratorControl.
	/// </summary>
	public interface IMachineTestQuantity
	{
	}
}
