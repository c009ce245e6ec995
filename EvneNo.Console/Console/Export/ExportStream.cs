/*
 * Wraps the export's output as a write-only, unseekable stream that counts bytes since its last
 * flush and flushes once that count reaches the configured buffer size. Each flush runs under the
 * processor's monitor, updates the processor's written-row count and wakes a thread waiting on
 * that monitor.
 */
using System;
using System.IO;
using System.Threading;

namespace EvneNo.Console.Export
{
    internal class ExportStream : ProxyStream<Stream>
    {
        private readonly ExportProcessor processor;
        private long written;
        private readonly int exportBufferSize;
        private bool allowClose;

        public ExportStream(Stream stream, ExportProcessor processor) : base(stream)
        {
            if (processor == null) { throw new ArgumentNullException("processor"); }

            this.processor = processor;
            exportBufferSize = (int)Exporter.Settings.BufferSize;
        }

        public override bool CanRead { get { return false; } }

        public override bool CanSeek { get { return false; } }

        public override void Write(byte[] buffer, int offset, int count)
        {
            base.Write(buffer, offset, count);
            written += count;
            UpdateAvailableBytes();
        }

        public override void WriteByte(byte value)
        {
            base.WriteByte(value);
            ++written;
            UpdateAvailableBytes();
        }

        /// <summary>
        /// Example: with a buffer size of 65536, writes of 40000 and then 30000 bytes trigger one
        /// flush after the second write, and the counter restarts at zero.
        /// </summary>
        private void UpdateAvailableBytes()
        {
            if(written < exportBufferSize) { return; }
            Flush();
        }

        public override void Flush()
        {
            lock (processor)
            {
                base.Flush();
                written = 0;
                processor.OnFlush();
                Monitor.Pulse(processor);
            }
        }

        /// <summary>
        /// Close calls before disposal are ignored, so code that closes this stream early leaves
        /// the wrapped stream open; Dispose sets the flag first so base disposal can close it.
        /// </summary>
        public override void Close()
        {
            if(allowClose) { base.Close(); }
        }

        #region Unsupported Operations

        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            throw new InvalidOperationException();
        }

        public override void SetLength(long value)
        {
            throw new InvalidOperationException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new InvalidOperationException();
        }

        protected override void Dispose(bool disposing)
        {
            allowClose = true;
            base.Dispose(disposing);
        }

        #endregion Unsupported Operations
    }
}
