/*
 * Declares a persistent collision width, setup and completion state.
 */
namespace WELVAVEX.Api.IOs
{
	public interface ICollision : IPersistent
	{
		double CollisionWidth			{ get; set; }
		CollisionSetup CollisionSetup	{ get; set; }
		bool CollisionComplete			{ get; set; }
	}
}
