/*
 * Builds one framed command for a CASSY device, sends it, and waits for its reply while holding
 * the device's mutex from construction until Dispose. The constructor writes the frame header and
 * command byte. Callers then append parameters with the Add methods, call Send, read reply fields
 * with the Get methods at byte offsets, and finally dispose. Send accepts a reply only if it
 * carries the expected sequence byte where one applies. It then decodes range and button flags
 * from the reply's first byte. Integers travel most significant byte first and floats least
 * significant byte first, whatever the host byte order.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using WELVAVEX.Communication;

namespace WELVAVEX.Api {
	/// <summary>
	/// Each instance owns the device mutex for its lifetime, so it must be disposed even when Send
	/// fails.
	/// </summary>
	public class CASSYBuffer : IDisposable {
		/// <summary>
		/// Milliseconds added to every reply wait that is not a broadcast, not only on wireless
		/// links.
		/// </summary>
		internal const int BluetoothWiFiTimeout = 5000;

		/// <summary>
		/// Static and so shared by all instances, kept in 0..31 and advanced once per Bluetooth or
		/// LAN frame.
		/// </summary>
		private static int sequenceNumber;
		private CASSY cassy;
		private byte[] inputBuffer;
		private byte[] outputBuffer;
		private int inputBufferSize;
		private int outputBufferSize;
		/// <summary>
		/// Offset of the escape byte that opens the command; offset +1 is the device address byte
		/// and +2 is the command byte.
		/// </summary>
		private int outputBufferCommandStartIndex;
		/// <summary>
		/// Zero on other connections, so on those any reply starting with a sequence-like byte is
		/// rejected.
		/// </summary>
		private int expectedSequenceNumber;
		private bool mutexDisposed;

		/// <summary>
		/// Indexed by cassy.Index to get the address byte; an out-of-range index gives 0.
		/// </summary>
		private byte[] codes = new byte[] { 0, 0xFF, 0xFE, 0xFC, 0xF8, 0xF0, 0xE0, 0xC0, 0x80 };

		public int InputBufferSize {
			get { return this.inputBufferSize; }
		}

		public CASSYBuffer( CASSY cassy, int command, int answerSize ) {
			this.cassy = cassy;

			// If the mutex is disposed or abandoned, the flag makes Send refuse to transmit
			// instead of throwing here.
			try {
				cassy.Mutex.WaitOne();
			} catch ( ObjectDisposedException ) {
				this.mutexDisposed = true;
			} catch ( AbandonedMutexException ) {
				this.mutexDisposed = true;
			}

			this.inputBuffer = new byte[answerSize];
			this.outputBuffer = new byte[100];

			if ( cassy.Connection == Connection.Lan ) {
				this.outputBuffer[this.outputBufferSize++] = 27;
				this.outputBuffer[this.outputBufferSize++] = 0xFF;
			}

			if ( cassy.Connection == Connection.Bluetooth || cassy.Connection == Connection.Lan ) {
				this.outputBuffer[this.outputBufferSize++] = 27;
				// The 0x20 bit lets Send tell this byte apart from a status byte, e.g. sequence 5
				// goes out as 0x25.
				this.outputBuffer[this.outputBufferSize++] = (byte)( 0x20 | CASSYBuffer.sequenceNumber );

				this.expectedSequenceNumber = 0x20 | CASSYBuffer.sequenceNumber;

				CASSYBuffer.sequenceNumber = ( CASSYBuffer.sequenceNumber + 1 ) & 0x1F;
			}

			this.outputBufferCommandStartIndex = this.outputBufferSize;

			this.outputBuffer[this.outputBufferSize++] = 27;
			this.outputBuffer[this.outputBufferSize++] = cassy.Index >= 0 && cassy.Index < this.codes.Length ? this.codes[cassy.Index] : (byte)0;
			this.outputBuffer[this.outputBufferSize++] = (byte)command;

			// A command value of 27 equals the escape byte, so it is doubled just as AddByte does
			// for data.
			if ( command == 27 ) {
				this.outputBuffer[this.outputBufferSize++] = 27;
			}
		}

		public void Dispose() {
			this.Dispose( true );
			GC.SuppressFinalize( this );
		}

		protected virtual void Dispose( Boolean disposing ) {
			if ( disposing ) {
				try {
					this.cassy.Mutex.ReleaseMutex();
				} catch ( ObjectDisposedException ) {
				}
			}
		}

		public Boolean Read() {
			// Appends into the free tail of the buffer, so partial replies accumulate over calls;
			// returns true if any byte arrived.
			Int32 count = this.cassy.Read( this.inputBuffer, this.inputBufferSize, this.inputBuffer.Length - this.inputBufferSize );
			this.inputBufferSize += count;
			return count > 0;
		}

		public void Reset( Int32 maxBufferSize ) {
			this.inputBuffer = new Byte[maxBufferSize];
			this.inputBufferSize = 0;
		}

		/// <summary>
		/// Shifts the remaining bytes left by count, dropping the first count bytes.
		/// </summary>
		public void Flush( Int32 count ) {
			for ( Int32 i = 0; i < this.inputBufferSize - count; i++ ) {
				this.inputBuffer[i] = this.inputBuffer[i + count];
			}

			this.inputBufferSize -= count;
		}

		public Boolean Send( Boolean toAll ) {
			return this.Send( 100, toAll );
		}

		public Boolean Send() {
			return this.Send( 100, false );
		}

		public Boolean Send( Int32 maxTime ) {
			return this.Send( maxTime, false );
		}

		private Boolean Send( Int32 maxTime, Boolean toAll ) {
			// Flags are cleared first so a failed or broadcast send leaves none set from an
			// earlier reply.
			this.cassy.UnderRange = this.cassy.UnderRange3 = this.cassy.OverRange = false;
			this.cassy.UnderRangeB = this.cassy.UnderRangeB3 = this.cassy.OverRangeB = false;

			if ( this.mutexDisposed || this.cassy.Index < 0 || this.cassy.Index > 8 || !this.cassy.IsOpen || this.outputBuffer[this.outputBufferCommandStartIndex + 2] >= 0x10 && ( !this.cassy.Valid || this.cassy.FirmwareStatus == FirmwareStates.Error ) ) {
				// the CASSY handle is invalid (can happen if an outdated hardware event or message from a previous instance is still pending)
				// (if the firmware is being updated and the command is not GETDATA)
				return false;
			}

			// A broadcast replaces the address byte with 0 and then waits for no reply.
			if ( toAll ) {
				this.outputBuffer[this.outputBufferCommandStartIndex + 1] = 0;
			}

			this.cassy.Write( this.outputBuffer, this.outputBufferSize );

			if ( toAll || this.inputBuffer.Length == 0 ) {
				// the else path is too fast for the CASSY
				Thread.Sleep( 25 );
				return true;
			}

			switch ( this.cassy.FirstCASSY.Pid ) {
			case Pids.CASSY2:
				if ( this.cassy.Index > 1 ) {
					// Adds about one millisecond per 3.84 frame bytes, capped at 1024 bytes; a
					// 100-byte frame adds 26 ms.
					maxTime += ( Int32 )( Math.Min( 1024, this.outputBufferSize ) / 3.84 );
				}

				break;

			case Pids.MobileCASSY:
				// a command takes around 90-100ms when one CASSY is connected
				// a command takes around 170-175ms when two CASSY are connected
				// a command takes around 240-245ms when three CASSY are connected
				// a command takes around 380ms when more than three CASSY are connected
				maxTime *= 2;
				break;
			}

			// wait time added for ports with high latency (e.g. bluetooth)
			maxTime += CASSYBuffer.BluetoothWiFiTimeout;

			// workaround for issue with first digital input measuring on onboard USB host on Das Android.
			if ( this.cassy.Connection == Connection.Usb && this.cassy.UsbIdle ) {
				maxTime += 1000;
				this.cassy.UsbIdle = false;
			}

			Stopwatch timeout = new Stopwatch();
			timeout.Start();

			Boolean delayed = false;
			// Every Read that returns bytes restarts the stopwatch. After maxTime first passes,
			// only one more empty Read is allowed before the timeout is reported.
			while ( this.inputBufferSize < this.inputBuffer.Length ) {
				if ( this.Read() ) {
					timeout.Reset();
					timeout.Start();
					delayed = false;
				} else if ( timeout.ElapsedMilliseconds > maxTime ) {
					if ( delayed ) {
						// detect a timeout once again after a delay when maxTime is exceeded
						DeviceManager.Instance.SetTimeout();
						return false; // timeout
					}

					delayed = true; // restart timeout counter
				}

				// reject unexpected status bytes (commands to another room). Some Android tablets get a lot of bad status bytes with 8/9 CASSYs connected.
				if ( this.inputBufferSize > 0 && ( this.inputBuffer[0] & 0b01100000 ) != 0 ) {
					if ( this.inputBuffer[0] != this.expectedSequenceNumber ) {
						return false;
					}

					this.Flush( 1 );
				}

				// not successful. usually only happens during firmware update
				if ( this.inputBufferSize > 0 && this.inputBuffer[0] == 0 ) {
					return false;
				}
			}

			// parse status bytes
			switch ( this.inputBuffer[0] & 0x07 ) {
			case 2:
				this.cassy.OverRange = true;
				break;

			case 3:
				this.cassy.UnderRange = this.cassy.UnderRange3 = true;
				break;

			case 4:
				this.cassy.UnderRange3 = true;
				break;
			}

			// Bits 3 and 4 encode the same states for the second channel.
			switch ( this.inputBuffer[0] & 0x18 ) {
			case 8:
				this.cassy.OverRangeB = true;
				break;

			case 16:
				this.cassy.UnderRangeB = this.cassy.UnderRangeB3 = true;
				break;

			case 24:
				this.cassy.UnderRangeB3 = true;
				break;
			}

			// OR-ed so a press stays set across sends; Send never clears it.
			this.cassy.ButtonPressed |= ( this.inputBuffer[0] & 0x80 ) != 0;

			return true;
		}

		/// <summary>
		/// Copies count big-endian bytes and reverses them on little-endian hosts, e.g. bytes 0x01
		/// 0x02 read by GetInt16 give 258.
		/// </summary>
		private Byte[] ValueToBitConverter( Int32 start, Int32 count ) {
			Byte[] bytes = new Byte[count];

			if ( BitConverter.IsLittleEndian ) {
				for ( Int32 i = 0; i < count; i++ ) {
					bytes[i] = this.inputBuffer[start + count - 1 - i];
				}
			} else {
				for ( Int32 i = 0; i < count; i++ ) {
					bytes[i] = this.inputBuffer[start + i];
				}
			}

			return bytes;
		}

		public Byte GetByte( Int32 index ) {
			return this.inputBuffer[index];
		}

		public Int16 GetInt16( Int32 index ) {
			return BitConverter.ToInt16( this.ValueToBitConverter( index, 2 ), 0 );
		}

		[CLSCompliant( false )]
		public UInt16 GetUInt16( Int32 index ) {
			return BitConverter.ToUInt16( this.ValueToBitConverter( index, 2 ), 0 );
		}

		public Int32 GetInt32( Int32 index ) {
			return BitConverter.ToInt32( this.ValueToBitConverter( index, 4 ), 0 );
		}

		[CLSCompliant( false )]
		public UInt32 GetUInt32( Int32 index ) {
			return BitConverter.ToUInt32( this.ValueToBitConverter( index, 4 ), 0 );
		}

		public Int64 GetInt64( Int32 index ) {
			return BitConverter.ToInt64( this.ValueToBitConverter( index, 8 ), 0 );
		}

		public Double GetFloat( Int32 index ) {
			return ByteArrayToIeee754( this.ValueToBitConverter( index, 4 ) );
		}

		/// <summary>
		/// Reads characters until a zero byte; a reply without one runs past the buffer end.
		/// </summary>
		public String GetString( Int32 index ) {
			StringBuilder builder = new StringBuilder();
			while ( this.inputBuffer[index] != 0 ) {
				builder.Append( ( Char )this.inputBuffer[index++] );
			}

			return builder.ToString();
		}

		private void BitConverterToValue( Byte[] bytes ) {
			if ( BitConverter.IsLittleEndian ) {
				for ( Int32 i = bytes.Length - 1; i >= 0; i-- ) {
					this.AddByte( bytes[i] );
				}
			} else {
				for ( Int32 i = 0; i < bytes.Length; i++ ) {
					this.AddByte( bytes[i] );
				}
			}
		}

		public void AddByte( Int32 value ) {
			// Grows while fewer than two slots are free, because an escaped byte takes two.
			if ( this.outputBufferSize + 2 > this.outputBuffer.Length ) {
				// enough to string larger CASSY-Labs activities to grow
				Array.Resize( ref this.outputBuffer, this.outputBuffer.Length * 2 );
			}

			this.outputBuffer[this.outputBufferSize++] = (Byte)value;

			// The escape byte is always doubled so the device does not read data as a frame start.
			if ( ( Byte )value == 0x1B ) {
				this.outputBuffer[this.outputBufferSize++] = 0x1B;
			}
		}

		public void AddInt16( Int32 value ) {
			this.BitConverterToValue( BitConverter.GetBytes( ( Int16 )( value & 0xFFFF ) ) );
		}

		public void AddInt32( Int32 value ) {
			this.BitConverterToValue( BitConverter.GetBytes( ( Int32 )( value & 0xFFFFFFFF ) ) );
		}

		public void AddFloat( Double value ) {
			this.BitConverterToValue( Ieee754ToByteArray( value ) );
		}

		public void AddHex( Int32 start, Int32 count, Byte[] firmware ) {
			// A negative count sends the whole image from offset 0, and a negative start selects
			// page command 1 with address 0.
			Int32 read = count < 0 ? 0 : start;
			Int32 pageCommand = start < 0 ? 1 : start >= 0x10000 ? 2 : 0;
			if ( start < 0 ) start = 0;
			if ( count < 0 ) count = firmware.Length;

			this.AddByte( count );                              // count
			this.AddInt16( start );                             // address
			this.AddByte( pageCommand );                        // page changing command

			// Negated byte sum, so all sent bytes including the checksum add up to 0 modulo 256.
			// For count 1, address 0x0102, page 0 and data 0x10, the checksum is -20, sent as
			// 0xEC.
			Int32 checksum = -count - ( start & 0xFF ) - ( start >> 8 ) - pageCommand;
			for ( Int32 i = 0; i < count; i++ ) {
				this.AddByte( firmware[read + i] );
				checksum -= firmware[read + i];
			}

			this.AddByte( checksum );
		}

		// little and big Endian compatible
		private static Byte[] Ieee754ToByteArray( Double d ) {
			// Magnitudes at or below 1e-30 or at or above 1e+30, including zero, NaN and
			// infinities, are sent as four zero bytes.
			if ( Math.Abs( d ) > 1e-30 && Math.Abs( d ) < 1e+30 ) {
				// Reversing the single's bytes here, then again in BitConverterToValue on
				// little-endian hosts, sends the least significant byte first on either byte
				// order.
				Byte[] adrem = BitConverter.GetBytes( (Single)d );
				Byte b = adrem[3];
				adrem[3] = adrem[0];
				adrem[0] = b;
				b = adrem[2];
				adrem[2] = adrem[1];
				adrem[1] = b;

				return adrem;
			} else {
				return new byte[] { 0, 0, 0, 0 };
			}
		}

		private static Double ByteArrayToIeee754( Byte[] bytes ) {
			// Undoes the reversal made by ValueToBitConverter in place, so the wire's
			// least-significant-first order is decoded on either host.
			Byte b = bytes[3];
			bytes[3] = bytes[0];
			bytes[0] = b;
			b = bytes[2];
			bytes[2] = bytes[1];
			bytes[1] = b;

			return BitConverter.ToSingle( bytes, 0 );
		}
	}
}
