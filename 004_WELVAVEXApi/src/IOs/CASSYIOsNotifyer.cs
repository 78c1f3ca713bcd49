using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace WELVAVEX.Api.IOs
{
	/// <summary>
	/// A CASSYIOs for bindings: its added and removed IOs come as CollectionChanged (Add, Remove; a
	/// clear as Remove of all the IOs it held), on the thread that changed the list.
	/// </summary>
	public class CASSYIOsNotifyer : IEnumerable<CASSYIO>, INotifyCollectionChanged
	{
		readonly CASSYIOs cassyios;
		// The IOs the list holds, since a clear names none.
		readonly List<CASSYIO> ios;

		public CASSYIOsNotifyer(CASSYIOs cassyios) {
			this.cassyios = cassyios;
			ios = new List<CASSYIO>(cassyios);
			cassyios.ItemAdded += (s, e) => {
				ios.Add(e.Item);
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, e.Item, e.Index));
			};
			cassyios.ItemRemoved += (s, e) => {
				ios.Remove(e.Item);
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, e.Item, e.Index));
			};
			cassyios.CollectionCleared += (s, e) => {
				var cleared = new List<CASSYIO>(ios);
				ios.Clear();
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, cleared));
			};
		}

		public CASSYIOs Cassyios {
			get { return cassyios; }
		}

		public event NotifyCollectionChangedEventHandler CollectionChanged;

		/// <summary>
		/// Raised when a quantity of one of the IOs is selected or deselected.
		/// </summary>
		public event EventHandler QuantitySelected {
			add { cassyios.QuantitySelected += value; }
			remove { cassyios.QuantitySelected -= value; }
		}

		public IEnumerator<CASSYIO> GetEnumerator() {
			return cassyios.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		void OnCollectionChanged(NotifyCollectionChangedEventArgs e) {
			CollectionChanged?.Invoke(this, e);
		}
	}
}
