/*
 * Capability checks, length, position, reads, writes, seeks and flushes all go straight to the
 * wrapped stream, and the wrapper owns that stream, so closing the wrapper closes it too.
 */
using System;
using System.IO;

namespace EvneNo.Console.Export
{
    /// <summary>A stream that hands every call on to an inner stream; subclasses override what they watch.</summary>
    internal class ProxyStream<T> : Stream where T : Stream
    {
        public ProxyStream(T stream)
        {
            // A null stream is rejected here, so every forwarding member below can use Inner
            // without a check.
            Inner = stream ?? throw new ArgumentNullException(nameof(stream));
        }

        protected T Inner { get; }

        public override bool CanRead => Inner.CanRead;
        public override bool CanSeek => Inner.CanSeek;
        public override bool CanWrite => Inner.CanWrite;
        public override long Length => Inner.Length;

        public override long Position
        {
            get { return Inner.Position; }
            set { Inner.Position = value; }
        }

        public override void Flush() => Inner.Flush();
        public override int Read(byte[] buffer, int offset, int count) => Inner.Read(buffer, offset, count);
        public override long Seek(long offset, SeekOrigin origin) => Inner.Seek(offset, origin);
        public override void SetLength(long value) => Inner.SetLength(value);
        public override void Write(byte[] buffer, int offset, int count) => Inner.Write(buffer, offset, count);
        public override void WriteByte(byte value) => Inner.WriteByte(value);

        public override void Close()
        {
            // The wrapped stream is closed first, then base.Close runs the Stream dispose path for
            // the wrapper itself.
            Inner.Close();
            base.Close();
        }
    }
}
