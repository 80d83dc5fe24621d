/*
 * Wraps a stream of type T and forwards every read, write, seek, flush, length and position call
 * to it unchanged. Subclasses can therefore override only the calls they need to change. The inner
 * stream is owned, so disposing the proxy also disposes it.
 */
using System.IO;

namespace EvneNo {
    /// <summary>
    /// A stream that hands every call on to an inner stream, which it owns.
    /// </summary>
    public class ProxyStream<T>: Stream where T: Stream {
        /// <summary>
        /// A subclass using this constructor must assign Stream before any call is forwarded; only
        /// Dispose copes with it still being null.
        /// </summary>
        protected ProxyStream() {}

        public ProxyStream(T stream) {
            Stream = stream;
        }

        public T Stream { get; protected set; }

        public override bool CanRead => Stream.CanRead;
        public override bool CanSeek => Stream.CanSeek;
        public override bool CanWrite => Stream.CanWrite;
        public override long Length => Stream.Length;

        public override long Position {
            get { return Stream.Position; }
            set { Stream.Position = value; }
        }

        public override void Flush() {
            Stream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count) {
            return Stream.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin) {
            return Stream.Seek(offset, origin);
        }

        public override void SetLength(long value) {
            Stream.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count) {
            Stream.Write(buffer, offset, count);
        }

        protected override void Dispose(bool disposing) {
            if(disposing) {
                Stream?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
