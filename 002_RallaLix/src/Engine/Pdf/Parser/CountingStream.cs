using System;
using RallaLix.Java.Io;

namespace RallaLix.Engine.Pdf.Parser
{
    /// <summary>
    /// Counts bytes passed through to the wrapped stream, e.g. to learn offsets of written data.
    /// </summary>
    public class CountingStream : OutputStream
    {
        /// <summary>
        /// The original output stream from the consumer claiming to consume all the characters in
        /// this stream.
        /// </summary>
        private readonly OutputStream consumersStream;

        private long counter = 0;

        public CountingStream(OutputStream out_) : base()
        {
            this.counter = 0;
            this.consumersStream = out_;
        }

        /// <summary>
        /// Sets counter to zero.
        /// </summary>
        public virtual void Reset()
        {
            this.counter = 0;
        }

        /// <summary>
        /// Returns the current count.
        /// </summary>
        /// <returns></returns>
        public virtual long GetCount()
        {
            // A negative count means the long counter overflowed or was given a negative len.
            if (counter >= 0)
            {
                return counter;
            }
            throw new RallaLix.Java.Lang.IllegalStateException("Count is negative " + counter);
        }

        /// <inheritdoc />
        public override void Write(int b)
        {
            this.counter++;
            this.consumersStream.Write(b);
        }

        /// <inheritdoc />
        public override void Write(sbyte[] b, int off, int len)
        {
            // Counts len as given, with off and len passed through unchecked.
            this.counter += len;
            this.consumersStream.Write(b, off, len);
        }

        /// <summary>
        /// Variant of Write that accepts a nullable sbyte[] array.
        /// </summary>
        public virtual void Write(sbyte?[] b, int off, int len)
        {
            this.counter += len;
            // Convert nullable array to non-nullable for the underlying stream
            sbyte[] temp = new sbyte[b.Length];
            for (int i = 0; i < b.Length; i++)
            {
                // A null element throws InvalidOperationException; the whole array is copied, not
                // only off to len.
                temp[i] = b[i].Value;
            }
            this.consumersStream.Write(temp, off, len);
        }

        /// <inheritdoc />
        public override void Write(sbyte[] b)
        {
            // A null array is ignored without counting, instead of throwing.
            if (b == null)
            {
                return;
            }
            this.counter += b.Length;
            this.consumersStream.Write(b);
        }

        /// <inheritdoc />
        public override void Close()
        {
            this.consumersStream.Close();
        }

        /// <inheritdoc />
        public override void Flush()
        {
            this.consumersStream.Flush();
        }
    }
}
