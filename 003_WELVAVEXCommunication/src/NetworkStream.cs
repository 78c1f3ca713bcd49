/*
 * Wraps a connected TCP socket as a DeviceStream. A background loop copies each chunk from the
 * socket into a growable buffer under a mutex and signals readEvent. Read waits at most 10 ms for
 * that signal, then hands out whatever is buffered and shifts the rest to the buffer's front. A
 * negative read length reserves bytes to drop before the next copy. Close clears both streams,
 * which stops the loop at its next check and makes later Read and Write calls report
 * SERVER_CONNECTION_CLOSED through DeviceManager.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Threading;
using Sockets.Plugin;

namespace WELVAVEX.Communication
{
    public class NetworkStream : DeviceStream
    {
        System.IO.Stream readStream, writeStream;

        private TcpSocketClient client;

        /// <summary>
        /// Guards asyncReadBuffer and asyncBytesRead between the reader loop and Read.
        /// </summary>
        private Mutex mutex = new Mutex();

        private AutoResetEvent readEvent = new AutoResetEvent(false);

        /// <summary>
        /// Holds the bytes not yet handed out, always starting at index 0; it grows as needed and
        /// is never shrunk.
        /// </summary>
        private byte[] asyncReadBuffer = new byte[1000];

        /// <summary>
        /// Receives each socket chunk before filtering, so the VNC check sees the chunk from index
        /// 0.
        /// </summary>
        private byte[] pendingReadBuffer = new byte[1000];

        private int asyncBytesRead = 0;

        /// <summary>
        /// Bytes still to skip; set by Read with a negative length and used up as data arrives.
        /// </summary>
        private int discardBytes = 0;

        private bool doVncCheck = true;

        public override bool IsOpen
        {
            get
            {
                return true;
            }
        }

        public NetworkStream(TcpSocketClient client)
        {
            readStream = client.ReadStream;
            writeStream = client.WriteStream;
            this.client = client;
            
            // Started without awaiting; it runs until the socket ends or Close clears readStream.
            StreamReadAsyncContinously();
        }
        public override void Flush()
        {
            writeStream.Flush();
        }

        public Task Close()
        {
            readStream = null;
            writeStream = null;
            return client.DisconnectAsync();
        }

        /// <summary>
        /// Setting the count to zero is enough, because the next append writes from index 0 again.
        /// </summary>
        public override void DiscardInBuffer()
        {
            // dispose intern buffer
            asyncBytesRead = 0;
        }

        private void DiscardBytesInBuffer(int bytes)
        {
            DeleteFromBuffer(ref asyncReadBuffer, bytes, ref asyncBytesRead);
        }

        public override int Read(byte[] buffer, int offset, int maxLength)
        {
            if (readStream == null)
            {
                DeviceManager.Instance.ErrorDevice(new CommunicationException(CommunicationError.SERVER_CONNECTION_CLOSED));
                return 0;
            }
            
            if(maxLength < 0)
            {
                // Example: Read(buf, 0, -5) returns 0, and the next 5 buffered bytes are dropped,
                // either now or as they arrive.
                discardBytes += -maxLength;
                return 0;
            }

            // The 10 ms wait bounds how long a caller blocks; a result of 0 means no data yet, not
            // end of stream.
            if (asyncBytesRead == 0)
                readEvent.WaitOne(10);

            if (asyncBytesRead > 0)
            {
                mutex.WaitOne();

                // Example: 8 bytes held, 5 to discard and maxLength 10: 5 bytes are dropped, 3 are
                // copied, and no discards remain.
                int skipBytes = Math.Min(discardBytes, asyncBytesRead);
                DiscardBytesInBuffer(skipBytes);
                discardBytes -= skipBytes;

                int copyBytes = Math.Min(asyncBytesRead, maxLength);

                Array.Copy(asyncReadBuffer, 0, buffer, offset, copyBytes);

                DeleteFromBuffer(ref asyncReadBuffer, copyBytes, ref asyncBytesRead);

                mutex.ReleaseMutex();

                return copyBytes;
            }
                
            return 0;
        }

        private async void StreamReadAsyncContinously()
        {
            int read;
            try
            {
                while (readStream != null && (read = await readStream.ReadAsync(pendingReadBuffer, 0, pendingReadBuffer.Length).ConfigureAwait(false)) != 0)
                    CopyPendingBytesToAsyncReadBuffer(VncFilter(read));
            }
            catch { }
        }

        private void CopyPendingBytesToAsyncReadBuffer(int byteCount)
        {
            mutex.WaitOne();

            if(asyncBytesRead + byteCount > asyncReadBuffer.Length)
            {
                // Grows to exactly the size needed, e.g. 900 bytes held plus 300 new gives 1200.
                Array.Resize(ref asyncReadBuffer, asyncBytesRead + byteCount);
            }
            
            Array.Copy(pendingReadBuffer, 0, asyncReadBuffer, asyncBytesRead, byteCount);
            asyncBytesRead += byteCount;

            mutex.ReleaseMutex();

            // Wakes a Read that is waiting in its 10 ms poll.
            readEvent.Set();
        }

        private void DeleteFromBuffer(ref byte[] buffer, int length, ref int bufferBytesRead)
        {
            // Array.Copy handles the overlap; e.g. with 10 bytes held and 4 deleted, bytes 4 to 9
            // move to 0 to 5 and the count becomes 6.
            Array.Copy(buffer, length, buffer, 0, bufferBytesRead - length);

            bufferBytesRead = bufferBytesRead - length;
        }

        private int VncFilter(int bytesRead)
        {
            if (doVncCheck)
            {
                // throw out "RFB 003.003\n" which is sent by some VNC server services but we don't care
                byte[] VNC_FILTER = System.Text.Encoding.UTF8.GetBytes("RFB 003.003\n");

                // Removes a banner at the start of a chunk, and keeps removing while further
                // banners follow back to back.
                while (bytesRead >= VNC_FILTER.Length && pendingReadBuffer.Take(VNC_FILTER.Length).SequenceEqual(VNC_FILTER))
                {
                    DeleteFromBuffer(ref pendingReadBuffer, VNC_FILTER.Length, ref bytesRead);
                }

                // The check stays on after a chunk that held only banners and ends at the first
                // chunk with real data.
                if (bytesRead > 0)
                {
                    doVncCheck = false;
                }
            }

            return bytesRead;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (writeStream == null)
            {
                DeviceManager.Instance.ErrorDevice(new CommunicationException(CommunicationError.SERVER_CONNECTION_CLOSED));
                return;
            }
            
            Task<int> t = Task.FromResult(0);

            try
            {
                writeStream.Write(buffer, offset, count);
            }
            catch (System.IO.IOException)
            {
                // A failed write closes the socket, so later Read and Write calls also report the
                // closed connection.
                Close().Wait();
                DeviceManager.Instance.ErrorDevice(new CommunicationException(CommunicationError.SERVER_CONNECTION_CLOSED));
            }
            catch (ArgumentOutOfRangeException)
            {
                // Bad arguments or an already disposed stream drop the write without reporting an
                // error.
                return;
            }
            catch (ObjectDisposedException)
            {
                return;
            }
        }
    }
}
