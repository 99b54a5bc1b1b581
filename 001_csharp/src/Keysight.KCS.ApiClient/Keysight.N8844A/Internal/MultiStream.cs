/*
 * Reads several streams back to back as one read-only, forward-only stream, opening each stream
 * only when the one before it is exhausted. Suppliers are queued in list order, and Read pulls
 * from the active stream. When that stream returns 0 bytes, Read disposes it and invokes the next
 * supplier. Seeking, writing, length and position are not supported.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Keysight.N8844A.Internal
{
    public class MultiStream : Stream
    {
        /// <summary>
        /// Suppliers not yet opened, in the order given; each is dequeued and invoked at most once.
        /// </summary>
        private readonly Queue<Func<Stream>> _streamSuppliers;
        /// <summary>
        /// Stream currently being read; null before the first read and after one is exhausted.
        /// </summary>
        private Stream _activeStream;

        public MultiStream(List<Func<Stream>> streamSuppliers)
        {
            // Copies the list into a queue, so later changes to the caller's list do not affect
            // reading.
            _streamSuppliers = new Queue<Func<Stream>>(streamSuppliers);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (_activeStream != null)
            {
                _activeStream.Dispose();
            }
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override void Flush()
        {
            throw new NotImplementedException();
        }

        public override long Length
        {
            get { throw new NotImplementedException(); }
        }

        public override long Position
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        private bool AdvanceStream()
        {
            if (_activeStream != null)
            {
                _activeStream.Dispose();
            }

            if (_streamSuppliers.Count == 0)
            {
                return false;
            }

            _activeStream = _streamSuppliers.Dequeue().Invoke();
            return true;
        }

        /// <summary>
        /// This method does not check the length of the buffer.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            // On the first read, or after a stream is exhausted, opens the next stream; with no
            // suppliers left, returns 0 to signal end of data.
            if (_activeStream == null && !AdvanceStream())
            {
                return 0;
            }
            // Returns only what the current stream yields, so a call may return fewer than count
            // bytes even when more streams remain.
            int bytesRead = _activeStream.Read(buffer, offset, count);
            if (bytesRead == 0) // if no bytes were read, move on to the next stream
            {
                _activeStream.Dispose();
                _activeStream = null;
                // Recursion retries the same buffer range with the next supplier; each empty
                // stream in a row adds one call level, and an empty queue ends it with 0.
                bytesRead += Read(buffer, offset, count);
            }
            return bytesRead;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotImplementedException();
        }

        public override void SetLength(long value)
        {
            throw new NotImplementedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotImplementedException();
        }
    }
}
