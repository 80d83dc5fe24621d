/*
 * Wraps a stream and ignores Close until AllowClose is set. AllowClose starts false, so by default
 * the inner stream stays open after the wrapper is closed.
 */
using System.IO;

namespace EvneNo {
    public class NonCloseableStream<T>: ProxyStream<T> where T: Stream, new() {
        public NonCloseableStream(T stream): base(stream) {}
        public NonCloseableStream(): base(new T()) {}

        public bool AllowClose { get; set; }

        public override void Close() {
            if(AllowClose) {
                base.Close();
            }
        }
    }
}
