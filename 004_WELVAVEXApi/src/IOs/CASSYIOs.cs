using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using WELVAVEX.Components;

namespace WELVAVEX.Api.IOs
{
	/// <summary>
	/// All inputs and outputs of the CASSYs in use, in the order of their CASSYs, with the
	/// settings of a measurement and the times of the values recorded so far.
	/// </summary>
	public partial class CASSYIOs : EventCollection<CASSYIO>, IEnumerable<CASSYIO>, IDisposable, INotifyPropertyChanged
	{
		#region Static
		/// <summary>
		/// Held while a quantity reads its value or switches the device for a compensation, so
		/// the two never mix on the device.
		/// </summary>
		public static readonly Mutex SingleMeasurementMutex = new Mutex();

		/// <summary>
		/// Held while a range is switched and while values are read.
		/// </summary>
		public static readonly Mutex RangeMutex = new Mutex();

		/// <summary>
		/// The interval of the last oscilloscope measurement started, in s.
		/// </summary>
		public static double LastOscilloscopeInterval { get; set; }
		#endregion

		#region Fields
		readonly ObservableCollection<double> times = new ObservableCollection<double>();
		readonly TimeCollection timesReadOnly;
		DateTime oscilloscopeStartTime = DateTime.Now;
		bool translating;
		/// <summary>
		/// Box and scan mode of a translation that was refused, so that it is not tried again on
		/// every scan.
		/// </summary>
		readonly Dictionary<CASSYIO, KeyValuePair<int, ScanMode>> refusedTranslations = new Dictionary<CASSYIO, KeyValuePair<int, ScanMode>>();
		MeasurementMode measurementMode = MeasurementMode.SingleMeasurement;
		OscilloscopeStates oscilloscopeStatus = OscilloscopeStates.Stopped;
		double oscilloscopeInterval = 0.1;
		int oscilloscopeCount;
		int pretriggerCount;
		bool trigger;
		bool triggerRising = true;
		double triggerValue;
		CASSYQuantity triggerQuantity;
		#endregion

		#region Constructors
		public CASSYIOs() {
			timesReadOnly = new TimeCollection(times);
		}

		public CASSYIOs(XmlReader xml, CASSYs cassys, bool single) : this() {
			Read(xml, cassys, single);
		}

		public void Dispose() {
			Clear();
		}
		#endregion

		#region List
		/// <summary>
		/// Runs over a copy, as the measuring loop may replace IOs while others enumerate them.
		/// </summary>
		public new IEnumerator<CASSYIO> GetEnumerator() {
			return ((IEnumerable<CASSYIO>)Items.ToArray()).GetEnumerator();
		}

		IEnumerator<CASSYIO> IEnumerable<CASSYIO>.GetEnumerator() {
			return GetEnumerator();
		}

		protected override void InsertItem(int index, CASSYIO item) {
			item.QuantitySelected += Item_QuantitySelected;
			base.InsertItem(index, item);
			item.OnAddedToCASSYIOs(translating);
		}

		protected override void RemoveItem(int index) {
			CASSYIO item = this[index];
			item.QuantitySelected -= Item_QuantitySelected;
			refusedTranslations.Remove(item);
			base.RemoveItem(index);
			item.OnRemovedFromCASSYIOs(translating);
		}

		protected override void SetItem(int index, CASSYIO item) {
			CASSYIO oldItem = this[index];
			if (oldItem == item) {
				return;
			}
			oldItem.QuantitySelected -= Item_QuantitySelected;
			refusedTranslations.Remove(oldItem);
			item.QuantitySelected += Item_QuantitySelected;
			base.SetItem(index, item);
			oldItem.OnRemovedFromCASSYIOs(translating);
			item.OnAddedToCASSYIOs(translating);
		}

