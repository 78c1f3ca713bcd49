using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using WELVAVEX.Api.IOs;
using WELVAVEX.Api.Ports;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using WELVAVEX.Communication;


namespace WELVAVEX.Api
{
	/// <summary>
	/// This class is responsible that the device can be used in a split thread.
	/// </summary>
	public class ThreadedDevice
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WELVAVEX.Api.ThreadedDevice"/> class.
		/// </summary>
		public ThreadedDevice()
		{
			// Inputs are created once here and reused for every device; Init and LoadFromXml
			// refill this same collection instead of replacing it.
			cassyios = new IOs.CASSYIOs();

			// register on DeviceManager
			DeviceManager.Instance.DeviceOpened += new System.EventHandler<DeviceNode>(DeviceManager_Opened); 
			DeviceManager.Instance.DeviceClosed += new System.EventHandler<DeviceNode>(DeviceManager_Closed);

			// Initial count of one makes this a mutex guarding cassyios against concurrent Init
			// and LoadFromXml.
			deviceSemaphore = new SemaphoreSlim(1);
		}

		/// <summary>
		/// Gets the current CASSY (physical or virtual).
		/// </summary>
		/// <value>The current CASSY.</value>
		public CASSY CurrentCASSY { get; private set; }

		/// <summary>
		/// Occurs when the active CASSY is about to be closed.
		/// </summary>
		public event EventHandler CASSYClosed;

		/// <summary>
		/// Occurs when a new physical CASSY is ready and opened successfully.
		/// </summary>
		public event EventHandler<CASSYReadyEventArgs> CASSYReady;

		/// <summary>
		/// Occurs when a CASSY is initialized.
		/// </summary>
		public event EventHandler CASSYInitialized;

		/// <summary>
		/// Starts true so Init only rebuilds the inputs after a physical device of a different
		/// type, or with no virtual one, has been opened.
		/// </summary>
		private bool initialized = true;

		private ScanMode scanMode = ScanMode.ConvertAll;
		private IOs.CASSYIOs cassyios;

