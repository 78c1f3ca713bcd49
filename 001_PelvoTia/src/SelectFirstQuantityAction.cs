/*
 * When fired, selects the first item of the first group in Model.Inputs.Cassyios, but only if no
 * item in any group is selected yet.
 */
using System.Linq;
using Xamarin.Forms;
namespace PelvoTia
{
	public class SelectFirstQuantityAction : TriggerAction<VisualElement>
	{
		public ViewModel Model
		{
			get;
			set;
		}

		protected override void Invoke(VisualElement visual)
		{
			if (Model != null && Model.Inputs != null && Model.Inputs.Cassyios.Any() && Model.Inputs.Cassyios.All(c => c.All(q => !q.Selected)))
			{
				Model.Inputs.Cassyios[0][0].Selected = true;
			}
		}
	}
}