		protected override void ClearItems() {
			CASSYIO[] items = this.ToArray();
			foreach (var item in items) {
				item.QuantitySelected -= Item_QuantitySelected;
			}
			refusedTranslations.Clear();
			base.ClearItems();
			foreach (var item in items) {
				item.OnRemovedFromCASSYIOs(false);
			}
		}

		/// <summary>
		/// Inserts io in front of the IOs of before, or at the end when before is null or has
		/// none.
		/// </summary>
		public void Insert(CASSY before, CASSYIO io) {
			int index = before == null ? -1 : this.ToList().FindIndex(x => x.CASSY == before);
			Insert(index < 0 ? Count : index, io);
		}

		public ReadOnlyCollection<CASSYIO> GetItemsOf(CASSY cassy) {
			return new ReadOnlyCollection<CASSYIO>(this.Where(x => x.CASSY == cassy).ToList());
		}

		/// <summary>
		/// The first IO of cassy on socket ab, or null.
		/// </summary>
		public CASSYIO this[CASSY cassy, int ab] {
			get {
				return this.FirstOrDefault(x => x.CASSY == cassy && x.AB == ab);
			}
		}

		/// <summary>
		/// The IO of cassy on socket ab: with sensorBoxSlot that of the sensor box slot, without
		/// the 4 mm input beside it.
		/// </summary>
		public CASSYIO this[CASSY cassy, int ab, bool sensorBoxSlot] {
			get {
				return this.FirstOrDefault(x => x.CASSY == cassy && x.AB == ab && x.SensorBoxSlot == sensorBoxSlot);
			}
		}

		/// <summary>
		/// True if a quantity of cassy is selected.
		/// </summary>
		public bool IsActive(CASSY cassy) {
			return this.Any(x => x.CASSY == cassy && x.SelectedQuantities.Count > 0);
		}

		public ReadOnlyCollection<CASSY> ContainedCASSYs {
			get {
				return new ReadOnlyCollection<CASSY>(this.Select(x => x.CASSY).Where(c => c != null).Distinct().ToList());
			}
		}

		void Item_QuantitySelected(object sender, EventArgs e) {
			if (triggerQuantity != null && !triggerQuantity.Selected) {
				TriggerQuantity = null;
			}
			QuantitySelected?.Invoke(sender, EventArgs.Empty);
		}

		/// <summary>
		/// Raised with the IO after a quantity of it has been selected or unselected.
		/// </summary>
		public event EventHandler QuantitySelected;
		#endregion

		#region Scan
		/// <summary>
		/// One pass of the measuring loop: the boxes on the sockets of every valid CASSY are
		/// read, IOs whose box has changed are replaced as far as scanMode allows, and the
		/// selected quantities read their values. False if no CASSY could be scanned.
		/// </summary>
		public Task<bool> Scan(ScanMode scanMode) {
			return Task.Run(() => {
				bool scanned = false;
				foreach (var io in this.ToArray()) {
					if (io.CASSY == null || !io.CASSY.Valid) {
						continue;
					}
					scanned = true;
					int sensorBox = io.SetSensorBoxValid();
					if (!io.SensorBoxValid && scanMode != ScanMode.ScanOnly) {
						Translate(io, sensorBox, scanMode);
					}
				}
				foreach (var io in this.ToArray()) {
					if (io.CASSY == null || !io.CASSY.Valid) {
						continue;
					}
					if (io.SensorBoxValid) {
						ReadValues(io);
					}
					else {
						// The box is no longer there, so there is nothing to read.
						foreach (var quantity in io.SelectedQuantities.ToArray()) {
							quantity.MeasuredValue = Double.NaN;
						}
					}
				}
				return scanned;
			});
		}

