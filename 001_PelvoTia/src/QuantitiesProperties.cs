/*
 * Keeps a two-level store of named, observable values for each CASSYQuantity and creates entries
 * on demand. The indexer adds an unknown quantity through Add, which raises CollectionChanged,
 * then quietly creates a missing property name. Each QuantityProperty raises PropertyChanged when
 * Value is set, and OfType can give an empty value a default.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

using WELVAVEX.Api;
using WELVAVEX.Api.IOs;

using System.ComponentModel;

namespace PelvoTia
{
	public class QuantitiesProperties : INotifyCollectionChanged
	{
		Dictionary<CASSYQuantity, Dictionary<string, QuantityProperty>> dictDict = new Dictionary<CASSYQuantity, Dictionary<string, QuantityProperty>>();

		public event NotifyCollectionChangedEventHandler CollectionChanged;

		public QuantityProperty this[CASSYQuantity quantity, string propertyName]
		{
			get
			{
				// A plain read of an unknown quantity registers it, so reading alone can raise an
				// Add collection event.
				if(!dictDict.ContainsKey(quantity))
				{
					Add(quantity);
				}

				if(!dictDict[quantity].ContainsKey(propertyName))
				{
					// New property names raise no collection event.
					dictDict[quantity].Add(propertyName, new QuantityProperty());
				}

				return dictDict[quantity][propertyName];
			}
		}

		public class QuantityProperty : INotifyPropertyChanged
		{
			object value;

			public object Value
			{
				get
				{
					return value;
				}

				set
				{
					this.value = value;
					RaisePropertyChanged("Value");
				}
			}

			public QuantityProperty OfType<T>()
			{
				// The default is set only while value is null and T is not Nullable<>. A value
				// type gets its zero value, and a reference type needs a parameterless
				// constructor. The field is written directly, so no PropertyChanged is raised.
				if (value == null && Nullable.GetUnderlyingType(typeof(T)) == null && (typeof(T).IsValueType || typeof(T).GetConstructor(Type.EmptyTypes) != null))
				{
					value = System.Activator.CreateInstance(typeof(T));
				}
					
				return this;
			}
				
			public event PropertyChangedEventHandler PropertyChanged;

			public void RaisePropertyChanged(string propertyName)
			{
				PropertyChangedEventHandler handler = PropertyChanged;

				if (handler != null)
				{
					handler(this, new PropertyChangedEventArgs(propertyName));
				}
			}
		}

		public bool Add(CASSYQuantity quantity)
		{
			// A duplicate returns false and raises no event.
			if(dictDict.ContainsKey(quantity))
			{
				return false;
			}

			dictDict.Add(quantity, new Dictionary<string, QuantityProperty>());

			var handler = CollectionChanged;
			if (handler != null)
			{
				handler(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, quantity));
			}

			return true;
		}

		public void Remove(CASSYQuantity quantity)
		{
			// The Remove event is raised even when the quantity was not present.
			dictDict.Remove(quantity);

			var handler = CollectionChanged;
			if (handler != null)
			{
				handler(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, quantity));
			}
		}
	}
}
