/*
 * Base for device streams that read and write but have no seeking or position, with buffer-discard
 * hooks that do nothing unless a subclass overrides them.
 */
using System;
using System.IO;

namespace WELVAVEX.Communication
{
    public abstract class DeviceStream : Stream
    {
        private long length = 0;
        
        public abstract bool IsOpen { get; }

        public override bool CanRead { get { return true; } }

        public override bool CanWrite { get { return true; } }

        public override bool CanSeek { get { return false; } }

        public virtual void DiscardInBuffer()
        {
        }

        public virtual void DiscardInBuffer(int size)
        {
        }
        
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotImplementedException();
        }

        public override long Position { 
            get { throw new NotImplementedException(); } 
            set { throw new NotImplementedException(); } 
        }

        /// <summary>
        /// Returns only the last SetLength value; it does not reflect how much data is held.
        /// </summary>
        public override long Length { get { return length; } }

        public override void SetLength(long value)
        {
            length = value;
        }
    }
}