		/// <summary>
		/// Gets a list of all inputs (CASSYIO objects).
		/// </summary>
		/// <value>The inputs.</value>
		public IOs.CASSYIOs Inputs
		{ 
			get
			{ 
				return cassyios;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the device is conntected.
		/// </summary>
		/// <value><c>true</c> if this instance is conntected; otherwise, <c>false</c>.</value>
		public bool IsConnected
		{
			get
			{
				// Counts as connected while a loaded setup is being moved onto the physical
				// device, so callers do not see a gap during the swap.
				return cassyMoving || (CurrentCASSY != null && CurrentCASSY.IsOpen);
			}
		}

		/// <summary>
		/// Adds the values currently measured by each quantity in Inputs to its lists.
		/// </summary>
		public void AddCurrentValue()
		{
			// Time is stored in seconds since OscilloscopeStartTime, e.g. 2.5 s after start adds
			// 2.5, and is added before the values so each value list stays aligned with the time
			// list. The start is read first: with no times yet it becomes now, and the first time 0.
			DateTime start = cassyios.OscilloscopeStartTime;
			cassyios.AddTime((DateTime.Now - start).TotalSeconds);
			foreach (var cassyio in cassyios)
			{
				foreach (var cassyquantity in cassyio)
				{
					cassyquantity.values.Add(cassyquantity.Value);
				}
			}
		}


		public SemaphoreSlim deviceSemaphore { get; private set; }

		public async Task CloseCASSY()
		{
			// Subscribers are notified even when no device is current, so they can reset
			// regardless.
			CASSYClosed?.Invoke(this, EventArgs.Empty);
			if (CurrentCASSY == null) return;

			DeviceNode node = CurrentCASSY.Node;
			CurrentCASSY = null;
			// The closed physical device is kept as the virtual one so its configuration is still
			// available for saving or a later reconnect.
			virtualCASSY = physicalCASSY;
			physicalCASSY = null;
			await DeviceManager.Instance.CloseAsync(node).ConfigureAwait(false);
		}

		private async Task CancelCASSY(DeviceNode node)
		{
			CASSYClosed?.Invoke(this, EventArgs.Empty);
			await DeviceManager.Instance.CloseAsync(node);
		}

		/// <summary>
		/// Initilalizes each input after splitting of a thread
		/// </summary>
		public async Task<Boolean> Init()
		{
			if(!initialized)
			{
				try {
					await deviceSemaphore.WaitAsync ().ConfigureAwait (false);
					cassyios.Clear();
					// physicalCASSY must be set by DeviceManager_Opened before this runs; a null
					// here is caught and reported as false.
					physicalCASSY.InsertAllCASSYIO(cassyios);
				}
				catch (Exception)
				{
					return false;
				}
				finally
				{ 
					deviceSemaphore.Release();
				}
				// Set only after the semaphore is released and the refill succeeded, so a failed
				// attempt is retried on the next Init.
				initialized = true;
			}
			CASSYInitialized?.Invoke(this, EventArgs.Empty);
			return true;
		}

		/// <summary>
		/// Save device in expertmode.
		/// </summary>
		/// <param name="xml">XmlWriter</param>
		/// <param name="valueCount">Value count.</param>
		public void SaveToXml(XmlWriter xml, int valueCount)
		{
			xml.WriteStartElement("mobilelab");

			// Falls back to the virtual device after CloseCASSY, so a setup can be saved with
			// nothing connected; both being null throws.
			CASSY c = CurrentCASSY ?? virtualCASSY;
			xml.WriteAttributeString("cassy", XmlConvert.ToString((int)c.CASSYClassType));

			if (c.CASSYClassType == CASSYTypes.Mobile2)
			{
				// special CASSY Power or measure box handling
				// When we have a unipolar upm, but only a bipolar upm saved we write both upms
				var apos = cassyios.First(x => x.AB == 0);
				var bpos = cassyios.First (x => x.AB == 1);
				var a = cassyios.First (x => x.AB == 4);
				var alt =cassyios.FirstOrDefault (x => x.AB == 6);
				var balt = cassyios.FirstOrDefault (x => x.AB == 7);
				if (a.SelectedQuantities.Count > 0)
				{
					xml.WriteAttributeString ("k", XmlConvert.ToString (true));
				} 
				if (apos.SelectedQuantities.Count > 0 && apos.SensorBox != 0)
				{
					xml.WriteAttributeString ("a", XmlConvert.ToString (apos.SensorBox));
				} else if (alt != null && alt.SelectedQuantities.Count > 0) {
					xml.WriteAttributeString ("a", XmlConvert.ToString(alt.SensorBox));
				}
				if (bpos.SelectedQuantities.Count > 0 && bpos.SensorBox != 0)
				{ 
					xml.WriteAttributeString ("b", XmlConvert.ToString (bpos.SensorBox));
				} else if (balt != null && balt.SelectedQuantities.Count > 0) {
					xml.WriteAttributeString ("b", XmlConvert.ToString(balt.SensorBox));
				}
			}
			xml.WriteAttributeString ("valuecount", XmlConvert.ToString (valueCount));
			xml.WriteAttributeString ("name", "PelvoTia");
			cassyios.Write(xml);
		}

		CASSY virtualCASSY;
		CASSY physicalCASSY;


		/// <summary>
		/// Load Device from Xml Stream.
		/// </summary>
		/// <param name="xml">XmlReader XML Data.</param>
		public async Task LoadFromXml(XmlReader xml)
		{
			try
			{
				await deviceSemaphore.WaitAsync ();
				CASSYTypes type = (CASSYTypes)XmlConvert.ToInt32 (xml.GetAttribute ("cassy"));
				xml.ReadStartElement ("mobilelab");

				// flag must be set before the virtual CASSY is created
				if (physicalCASSY != null) cassyMoving = true;

				// The loaded device is built on the shared cassyios, so the inputs are refilled
				// from the file.
				CASSYs cassys = new CASSYs (xml, type, cassyios);
				virtualCASSY = cassys[0];

				// we need to move port and scanMode from physical to virtual device and virtual to physical
				if (physicalCASSY != null)
				{
					scanMode = ScanMode.ConvertPossible;
					virtualCASSY.TakePortFrom(physicalCASSY);
					CurrentCASSY = virtualCASSY;
					physicalCASSY.Dispose();
					// The loaded device takes over the physical role and port; the old physical
					// object is disposed and no virtual scan is started.
					physicalCASSY = virtualCASSY;
					virtualCASSY = null;
					cassyMoving = false;
					InitRangesReadCalibration();
					return;
				}
				CurrentCASSY = virtualCASSY;
				startVirtualScan();
			}
			finally
			{
				deviceSemaphore.Release();
			}
		}

		private void startVirtualScan()
		{
			virtualScanTokenSource = new CancellationTokenSource();
			scanMode = ScanMode.ConvertPossible;

			// start endless loop to proceed scan with emulated CASSY
			virtualScanTask = Task.Run (
				async () => 
				{
					// Only cancellation ends this loop; the token is checked after each posted
					// update, so one more tick may run after Cancel.
					while (true)
					{
						await Task.Delay (1000);
						Device.BeginInvokeOnMainThread(
							() =>
							{
								foreach (var input in cassyios)
								{
									try
									{
										// Exceptions from a single input are swallowed so one
										// failing input does not stop updates for the others.
										input.OnTranslateComplete();
									} catch (Exception)
									{
									}
								}
							});
						if (virtualScanTokenSource.Token.IsCancellationRequested)
						{
							virtualScanTokenSource.Token.ThrowIfCancellationRequested();
						}
					}
				}, virtualScanTokenSource.Token);
		}

		/// <summary>
		/// Scan of cyclic data forever (main loop of device).
		/// </summary>
		/// <returns><c>true</c>, if scan was successfully, <c>false</c> otherwise.</returns>
		public async Task<bool> Scan()
		{
			if (await cassyios.Scan(scanMode))
			{
				Boolean result = true;
				// Once every sensor box is recognised, the full conversion is done only while no
				// times are recorded yet; after that only the important values are converted.
				if (cassyios.All(x => x.SensorBoxValid))
				{
					scanMode = (cassyios.Times.Count == 0) ? ScanMode.ConvertAll : ScanMode.ConvertImportant;
				}
				else if (scanMode == ScanMode.ConvertPossibleBeforeQuestion)
				{
					scanMode = ScanMode.ConvertPossibleAfterQuestion;
					// Reports false once so the caller can react before the next scan continues in
					// the after-question mode.
					result = false;
				}
				else if (scanMode == ScanMode.ConvertPossibleAfterQuestion && cassyios.Times.Count == 0)
				{
					scanMode = ScanMode.ConvertAll;
				}
				foreach (var input in cassyios)
				{
					input.OnTranslateComplete();
				}
				return result;
			}
			else return false;
		}

		void DeviceManager_Closed(object sender, DeviceNode e)
		{
			lock (this)
			{
				// Tells a pending DeviceManager_Opened retry loop to give up.
				deviceManagerClosedMeanwhile = true;
			}
			startVirtualScan();
		}

		private async void DeviceManager_Opened(object sender, DeviceNode node)
		{
			lock (this)
			{
				deviceManagerClosedMeanwhile = false;
			}
			CASSY newCASSY = CASSYs.Create((CASSYTypes)node.CASSYType, null);
			if (newCASSY != null)
			{
				newCASSY.Node = node;

				// wait until endless CASSY speaks with us until a timeout
				// because we have no other way to read some information from CASSY
				for (uint tryCount = 0; tryCount < 5; tryCount++)
				{
					int connectedCASSYType = (int)await Task.Run(() => newCASSY.CASSYType);
					int hardwareVersion = await Task.Run (() => newCASSY.HardwareVersion);

					// we have received the correct information from the CASSY ok
					if (connectedCASSYType == newCASSY.Node.CASSYType && hardwareVersion > -1)
					{
						newCASSY.Node.HardwareVersion = hardwareVersion;
						break;
					}

					// we cannot receive the correct information from the CASSY. so cancel here
					if (tryCount == 4)
					{
						await CancelCASSY(node);
						return;
					}
					await Task.Delay(1000);
					if (deviceManagerClosedMeanwhile) return;
				}

				// if we come here, we are ready to go
				physicalCASSY = newCASSY;

				// The swap touches state the UI reads, so it runs on the main thread.
				Device.BeginInvokeOnMainThread(
					async () => {
						if (virtualCASSY != null)
						{
							// move port and scanMode from virtual device to physical and close the virtual device
							if (physicalCASSY.CASSYClassType == virtualCASSY.CASSYClassType)
							{
								scanMode = ScanMode.ConvertPossible;
								virtualCASSY.TakePortFrom(physicalCASSY);
								physicalCASSY = virtualCASSY;
								InitRangesReadCalibration();
							}
							else
							{
								// dispose virtual CASSY (it has allocated memory)
								virtualCASSY.Dispose();
								initialized = false;
								scanMode = ScanMode.ConvertAll;
							}
							virtualCASSY = null;

							// stop virtual data scan task
							virtualScanTokenSource.Cancel();
							try
							{
								// Awaiting ends the virtual scan before the physical device
								// becomes current; its cancellation exception is expected.
								await virtualScanTask;
							} catch (OperationCanceledException)
							{
							}
						}
						else
						{
							initialized = false;
						}
						CurrentCASSY = physicalCASSY;
						CASSYReady?.Invoke(this, new CASSYReadyEventArgs() { CASSY = CurrentCASSY });
					});
			} else {
				await CancelCASSY(node);
			}
		}

		/// <summary>
		/// Needed after a port move because ranges and calibration belong to the newly attached
		/// hardware.
		/// </summary>
		void InitRangesReadCalibration()
		{
			foreach (var input in cassyios)
			{
				input.InitRanges();
				foreach (var quantity in input)
				{
					quantity.ReadCalibration();
				}
			}
		}

		CancellationTokenSource virtualScanTokenSource = new CancellationTokenSource();
		bool cassyMoving;
		Task virtualScanTask;
		bool deviceManagerClosedMeanwhile;
	}

	/// <summary>
	/// ObservableCollection that, while paused, merges consecutive Add or Replace notifications
	/// into one and sends it when the pause ends.
	/// </summary>
	public class PausedObservableCollection<T> : ObservableCollection<T>
	{
		public bool PauseNotification
		{
			get
			{
				return suppressNotification;
			}
			set
			{
				suppressNotification = value;
				// Resuming flushes any batched notification right away.
				if (!suppressNotification)
				{
					sendMissing();
				}
			}
		}

		public void AddRange(IEnumerable<T> list)
		{
			if (list == null)
				throw new ArgumentNullException("list");

			suppressNotification = true;

			foreach (T item in list)
			{
				Add(item);
			}
			suppressNotification = false;
			adding = new List<T>();
			// A single Reset replaces the individual notifications; anything batched is dropped
			// because the Reset covers it.
			OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
		}

		protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (suppressNotification)
			{
				switch (e.Action)
				{
					case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
						action = e.Action;
						// A batch only covers contiguous indexes; a change that does not follow
						// the last one flushes the current batch first, e.g. index 3 with two
						// items expects the next at 5.
						if (e.NewStartingIndex != index + adding.Count && adding.Count > 0)
						{
							sendMissing();
						}
						if (adding.Count == 0)
						{
							index = e.NewStartingIndex;
						}
						adding.AddRange(e.NewItems.Cast<T>());
						break;
					case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
						action = e.Action;
						if (e.NewStartingIndex != index + adding.Count && adding.Count > 0)
						{
							sendMissing();
						}
						if (adding.Count == 0)
						{
							index = e.NewStartingIndex;
						}
						adding.AddRange(e.NewItems.Cast<T>());
						break;
					// Remove, Move and Reset pass straight through while paused, ahead of any
					// batched additions.
					default:
						base.OnCollectionChanged(e);
						break;
				}
			}
			else
			{
				base.OnCollectionChanged(e);
			}
		}

		List<T> adding = new List<T>();
		int index = -1;
		System.Collections.Specialized.NotifyCollectionChangedAction action;
		bool suppressNotification;

		private void sendMissing()
		{
			if (adding.Count > 0)
			{
				System.Collections.Specialized.NotifyCollectionChangedEventArgs eventArgs;
				switch (action)
				{
					case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
						eventArgs = new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, adding, index);
						break;
					case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
						eventArgs = new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Replace, adding, adding, index);
						break;
					default:
						throw new NotSupportedException();
				}
				base.OnCollectionChanged(eventArgs);
				// A new list is used because the sent event args keep a reference to the old one.
				adding = new List<T>();
			}
		}
	}
}
