using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace WELVAVEX.Api.IOs
{
	/// <summary>
	/// One input or output of a CASSY: a socket with or without a sensor box. It holds the
	/// quantities of the box, which of them are selected, and the allowed combinations of
	/// selected quantities (configurations).
	/// </summary>
	public abstract partial class CASSYIO : IEnumerable<CASSYQuantity>
	{
		#region Fields
		readonly CASSY cassy;
		readonly int ab;
		readonly int sensorBox;
		bool sensorBoxValid = true;
		bool visible = true;
		/// <summary>
		/// Set by Create for the sensor box slot of a socket that has a 4 mm input beside it.
		/// </summary>
		internal bool SensorBoxSlot;
		Measurement measurement;
		Origin origin = Origin.Center;
		FirmwareStates firmwareStatus = FirmwareStates.Ok;
		readonly List<CASSYQuantity> quantities = new List<CASSYQuantity>();
		readonly List<CASSYQuantity> selectedQuantities = new List<CASSYQuantity>();
		readonly ReadOnlyCollection<CASSYQuantity> selectedQuantitiesReadOnly;
		readonly List<KeyValuePair<CASSYQuantity[], DefaultAxes>> configurations = new List<KeyValuePair<CASSYQuantity[], DefaultAxes>>();
		#endregion

		#region Constructors
		/// <summary>
		/// sensorBox is the box number the class stands for, e.g. 524045, or 0 or -1 for sockets
		/// without a box.
		/// </summary>
		protected CASSYIO(CASSY cassy, int ab, int sensorBox) {
			this.cassy = cassy;
			this.ab = ab;
			this.sensorBox = sensorBox;
			selectedQuantitiesReadOnly = new ReadOnlyCollection<CASSYQuantity>(selectedQuantities);
			measurement = DefaultMeasurement;
		}
		#endregion

		#region Quantities
		/// <summary>
		/// Runs over a copy, as the measuring loop and the user work on the quantities from
		/// different threads.
		/// </summary>
		public IEnumerator<CASSYQuantity> GetEnumerator() {
			return ((IEnumerable<CASSYQuantity>)quantities.ToArray()).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		public CASSYQuantity this[int index] {
			get {
				return quantities[index];
			}
		}

		public int Count {
			get {
				return quantities.Count;
			}
		}

		public int IndexOf(CASSYQuantity quantity) {
			return quantities.IndexOf(quantity);
		}

		internal void AddQuantity(CASSYQuantity quantity) {
			if (!quantities.Contains(quantity)) {
				quantities.Add(quantity);
			}
		}

		/// <summary>
		/// The quantity is unselected and dropped from every configuration that names it.
		/// </summary>
		internal void RemoveQuantity(CASSYQuantity quantity) {
			if (quantity == null) {
				return;
			}
			Unselect(quantity);
			quantities.Remove(quantity);
			configurations.RemoveAll(c => c.Key.Contains(quantity));
			if (PendingQuantity == quantity) {
				PendingQuantity = null;
			}
		}

		public ReadOnlyCollection<CASSYQuantity> SelectedQuantities {
			get {
				return selectedQuantitiesReadOnly;
			}
		}

		/// <summary>
		/// The quantity that has started a reading on this input and owns it until the reading
		/// succeeds or gives up.
		/// </summary>
		public CASSYQuantity PendingQuantity { get; set; }

		public virtual ReadOnlyCollection<CASSYQuantity> SensorQuantities {
			get {
				return null;
			}
		}

		public virtual ReadOnlyCollection<CASSYQuantity> SensorQuantities2 {
			get {
				return null;
			}
		}
		#endregion

		#region Configurations and Selection
		protected void AddConfiguration(params CASSYQuantity[] quantities) {
			AddConfiguration(quantities, new DefaultAxes());
		}

		protected void AddConfiguration(CASSYQuantity quantity, DefaultAxes defaultAxes) {
			AddConfiguration(new CASSYQuantity[] { quantity }, defaultAxes);
		}

		protected void AddConfiguration(CASSYQuantity[] quantities, DefaultAxes defaultAxes) {
			configurations.Add(new KeyValuePair<CASSYQuantity[], DefaultAxes>(quantities.Where(q => q != null).ToArray(), defaultAxes ?? new DefaultAxes()));
		}

		protected void RemoveConfiguration(int index) {
			configurations.RemoveAt(index);
		}

		/// <summary>
		/// The default axes of the configuration that matches the selection, or none.
		/// </summary>
		public DefaultAxes DefaultAxes {
			get {
				var configuration = FindConfiguration(selectedQuantities, true);
				return configuration ?? new DefaultAxes();
			}
		}

		DefaultAxes FindConfiguration(IList<CASSYQuantity> selection, bool exact) {
			foreach (var configuration in configurations) {
				if (selection.All(q => configuration.Key.Contains(q)) && (!exact || configuration.Key.Length == selection.Count)) {
					return configuration.Value;
				}
			}
			return null;
		}

		/// <summary>
		/// True if the quantity is not selected yet and a configuration holds it together with
		/// everything selected now.
		/// </summary>
		internal bool SelectableInAddition(CASSYQuantity quantity) {
			if (selectedQuantities.Contains(quantity)) {
				return false;
			}
			var wanted = new List<CASSYQuantity>(selectedQuantities) { quantity };
			return FindConfiguration(wanted, false) != null;
		}

		/// <summary>
		/// With set, the quantity is selected; without, a selected quantity is unselected and an
		/// unselected one selected (toggle). The selection afterwards is always one configuration:
		/// the quantity joins the current selection if a configuration allows that, companions it
		/// needs are selected with it, and otherwise the smallest configuration holding it replaces
		/// the selection. Returns whether the quantity is selected afterwards.
		/// </summary>
		internal bool Select(CASSYQuantity quantity, bool set) {
			if (quantity == null || !quantities.Contains(quantity)) {
				return false;
			}
			if (selectedQuantities.Contains(quantity)) {
				if (!set) {
					Unselect(quantity);
					return false;
				}
				return true;
			}
			var wanted = new List<CASSYQuantity>(selectedQuantities) { quantity };
			CASSYQuantity[] target = null;
			foreach (var configuration in configurations.OrderBy(c => c.Key.Length)) {
				if (wanted.All(q => configuration.Key.Contains(q))) {
					target = configuration.Key;
					break;
				}
			}
			if (target == null) {
				foreach (var configuration in configurations.OrderBy(c => c.Key.Length)) {
					if (configuration.Key.Contains(quantity)) {
						target = configuration.Key;
						break;
					}
				}
			}
			if (target == null) {
				// An input without configurations allows any combination.
				target = configurations.Count == 0 ? wanted.ToArray() : new CASSYQuantity[0];
			}
			SetSelection(target);
			return selectedQuantities.Contains(quantity);
		}

		/// <summary>
		/// What stays selected is reduced to the largest configuration it still fills.
		/// </summary>
		internal void Unselect(CASSYQuantity quantity) {
			if (!selectedQuantities.Contains(quantity)) {
				return;
			}
			var rest = selectedQuantities.Where(q => q != quantity).ToList();
			CASSYQuantity[] target = rest.ToArray();
			if (configurations.Count > 0 && FindConfiguration(rest, true) == null) {
				target = new CASSYQuantity[0];
				foreach (var configuration in configurations.OrderByDescending(c => c.Key.Length)) {
					if (configuration.Key.All(q => rest.Contains(q))) {
						target = configuration.Key;
						break;
					}
				}
			}
			SetSelection(target);
		}

		void SetSelection(IList<CASSYQuantity> target) {
			var removed = selectedQuantities.Where(q => !target.Contains(q)).ToList();
			var added = target.Where(q => !selectedQuantities.Contains(q)).ToList();
			foreach (var q in removed) {
				q.ExitRange();
				selectedQuantities.Remove(q);
			}
			// The selection keeps the order of the quantities in the input.
			foreach (var q in added) {
				int index = 0;
				while (index < selectedQuantities.Count && quantities.IndexOf(selectedQuantities[index]) < quantities.IndexOf(q)) {
					index++;
				}
				selectedQuantities.Insert(index, q);
			}
			foreach (var q in removed) {
				if (PendingQuantity == q) {
					PendingQuantity = null;
				}
				q.OnSelectedChanged();
			}
			if (removed.Count > 0) {
				OnQuantitySelected(null);
			}
			foreach (var q in added) {
				q.InitRange();
				q.OnSelectedChanged();
				OnQuantitySelected(q);
			}
		}

		internal void SelectFirstConfiguration() {
			if (configurations.Count > 0) {
				SetSelection(configurations[0].Key);
			}
		}

		/// <summary>
		/// Called with the quantity after it has been selected, and with null after quantities
		/// have been unselected.
		/// </summary>
		protected virtual void OnQuantitySelected(CASSYQuantity quantity) {
			QuantitySelected?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Raised after any quantity of this input has been selected or unselected.
		/// </summary>
		public event EventHandler QuantitySelected;
		#endregion

		#region Properties
		public CASSY CASSY {
			get {
				return cassy;
			}
		}

		public int AB {
			get {
				return ab;
			}
		}

		public int SensorBox {
			get {
				return sensorBox;
			}
		}

		public bool SensorBoxValid {
			get {
				return sensorBoxValid;
			}
			set {
				sensorBoxValid = value;
			}
		}

		public bool Visible {
			get {
				return visible;
			}
			set {
				visible = value;
			}
		}

		public virtual FirmwareStates FirmwareStatus {
			get {
				return firmwareStatus;
			}
			set {
				firmwareStatus = value;
			}
		}

		public virtual ReadOnlyCollection<CASSYTypes> CompatibleCASSYs {
			get {
				return GetCASSYTypesCollection();
			}
		}

		internal virtual bool IsCompatibleTo(CASSY compCASSY) {
			return compCASSY != null && CompatibleCASSYs.Contains(compCASSY.CASSYClassType);
		}

		public virtual string SensorBoxName {
			get {
				return GetSensorBoxName(SensorBox);
			}
		}

		/// <summary>
		/// The name of a box from its number, e.g. 524035, or "" for none or an unknown number.
		/// </summary>
		public static string GetSensorBoxName(int sensorBox) {
			if (sensorBox <= 0) {
				return "";
			}
			try {
				return Properties.Resources.ResourceManager.GetString("Box" + sensorBox, Properties.Resources.Culture) ?? "";
			}
			catch (System.Resources.MissingManifestResourceException) {
				return "";
			}
		}

		/// <summary>
		/// Subscript of the symbols of this socket: its letter and the index of the CASSY, e.g.
		/// "_A1" for socket A (ab 0) of the first CASSY.
		/// </summary>
		public virtual string SocketName {
			get {
				return String.Format(System.Globalization.CultureInfo.InvariantCulture, "_{0}{1}", (char)('A' + ab), cassy != null ? cassy.Index : 0);
			}
		}

		public override string ToString() {
			string name = SensorBoxName;
			return String.IsNullOrEmpty(name) ? SocketName : SocketName + " (" + name + ")";
		}

		internal ITimer TimerCASSY {
			get {
				return cassy as ITimer;
			}
		}

		internal ITimer2 TimerCASSY2 {
			get {
				return cassy as ITimer2;
			}
		}

		internal IOscilloscope OscilloscopeCASSY {
			get {
				return cassy as IOscilloscope;
			}
		}

		internal IOscilloscope2 OscilloscopeCASSY2 {
			get {
				return cassy as IOscilloscope2;
			}
		}
		#endregion

		#region Measurement and Origin
		/// <summary>
		/// Shared by the quantities whose MeasurementOriginOfInput is true; setting it passes it on
		/// to them.
		/// </summary>
		public Measurement Measurement {
			get {
				return measurement;
			}
			set {
				if (measurement != value) {
					measurement = value;
					OnMeasurementChanged();
				}
			}
		}

		protected virtual void OnMeasurementChanged() {
			foreach (var quantity in quantities.ToArray()) {
				if (quantity.MeasurementOriginOfInput) {
					quantity.Measurement = measurement;
				}
			}
		}

		public Origin Origin {
			get {
				return origin;
			}
			set {
				if (origin != value) {
					origin = value;
					foreach (var quantity in quantities.ToArray()) {
						if (quantity.MeasurementOriginOfInput) {
							quantity.Origin = value;
						}
					}
				}
			}
		}

		/// <summary>
		/// The mean time belongs to the CASSY, so all of its inputs share it.
		/// </summary>
		public double MeanTime {
			get {
				return cassy != null ? cassy.MeanTime : 0;
			}
			set {
				if (cassy != null) {
					cassy.MeanTime = value;
				}
			}
		}

		public bool VariableMeanTime {
			get {
				return cassy != null && cassy.VariableMeanTime;
			}
		}
		#endregion

		#region Defaults
		internal virtual Measurement DefaultMeasurement {
			get {
				return Measurement.Normal;
			}
		}

		public virtual string DefaultMeasurementCondition {
			get {
				return "";
			}
		}

		internal virtual bool DefaultManualMeasurement {
			get {
				return false;
			}
		}

		internal virtual double DefaultOscilloscopeInterval {
			get {
				return 0.01;
			}
		}

		internal virtual double DefaultOscilloscopeTime {
			get {
				return 10;
			}
		}
		#endregion

		#region Sensor Box
		/// <summary>
		/// Reads which box is on the socket now, sets SensorBoxValid and returns the box number.
		/// Sockets above B have no box detection and keep their own number.
		/// </summary>
		internal virtual int SetSensorBoxValid() {
			int box = sensorBox;
			try {
				int detected = DetectSensorBox(cassy, ab, SensorBoxSlot, sensorBox);
				if (detected >= 0) {
					box = detected;
				}
			}
			catch (CASSYException) {
			}
			SensorBoxValid = box == sensorBox || (box <= 0 && sensorBox <= 0);
			return box;
		}

		/// <summary>
		/// Ranges of all quantities are set up again, e.g. after the box has been replaced.
		/// </summary>
		internal virtual void InitRanges() {
			foreach (var quantity in quantities.ToArray()) {
				quantity.InitRange();
			}
		}
		#endregion

		#region CASSYIOs Relation
		internal virtual void OnAddedToCASSYIOs(bool translating) {
		}

		internal virtual void OnRemovedFromCASSYIOs(bool translating) {
		}

		internal virtual void OnTranslateComplete() {
		}
		#endregion

		#region Conversion
		/// <summary>
		/// Takes over the settings of the input this one replaces.
		/// </summary>
		internal virtual void ConvertFrom(CASSYIO invalidInput, ConversionList list) {
		}

		/// <summary>
		/// For an old input of the same kind: each quantity takes over from the one at the same
		/// position. Nothing happens if from is null.
		/// </summary>
		protected void ConvertAllQuantitiesFrom(CASSYIO from, ConversionList list) {
			if (from == null || list == null) {
				return;
			}
			for (int i = 0; i < Math.Min(from.Count, Count); i++) {
				list.Convert(from[i], this[i]);
			}
		}

		/// <summary>
		/// An old input of the same class hands over quantity by quantity, any other through
		/// ConvertFrom.
		/// </summary>
		internal void ConvertFromAny(CASSYIO old, ConversionList list) {
			if (old.GetType() == GetType()) {
				ConvertAllQuantitiesFrom(old, list);
			}
			else {
				ConvertFrom(old, list);
			}
		}

		public virtual bool ConvertQuantitiesToLabm() {
			return false;
		}

		protected virtual void BeginConvertToLabX() {
		}

		protected virtual void EndConvertToLabX() {
		}

		/// <summary>
		/// Maps index triples of older settings to a quantity; null if the input has none.
		/// </summary>
		protected virtual CASSYQuantity GetCASSYQuantityFromOldIndexes(int inputIndex, int channelIndex, int quantityIndex, int rangeIndex) {
			return null;
		}

		/// <summary>
		/// Records which old quantity went to which new one while an input is replaced.
		/// </summary>
		public class ConversionList : Collection<KeyValuePair<CASSYQuantity, CASSYQuantity>>
		{
			/// <summary>
			/// Copies selection, measurement, origin, range and correction of from to to. Nothing
			/// happens if either is null.
			/// </summary>
			public void Convert(CASSYQuantity from, CASSYQuantity to) {
				if (from == null || to == null) {
					return;
				}
				Add(new KeyValuePair<CASSYQuantity, CASSYQuantity>(from, to));
				if (from.Selected) {
					to.Input.Select(to, true);
				}
				to.Measurement = from.Measurement;
				to.Origin = from.Origin;
				if (to.Ranges.Count > 0) {
					to.RangeIndex = Math.Max(0, Math.Min(from.RangeIndex, to.Ranges.Count - 1));
				}
				to.AutoRange = from.AutoRange;
				// Device calibrations come from the new box itself; only a correction made in
				// software is carried over.
				if (to.CalibrationType == CalibrationType.None) {
					to.Factor = from.Factor;
					to.Offset = from.Offset;
				}
				if (to.values.Count == 0 && from.values.Count > 0) {
					to.values.AddRange(from.values);
				}
			}

			/// <summary>
			/// True if every selected quantity of the old input has a new one.
			/// </summary>
			internal bool ContainsAllSelected(CASSYIO from) {
				return from.SelectedQuantities.All(q => this.Any(p => p.Key == q));
			}
		}
		#endregion

		#region Drawing
		internal virtual Rectangle DrawGraphic(CASSYGraphics g, Rectangle rect) {
			return DrawGraphic(new BoxGraphics(g, rect, cassy));
		}

		internal virtual Rectangle DrawGraphic(BoxGraphics g) {
			return g.FullRect;
		}

		internal virtual bool Select(BoxGraphics g, Point pos, bool set) {
			return false;
		}
		#endregion

		#region XML
		/// <summary>
		/// Called for each attribute of the input element that CASSYIOs does not know.
		/// </summary>
		internal virtual void ReadAttribute(XmlReader xml) {
		}

		internal virtual void WriteAttributes(XmlWriter xml) {
		}
		#endregion

		#region Creation
		/// <summary>
		/// Creates the input for socket ab with the box that is on it now.
		/// </summary>
		public static CASSYIO Create(CASSY cassy, int ab) {
			return Create(cassy, ab, false, DetectSensorBox(cassy, ab, false, 0));
		}

		/// <summary>
		/// For CASSYs with a 4 mm input and a sensor box slot on one socket: false creates the
		/// 4 mm input, true the input of the slot with the box that is in it now.
		/// </summary>
		public static CASSYIO Create(CASSY cassy, int ab, bool sensorBoxSlot) {
			return Create(cassy, ab, sensorBoxSlot, sensorBoxSlot ? DetectSensorBox(cassy, ab, true, 0) : -1);
		}

		/// <summary>
		/// Creates the input for a given box, e.g. from a file; 0 or less detects the box. With
		/// enable, the first configuration is selected.
		/// </summary>
		public static CASSYIO Create(CASSY cassy, int ab, int sensorBox, bool enable) {
			CASSYIO io = Create(cassy, ab, false, sensorBox > 0 ? sensorBox : DetectSensorBox(cassy, ab, false, 0));
			if (enable) {
				io.SelectFirstConfiguration();
			}
			return io;
		}

		/// <summary>
		/// A box on socket A or B is created from the class named after its number (Box524035)
		/// if that class is made for this CASSY; otherwise, and without a box, the socket gets its
		/// default input, or an empty one.
		/// </summary>
		internal static CASSYIO Create(CASSY cassy, int ab, bool sensorBoxSlot, int sensorBox) {
			CASSYIO io = null;
			if (sensorBox > 0 && ab < 2) {
				io = Instantiate("Box" + sensorBox.ToString(System.Globalization.CultureInfo.InvariantCulture), cassy, ab, true);
			}
			if (io == null && !sensorBoxSlot) {
				io = Instantiate(DefaultIOName(cassy.CASSYClassType, ab, sensorBox), cassy, ab, false);
			}
			if (io == null) {
				io = new NoBox(cassy, ab);
			}
			io.SensorBoxSlot = sensorBoxSlot;
			io.SensorBoxValid = io.SensorBox == sensorBox || (io.SensorBox <= 0 && sensorBox <= 0);
			return io;
		}

		/// <summary>
		/// The input a socket has without a box, or for a box whose class is not named after it.
		/// </summary>
		static string DefaultIOName(CASSYTypes type, int ab, int sensorBox) {
			switch (type) {
				case CASSYTypes.Sensor:
					return ab < 2 ? "Box524010" : ab == 2 ? "RelaySource" : null;
				case CASSYTypes.Sensor2:
					return ab < 2 ? "Box524013" : ab == 2 ? "RelaySource" : null;
				case CASSYTypes.Mobile2:
					if (ab == 4) {
						return sensorBox == 524005 ? "TypeKInput524005" : "NoTypeKInput524005";
					}
					return ab < 2 ? "Box524005" : null;
				case CASSYTypes.Power:
					return "Box524011";
				case CASSYTypes.MicroVoltage:
					return "Box52811";
				case CASSYTypes.MicroCurrent:
					return "Box52812";
				case CASSYTypes.MicroTemperature:
					return "Box52815";
				case CASSYTypes.MicroPH:
					return "Box52818";
				case CASSYTypes.Jwm:
					return "Box531831";
				case CASSYTypes.UmiC:
					return "Box531836";
				case CASSYTypes.XRay:
				case CASSYTypes.XRay2:
					return "Box554800";
				case CASSYTypes.PowerAnalyser:
				case CASSYTypes.ConverterController:
					return ab < 4 ? "Box727100" : ab == 4 ? "Relay727100" : ab <= 8 ? "Dac727100" : null;
				case CASSYTypes.MachineTest:
					switch (ab) {
						case 4: return "Relay7731900";
						case 9: return "Dac7731900";
						case 11: return "Box7731900MotorTest";
						case 12: return "Box7731900GeneratorTest";
						case 13: return "Box7731900LoadSimulation";
						case 14: return "Box7731900GeneratorControl";
						case 15: return "Box7731900Mechanic";
						case 16: return "Box7731900Pendulum";
						default: return ab < 4 ? "Box727100Mts" : null;
					}
				default:
					return null;
			}
		}

		static Dictionary<string, Type> ioTypes;

		/// <summary>
		/// Creates the named class through its constructor (CASSY, ab), (CASSY, ab, false) or
		/// (CASSY). The result must belong to ab and to this CASSY, and with checkBox its box
		/// number must be the one in its name; otherwise null.
		/// </summary>
		static CASSYIO Instantiate(string name, CASSY cassy, int ab, bool checkBox) {
			if (name == null) {
				return null;
			}
			if (ioTypes == null) {
				ioTypes = typeof(CASSYIO).GetTypeInfo().Assembly.GetTypes()
					.Where(t => !t.GetTypeInfo().IsAbstract && typeof(CASSYIO).IsAssignableFrom(t))
					.GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());
			}
			Type type;
			if (!ioTypes.TryGetValue(name, out type)) {
				return null;
			}
			var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
			CASSYIO io = null;
			ConstructorInfo ctor;
			if ((ctor = type.GetConstructor(flags, null, new[] { typeof(CASSY), typeof(int) }, null)) != null) {
				io = (CASSYIO)ctor.Invoke(new object[] { cassy, ab });
			}
			else if ((ctor = type.GetConstructor(flags, null, new[] { typeof(CASSY), typeof(int), typeof(bool) }, null)) != null) {
				io = (CASSYIO)ctor.Invoke(new object[] { cassy, ab, false });
			}
			else if ((ctor = type.GetConstructor(flags, null, new[] { typeof(CASSY) }, null)) != null) {
				io = (CASSYIO)ctor.Invoke(new object[] { cassy });
			}
			if (io == null || io.AB != ab || !io.IsCompatibleTo(cassy) || (checkBox && name != "Box" + io.SensorBox.ToString(System.Globalization.CultureInfo.InvariantCulture))) {
				return null;
			}
			return io;
		}

		/// <summary>
		/// The box now on socket ab; 0 for none and -1 where boxes are not detected.
		/// </summary>
		static int DetectSensorBox(CASSY cassy, int ab, bool sensorBoxSlot, int expectedSensorBox) {
			if (cassy == null || ab > 1 || !HasSensorBoxSockets(cassy)) {
				return -1;
			}
			ILeds leds = cassy as ILeds;
			if (leds != null) {
				return sensorBoxSlot ? leds.GetSensorBox(ab, expectedSensorBox > 0 ? expectedSensorBox : 0) : -1;
			}
			return cassy.GetSensorBox(ab);
		}

		static bool HasSensorBoxSockets(CASSY cassy) {
			switch (cassy.CASSYClassType) {
				case CASSYTypes.Power:
				case CASSYTypes.MicroVoltage:
				case CASSYTypes.MicroCurrent:
				case CASSYTypes.MicroTemperature:
				case CASSYTypes.MicroPH:
					return true;
				default:
					return SensorsPocketMobileUmisCollection.Contains(cassy.CASSYClassType);
			}
		}

		/// <summary>
		/// A socket or slot without a box: it has no quantities and takes no room.
		/// </summary>
		sealed class NoBox : CASSYIO
		{
			public NoBox(CASSY cassy, int ab) : base(cassy, ab, 0) {
			}

			public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs {
				get {
					return CASSY != null ? GetCASSYTypesCollection(CASSY.CASSYClassType) : GetCASSYTypesCollection();
				}
			}

			internal override Rectangle DrawGraphic(CASSYGraphics g, Rectangle rect) {
				return new Rectangle { Left = rect.Right, Top = rect.Top, Right = rect.Right, Bottom = rect.Bottom, Height = rect.Height };
			}
		}
		#endregion

		#region CASSY Types
		public static ReadOnlyCollection<CASSYTypes> GetCASSYTypesCollection(params CASSYTypes[] types) {
			return new ReadOnlyCollection<CASSYTypes>(types ?? new CASSYTypes[0]);
		}

		public static ReadOnlyCollection<CASSYTypes> GetCASSYTypesCollection(ReadOnlyCollection<CASSYTypes> baseList, params CASSYTypes[] types) {
			return new ReadOnlyCollection<CASSYTypes>(baseList.Concat(types ?? new CASSYTypes[0]).Distinct().ToList());
		}

		public static readonly ReadOnlyCollection<CASSYTypes> SensorsCollection =
			GetCASSYTypesCollection(CASSYTypes.Sensor, CASSYTypes.Sensor2);

		public static readonly ReadOnlyCollection<CASSYTypes> SensorsPocketCollection =
			GetCASSYTypesCollection(SensorsCollection, CASSYTypes.Pocket, CASSYTypes.Pocket2, CASSYTypes.PocketBattery);

		public static readonly ReadOnlyCollection<CASSYTypes> SensorsPocketMobileCollection =
			GetCASSYTypesCollection(SensorsPocketCollection, CASSYTypes.Mobile, CASSYTypes.Mobile2);

		public static readonly ReadOnlyCollection<CASSYTypes> SensorsPocketMobileUmisCollection =
			GetCASSYTypesCollection(SensorsPocketMobileCollection, CASSYTypes.UmiP, CASSYTypes.UmiC, CASSYTypes.UmiB);
		#endregion
	}
}
