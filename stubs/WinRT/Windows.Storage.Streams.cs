// Stand-in for Windows.Storage.Streams (Windows Runtime): IBuffer, the byte buffer passed to and from GATT characteristics, and the DataWriter that builds one.
using System.Collections.Generic;

namespace Windows.Storage.Streams
{
    /// <summary>
    /// Lacks the Capacity and Length of the real IBuffer.
    /// </summary>
    public interface IBuffer
    {
    }

    public sealed class DataWriter
    {
        private readonly List<byte> _bytes = new List<byte>();

        public void WriteBytes(byte[] value)
        {
            _bytes.AddRange(value);
        }

        public IBuffer DetachBuffer()
        {
            var buffer = new ByteBuffer(_bytes.ToArray());
            _bytes.Clear();
            return buffer;
        }
    }

    internal sealed class ByteBuffer : IBuffer
    {
        private readonly byte[] _bytes;

        internal ByteBuffer(byte[] bytes)
        {
            _bytes = bytes;
        }

        internal byte[] ToArray()
        {
            return (byte[])_bytes.Clone();
        }
    }
}