		/// <summary>
		/// Replaces io by the IO of the box now on its socket. Except in ConvertAll mode this is
		/// done only if every selected quantity is carried over.
		/// </summary>
		bool Translate(CASSYIO io, int sensorBox, ScanMode scanMode) {
			KeyValuePair<int, ScanMode> refused;
			if (refusedTranslations.TryGetValue(io, out refused) && refused.Key == sensorBox && refused.Value == scanMode) {
				return false;
			}
			CASSYIO newIO = CASSYIO.Create(io.CASSY, io.AB, io.SensorBoxSlot, sensorBox);
			var list = new CASSYIO.ConversionList();
			if (newIO.GetType() != io.GetType()) {
				newIO.ConvertFrom(io, list);
			}
			if (newIO.GetType() == io.GetType() || (scanMode != ScanMode.ConvertAll && !list.ContainsAllSelected(io))) {
				refusedTranslations[io] = new KeyValuePair<int, ScanMode>(sensorBox, scanMode);
				return false;
			}
			int index = IndexOf(io);
			if (index < 0) {
				return false;
			}
			if (AutoDefaults && newIO.SelectedQuantities.Count == 0) {
				newIO.SelectFirstConfiguration();
			}
			translating = true;
			try {
				this[index] = newIO;
			}
			finally {
				translating = false;
			}
			newIO.OnTranslateComplete();
			return true;
		}

		/// <summary>
		/// A reading that is still pending on the IO is finished first; the others follow only
		/// once the IO is free.
		/// </summary>
		static void ReadValues(CASSYIO io) {
			if (io.SelectedQuantities.Count == 0) {
				return;
			}
			SingleMeasurementMutex.WaitOne();
			RangeMutex.WaitOne();
			try {
				CASSYQuantity pending = io.PendingQuantity;
				if (pending != null && io.SelectedQuantities.Contains(pending)) {
					ReadValue(pending);
				}
				else {
					io.PendingQuantity = null;
				}
				foreach (var quantity in io.SelectedQuantities.ToArray()) {
					if (io.PendingQuantity != null) {
						break;
					}
					if (quantity != pending) {
						ReadValue(quantity);
					}
				}
				foreach (var quantity in io.SelectedQuantities.ToArray()) {
					if (quantity.AutoRange) {
						quantity.DoAutoRange();
					}
				}
			}
			finally {
				RangeMutex.ReleaseMutex();
				SingleMeasurementMutex.ReleaseMutex();
			}
		}

		static void ReadValue(CASSYQuantity quantity) {
			try {
				quantity.SetMeasuredValue();
			}
			catch (CASSYException) {
				quantity.MeasuredValue = Double.NaN;
			}
		}

		/// <summary>
		/// The IOs of a CASSY that is no longer valid but has selected quantities move to a valid
		/// CASSY of the same type that has none. True if one was moved.
		/// </summary>
		public bool TranslateCASSYs(CASSYs cassys) {
			foreach (CASSY oldCASSY in cassys) {
				if (oldCASSY.Valid || !IsActive(oldCASSY)) {
					continue;
				}
				CASSY newCASSY = cassys.FirstOrDefault(c => c.Valid && c.CASSYClassType == oldCASSY.CASSYClassType && !IsActive(c));
				if (newCASSY == null) {
					continue;
				}
				foreach (var oldIO in GetItemsOf(oldCASSY)) {
					CASSYIO newIO = this[newCASSY, oldIO.AB, oldIO.SensorBoxSlot];
					if (newIO != null) {
						newIO.ConvertFromAny(oldIO, new CASSYIO.ConversionList());
					}
					foreach (var quantity in oldIO.SelectedQuantities.ToArray()) {
						oldIO.Unselect(quantity);
					}
				}
				return true;
			}
			return false;
		}
		#endregion

		#region Times and Values
		/// <summary>
		/// The times of the recorded values in s since OscilloscopeStartTime.
		/// </summary>
		public TimeCollection Times {
			get {
				return timesReadOnly;
			}
		}

		/// <summary>
		/// The time the recording began; while nothing is recorded, now.
		/// </summary>
		public DateTime OscilloscopeStartTime {
			get {
				if (times.Count == 0) {
					oscilloscopeStartTime = DateTime.Now;
				}
				return oscilloscopeStartTime;
			}
		}

