// Stand-in for Windows.Security.Cryptography (Windows Runtime): CryptographicBuffer, used here only to copy an IBuffer into a byte array.
using Windows.Storage.Streams;

namespace Windows.Security.Cryptography
{
    public static class CryptographicBuffer
    {
        public static void CopyToByteArray(IBuffer buffer, out byte[] value)
        {
            // Only buffers made by this stub's DataWriter work; real CopyToByteArray accepts any
            // IBuffer.
            value = ((ByteBuffer)buffer).ToArray();
        }
    }
}
