/*
 * Wraps the stream a transfer reads from and passes reads straight through, counting the bytes as
 * they go. After each read that got data, it hands the count to a callback. It updates the item's
 * position and average speed at most every 200 ms, and once more at the end of the stream. It is
 * read-only and cannot seek.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace FTPRushCore.Transfer
{
    /// <summary>
    /// The read side of a relayed transfer: counts what passes, shows it on the item a few times a
    /// second and lets the manager hold reads back to the speed limit.
    /// </summary>
    internal class ProgressStream : Stream
    {
        private readonly Stream _inner;
        private readonly Models.TransferItem _item;
        private readonly long _offset;
        private readonly Action<int> _onRead;
        private readonly Stopwatch _watch = Stopwatch.StartNew();
        private long _read;
        private long _shown;

        public ProgressStream(Stream inner, Models.TransferItem item, long offset, Action<int> onRead)
        {
            _inner = inner;
            _item = item;
            _offset = offset;
            _onRead = onRead;
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        /// <summary>
        /// The part still to move: the item's Size less the resume offset. For example, a 1000-byte
        /// file resumed at 400 gives 600.
        /// </summary>
        public override long Length => _item.Size - _offset;

        public override long Position
        {
            get { return _read; }
            set { throw new NotSupportedException(); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int n = _inner.Read(buffer, offset, count);
            _read += n;
            // The callback runs on this reading thread, so a callback that sleeps holds this Read
            // back.
            if (n > 0)
                _onRead(n);
            long now = _watch.ElapsedMilliseconds;
            // A read of zero bytes marks the end of the stream and forces a last update, even
            // inside the 200 ms window.
            if (n == 0 || now - _shown >= 200)
            {
                _shown = now;
                // The position shown includes the offset. The speed is this stream's bytes over
                // the milliseconds since it was built, in bytes per second: 500000 bytes after
                // 2000 ms gives 250000. Math.Max keeps the first millisecond from dividing by
                // zero.
                _item.SetProgress(_offset + _read, _read * 1000.0 / Math.Max(1, now));
            }
            return n;
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            // Disposing the wrapper also disposes the stream it wraps.
            if (disposing)
                _inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
