using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace WELVAVEX.Api.IOs
{
	/// <summary>
	/// A CASSYIOs for bindings: its added, removed and cleared IOs come as CollectionChanged (Add,
	/// Remove, Reset), on the thread that changed the list.
	/// </summary>
	public class CASSYIOsNotifyer : IEnumerable<CASSYIO>, INotifyCollectionChanged
	{
		readonly CASSYIOs cassyios;

		public CASSYIOsNotifyer(CASSYIOs cassyios) {
			this.cassyios = cassyios;
			cassyios.ItemAdded += (s, e) => OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, e.Item, e.Index));
			cassyios.ItemRemoved += (s, e) => OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, e.Item, e.Index));
			cassyios.CollectionCleared += (s, e) => OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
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
