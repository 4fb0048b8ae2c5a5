/*
 * A StreamWriter whose underlying stream accepts every write and discards the bytes. Reading,
 * seeking, length and position all throw InvalidOperationException. Text is encoded as UTF-16 with
 * a 1024-byte buffer.
 */
using System.Text;

namespace ChangeLib;

public class DebugTextWriter : StreamWriter
{
    public DebugTextWriter() : base(new DebugOutStream(), Encoding.Unicode, 1024)
    {
        // Each write passes straight to the stream, so nothing waits in the writer's buffer.
        AutoFlush = true;
    }

    private sealed class DebugOutStream : Stream
    {
        public override bool CanRead => false;

        public override bool CanSeek => false;

        public override bool CanWrite => true;

        public override void Flush() {}

        static InvalidOperationException InvalidOp(string message = "") => new(message);

        public override long Length => throw InvalidOp("Cannot get length of debug stream");

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw InvalidOp("Cannot read debug stream");
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw InvalidOp("Cannot seek on debug stream");
        }

        public override void SetLength(long value)
        {
            throw InvalidOp("Cannot set debug stream length");
        }

        /// <summary>
        /// Bytes written are dropped.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            // Do nothing
        }

        public override long Position 
        { 
            get => 
                throw InvalidOp("Cannot get debug stream position");
            set => 
                throw InvalidOp("Cannot set debug stream position"); 
        }
    }
}
