/*
 * Builds a settings panel for one CASSYQuantity, rebuilding its stack of views each time the
 * bindable Quantity property changes. If the quantity belongs to one of its input's sensor
 * quantity lists, a cell for that list comes first. Then, for each listed interface the quantity
 * implements, the setting view type found by reflection for that interface is created and given
 * the quantity. A value-editing cell bound to a new notifier comes last, unless the quantity is an
 * IDacMode or IThresholds quantity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using WELVAVEX.Api.IOs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelvoTia
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class QuantitySettings : ContentView
	{
		/// <summary>
		/// Every change, including to null, goes through OnQuantityChanged, which rebuilds the
		/// whole panel.
		/// </summary>
		public static readonly BindableProperty QuantityProperty =
			BindableProperty.Create("Quantity", typeof(CASSYQuantity), typeof(QuantitySettings), default(CASSYQuantity),
				propertyChanged: (bindable, oldValue, newValue) => ((QuantitySettings)bindable).OnQuantityChanged((CASSYQuantity)oldValue, (CASSYQuantity)newValue));

		/// <summary>
		/// Callers can only read the notifier; the private setter assigns it through this key.
		/// </summary>
		public static readonly BindablePropertyKey QuantityNotifyerPropertyKey =
			BindableProperty.CreateReadOnly("QuantityNotifyer", typeof(CASSYQuantitiyNotifyer), typeof(QuantitySettings), default(CASSYQuantitiyNotifyer));
		public static readonly BindableProperty QuantityNotifyerProperty = QuantityNotifyerPropertyKey.BindableProperty;

		/// <summary>
		/// Setting view types in the assembly that holds QuantitiesSettings: those implementing
		/// IQuantitySetting with a generic base type, whose first type argument is the interface
		/// the view handles.
		/// </summary>
		private static readonly IEnumerable<TypeInfo> availableSettings = typeof(QuantitiesSettings).GetTypeInfo().Assembly.DefinedTypes
			.Where(x => x.ImplementedInterfaces.Contains(typeof(IQuantitySetting)) && x.BaseType.GenericTypeArguments.Length > 0);
		/// <summary>
		/// The order of this list sets the order of the setting views in the stack.
		/// </summary>
		private static readonly List<Type> availableInterfaces = new List<Type>
		{
			typeof(IInterruptorWidth),
			typeof(ITimerPendulum),
			typeof(IUltrasonic),
			typeof(IAirPressure),
			typeof(IAltitude),
			typeof(ICASSYQuantity),
			typeof(IRange),
			typeof(IThresholds),
			typeof(ITimerStop),
			typeof(ISourceRateSound),
			typeof(IGateTime),
			typeof(IMca),
			typeof(IMeasurement),
			typeof(IOrigin),
			typeof(IClimateData),
			typeof(ICalibration),
			typeof(IHearThreshold),
			typeof(IOutputFormula),
			typeof(IToggle),
			typeof(IFilterDelta),
			typeof(IDacMode)
		};

		public QuantitySettings()
		{
			InitializeComponent();
		}

		public CASSYQuantity Quantity
		{
			get { return (CASSYQuantity)GetValue(QuantityProperty); }
			set { SetValue(QuantityProperty, value); }
		}
		public CASSYQuantitiyNotifyer QuantityNotifyer
		{
			get { return (CASSYQuantitiyNotifyer)GetValue(QuantityNotifyerProperty); }
			private set { SetValue(QuantityNotifyerPropertyKey, value); }
		}

		private void OnQuantityChanged(CASSYQuantity oldValue, CASSYQuantity newValue)
		{
			// Views for the previous quantity are removed first, so a null quantity leaves the
			// panel empty.
			settingsStack.Children.Clear();
			if (newValue != null)
			{
				IList setting = null;
				ISensorQuantities input = newValue.Input as ISensorQuantities;
				if (input != null)
				{
					// SensorQuantities is checked before SensorQuantities2, so a quantity in both
					// lists gets the first one.
					if (input.SensorQuantities.Contains(newValue))
						setting = input.SensorQuantities;
					else if (input.SensorQuantities2 != null && input.SensorQuantities2.Contains(newValue))
						setting = input.SensorQuantities2;
				}

				QuantityNotifyer = new CASSYQuantitiyNotifyer(newValue);
				if (setting != null)
					settingsStack.Children.Add(new SensorQuantitiesCell { Quantity = setting });

				settingsStack.Children.AddRange(
					availableInterfaces
						.Where(x => newValue.GetType().GetTypeInfo().ImplementedInterfaces.Contains(x))
						.Select(x => availableSettings.First(y => x == y.BaseType.GenericTypeArguments[0]))
						.Select(x =>
						{
							IQuantitySetting setter = (IQuantitySetting)Activator.CreateInstance(x.AsType());
							setter.Quantity = newValue;
							return (View)setter;
						})
				);
				if (newValue != null && !(newValue is IDacMode) && !(newValue is IThresholds))
					settingsStack.Children.Add(new EditValueCell() { Quantity = QuantityNotifyer });
			}
		}
	}
}
