/*
 * Combines IQuantity, IText and ISelectedTreeNode with a CASSYIO Input and events for selection
 * and global calibration changes.
 */
using WELVAVEX.Components;

namespace WELVAVEX.Api.IOs
{
	public interface ICASSYQuantity : IQuantity, IText, ISelectedTreeNode
	{
		CASSYIO Input					{ get; }

		event System.EventHandler SelectedChanged;
		event System.EventHandler GlobalCalibrationChanged;
	}
}
