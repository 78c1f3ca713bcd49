/*
 * Declares the ExpertModes flag set next to separate boolean expert, screenshot, calculator,
 * diagram and clock settings.
 */
namespace WELVAVEX.Api
{
	public interface IExpertModes
	{
		ExpertModes ExpertModes			{ get; set; }
		bool ExpertMode					{ get; set; }
		bool ScreenshotMode				{ get; set; }
		bool CalculatorMode				{ get; set; }
		bool DiagramMode				{ get; set; }
		bool ClockVisible				{ get; set; }
	}
}
