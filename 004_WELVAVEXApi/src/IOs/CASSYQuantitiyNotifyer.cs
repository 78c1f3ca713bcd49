using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace WELVAVEX.Api.IOs
{
	/// <summary>
	/// A CASSYQuantity for bindings: the change events of the quantity come as PropertyChanged
	/// ("Name", "Symbol", "Value", "Range", ...), on the main thread, as the measuring loop reads
	/// values on its own thread.
	/// </summary>
	public class CASSYQuantitiyNotifyer : INotifyPropertyChanged
	{
		readonly CASSYQuantity quantity;

		public CASSYQuantitiyNotifyer(CASSYQuantity quantity) {
			this.quantity = quantity;
			quantity.NameChanged += (s, e) => OnPropertyChanged(nameof(Name));
			quantity.SymbolChanged += (s, e) => OnPropertyChanged(nameof(Symbol));
			quantity.ValueChanged += (s, e) => OnPropertyChanged(nameof(Value), nameof(ValueUnitString), nameof(ValueColor), nameof(Valid));
			quantity.RangeChanged += (s, e) => OnPropertyChanged("Range", nameof(Unit), nameof(ValueUnitString));
			quantity.SelectedChanged += (s, e) => OnPropertyChanged(nameof(Selected), nameof(SelectableInAddition));
			quantity.VisibleChanged += (s, e) => OnPropertyChanged(nameof(Visible));
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public CASSYQuantity Quantity {
			get { return quantity; }
		}

		public string Name {
			get { return quantity.Name; }
		}

		public string Symbol {
			get { return quantity.Symbol; }
		}

		public string Unit {
			get { return quantity.Unit; }
		}

		public double Value {
			get { return quantity.Value; }
		}

		public string ValueUnitString {
			get { return quantity.ValueUnitString; }
		}

		public Xamarin.Forms.Color ValueColor {
			get { return quantity.ValueColor == null ? Xamarin.Forms.Color.Default : quantity.ValueColor.XFColor; }
		}

		/// <summary>
		/// False while the box the quantity belongs to is not on its socket.
		/// </summary>
		public bool Valid {
			get { return quantity.Input.SensorBoxValid; }
		}

		public bool Visible {
			get { return quantity.Visible; }
		}

		public bool Selected {
			get { return quantity.Selected; }
			set { quantity.Selected = value; }
		}

		public bool SelectableInAddition {
			get { return quantity.SelectableInAddition; }
		}

		void OnPropertyChanged(params string[] names) {
			var changed = PropertyChanged;
			if (changed == null) {
				return;
			}
			DeviceExtension.BeginInvokeOnMainThreadIfRequired(() => {
				foreach (var name in names) {
					changed(this, new PropertyChangedEventArgs(name));
				}
			});
		}
	}
}