		public void AddTime(double time) {
			times.Add(time);
		}

		public void ClearValues() {
			times.Clear();
			foreach (var io in this) {
				foreach (var quantity in io) {
					quantity.values.Clear();
					quantity.pretriggerValues.Clear();
				}
			}
		}

		public void ClearLastValue() {
			if (times.Count == 0) {
				return;
			}
			int last = times.Count - 1;
			foreach (var io in this) {
				foreach (var quantity in io) {
					if (quantity.values.Count > last) {
						quantity.values.RemoveAt(quantity.values.Count - 1);
					}
				}
			}
			times.RemoveAt(last);
			LastValueDeleted?.Invoke(this, EventArgs.Empty);
		}

		public event EventHandler LastValueDeleted;

		/// <summary>
		/// Read-only view of the times whose change event is public.
		/// </summary>
		public class TimeCollection : ReadOnlyObservableCollection<double>
		{
			internal TimeCollection(ObservableCollection<double> list) : base(list) {
			}

			public new event NotifyCollectionChangedEventHandler CollectionChanged {
				add {
					base.CollectionChanged += value;
				}
				remove {
					base.CollectionChanged -= value;
				}
			}
		}
		#endregion

		#region Measurement Parameters
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raised when a parameter changes that decides how values are recorded.
		/// </summary>
		public event EventHandler MeasurementParameterChanged;

