/*
 * Holds a column width of fifteen half default label font sizes.
 */
using Xamarin.Forms;

namespace PelvoTia
{
	public class NativeValuesCell : ViewCell
	{
		public static readonly double LabelWidth = Device.GetNamedSize(NamedSize.Default, typeof(Label)) / 2f * 15;
	}
}