		void OnPropertyChanged(string name, bool measurementParameter) {
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
			if (measurementParameter) {
				MeasurementParameterChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// When set, a box that replaces another and takes over no selection has its first
		/// configuration selected.
		/// </summary>
		public bool AutoDefaults { get; set; }

		public MeasurementMode MeasurementMode {
			get {
				return measurementMode;
			}
			set {
				if (measurementMode != value) {
					measurementMode = value;
					OnPropertyChanged(nameof(MeasurementMode), true);
				}
			}
		}

		/// <summary>
		/// Off while nothing is recorded (OscilloscopeStatus Stopped), else how it is recorded.
		/// </summary>
		public OscilloscopeMode OscilloscopeMode {
			get {
				if (oscilloscopeStatus == OscilloscopeStates.Stopped) {
					return OscilloscopeMode.Off;
				}
				switch (measurementMode) {
					case MeasurementMode.FastOscilloscope:
						return OscilloscopeMode.FastOscilloscope;
					case MeasurementMode.SlowOscilloscope:
						return OscilloscopeMode.SlowOscilloscope;
					default:
						return OscilloscopeMode.Regulated;
				}
			}
		}

		public OscilloscopeStates OscilloscopeStatus {
			get {
				return oscilloscopeStatus;
			}
			set {
				if (oscilloscopeStatus != value) {
					oscilloscopeStatus = value;
					OnPropertyChanged(nameof(OscilloscopeStatus), false);
				}
			}
		}

		public double OscilloscopeInterval {
			get {
				return oscilloscopeInterval;
			}
			set {
				if (oscilloscopeInterval != value) {
					oscilloscopeInterval = value;
					LastOscilloscopeInterval = value;
					OnPropertyChanged(nameof(OscilloscopeInterval), true);
				}
			}
		}

		public int OscilloscopeCount {
			get {
				return oscilloscopeCount;
			}
			set {
				if (oscilloscopeCount != value) {
					oscilloscopeCount = value;
					OnPropertyChanged(nameof(OscilloscopeCount), true);
				}
			}
		}

		/// <summary>
		/// The duration of a recording, (count - 1) intervals; 0 for no limit.
		/// </summary>
		public double OscilloscopeTime {
			get {
				return oscilloscopeCount > 0 ? (oscilloscopeCount - 1) * oscilloscopeInterval : 0;
			}
		}

		public double OscilloscopeElapsedTime {
			get {
				return times.Count > 0 ? times[times.Count - 1] : 0;
			}
		}

		/// <summary>
		/// Negative when the recording has no time limit.
		/// </summary>
		public double OscilloscopeRemainingTime {
			get {
				return OscilloscopeTime > 0 ? Math.Max(0, OscilloscopeTime - OscilloscopeElapsedTime) : -1;
			}
		}

		public int PretriggerCount {
			get {
				return pretriggerCount;
			}
			set {
				if (pretriggerCount != value) {
					pretriggerCount = value;
					OnPropertyChanged(nameof(PretriggerCount), true);
				}
			}
		}

		public bool FastOscilloscopeAllowed {
			get {
				var selected = SelectedQuantities;
				return selected.Count > 0 && selected.All(q => q.IsFastOscilloscopeChannel);
			}
		}

		public bool SlowOscilloscopeAllowed {
			get {
				var selected = SelectedQuantities;
				return selected.Count > 0 && selected.All(q => q.IsSlowOscilloscopeChannel);
			}
		}

		public OscilloscopeError OscilloscopeError {
			get {
				if ((measurementMode == MeasurementMode.FastOscilloscope && !FastOscilloscopeAllowed) ||
					(measurementMode == MeasurementMode.SlowOscilloscope && !SlowOscilloscopeAllowed)) {
					return OscilloscopeError.IncompatibleQuantities;
				}
				return OscilloscopeError.None;
			}
		}

		List<CASSYQuantity> SelectedQuantities {
			get {
				return this.SelectMany(io => io.SelectedQuantities).ToList();
			}
		}
		#endregion

		#region Trigger
		public bool Trigger {
			get {
				return trigger;
			}
			set {
				if (trigger != value) {
					trigger = value;
					OnPropertyChanged(nameof(Trigger), true);
				}
			}
		}

		/// <summary>
		/// The selected quantities that can trigger a recording.
		/// </summary>
		public ReadOnlyCollection<CASSYQuantity> TriggerQuantities {
			get {
				return new ReadOnlyCollection<CASSYQuantity>(SelectedQuantities.Where(q => q.IsAnalogTriggerChannel || q.IsDigitalTriggerChannel).ToList());
			}
		}

		public CASSYQuantity TriggerQuantity {
			get {
				return triggerQuantity;
			}
			set {
				if (triggerQuantity != value) {
					triggerQuantity = value;
					OnPropertyChanged(nameof(TriggerQuantity), true);
				}
			}
		}

		public bool TriggerRising {
			get {
				return triggerRising;
			}
			set {
				if (triggerRising != value) {
					triggerRising = value;
					OnPropertyChanged(nameof(TriggerRising), true);
				}
			}
		}

		public double TriggerValue {
			get {
				return triggerValue;
			}
			set {
				if (triggerValue != value) {
					triggerValue = value;
					OnPropertyChanged(nameof(TriggerValue), true);
				}
			}
		}
		#endregion

		#region XML
		/// <summary>
		/// Writes the IOs of a single CASSY.
		/// </summary>
		public void Write(XmlWriter xml) {
			Write(xml, null);
		}

		/// <summary>
		/// Writes every IO with the index of its CASSY in cassys, its socket and box, and its
		/// quantities.
		/// </summary>
		public void Write(XmlWriter xml, CASSYs cassys) {
			xml.WriteStartElement("cassyios");
			xml.WriteAttributeString("count", XmlConvert.ToString(Count));
			foreach (var io in this) {
				xml.WriteStartElement("cassyio");
				if (cassys != null) {
					xml.WriteAttributeString("cassy", XmlConvert.ToString(cassys.IndexOf(io.CASSY)));
				}
				xml.WriteAttributeString("ab", XmlConvert.ToString(io.AB));
				if (io.SensorBox != 0) {
					xml.WriteAttributeString("box", XmlConvert.ToString(io.SensorBox));
				}
				if (io.SensorBoxSlot) {
					xml.WriteAttributeString("slot", XmlConvert.ToString(true));
				}
				io.WriteAttributes(xml);
				foreach (var quantity in io) {
					quantity.Write(xml);
				}
				xml.WriteEndElement();
			}
			xml.WriteEndElement();
		}

		/// <summary>
		/// Fills the list with the IOs of the CASSYs in cassys, then replaces and sets them up as
		/// written by Write. With single, every IO belongs to the first CASSY.
		/// </summary>
		public void Read(XmlReader xml, CASSYs cassys, bool single) {
			Clear();
			foreach (CASSY cassy in cassys) {
				cassy.InsertAllCASSYIO(this, null);
			}
			xml.MoveToContent();
			if (xml.Name != "cassyios" && !xml.ReadToNextSibling("cassyios")) {
				return;
			}
			if (xml.IsEmptyElement) {
				xml.Skip();
				return;
			}
			xml.ReadStartElement("cassyios");
			xml.MoveToContent();
			while (xml.NodeType == XmlNodeType.Element && xml.Name == "cassyio") {
				ReadIO(xml, cassys, single);
				xml.MoveToContent();
			}
			xml.ReadEndElement();
		}

		void ReadIO(XmlReader xml, CASSYs cassys, bool single) {
			int cassyIndex = single ? 0 : XmlConvert.ToInt32(xml.GetAttribute("cassy") ?? "0");
			int ab = XmlConvert.ToInt32(xml.GetAttribute("ab") ?? "0");
			int sensorBox = XmlConvert.ToInt32(xml.GetAttribute("box") ?? "0");
			bool slot = XmlConvert.ToBoolean(xml.GetAttribute("slot") ?? "false");
			CASSY cassy = cassyIndex >= 0 && cassyIndex < cassys.Count ? cassys[cassyIndex] : null;
			CASSYIO io = cassy == null ? null : this[cassy, ab, slot];
			if (cassy != null && (io == null || io.SensorBox != sensorBox)) {
				CASSYIO newIO = CASSYIO.Create(cassy, ab, slot, sensorBox);
				if (io == null) {
					Insert(cassy == cassys[cassys.Count - 1] ? null : cassys[cassys.IndexOf(cassy) + 1], newIO);
					io = newIO;
				}
				else if (newIO.GetType() != io.GetType()) {
					this[IndexOf(io)] = newIO;
					io = newIO;
				}
			}
			if (io == null) {
				xml.Skip();
				return;
			}
			for (int i = 0; i < xml.AttributeCount; i++) {
				xml.MoveToAttribute(i);
				switch (xml.Name) {
					case "cassy":
					case "ab":
					case "box":
					case "slot":
						break;
					default:
						io.ReadAttribute(xml);
						break;
				}
			}
			xml.MoveToElement();
			var selected = new List<CASSYQuantity>();
			if (xml.IsEmptyElement) {
				xml.Skip();
			}
			else {
				xml.ReadStartElement();
				xml.MoveToContent();
				for (int i = 0; xml.NodeType == XmlNodeType.Element && xml.Name == "quantity"; i++) {
					if (i < io.Count) {
						if (XmlConvert.ToBoolean(xml.GetAttribute("selected") ?? "false")) {
							selected.Add(io[i]);
						}
						io[i].Read(xml);
					}
					else {
						xml.Skip();
					}
					xml.MoveToContent();
				}
				xml.ReadEndElement();
			}
			foreach (var quantity in io.SelectedQuantities.ToArray()) {
				io.Unselect(quantity);
			}
			foreach (var quantity in selected) {
				io.Select(quantity, true);
			}
			CASSYQuantity inputQuantity = io.FirstOrDefault(q => q.MeasurementOriginOfInput);
			if (inputQuantity != null) {
				io.Measurement = inputQuantity.Measurement;
				io.Origin = inputQuantity.Origin;
			}
		}
		#endregion
	}
}
