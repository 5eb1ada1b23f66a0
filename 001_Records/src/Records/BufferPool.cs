/*
 * Copies what remains of a stream into a new byte array, with one caller at a time held by a
 * static lock.
 */
using System.IO;

namespace Records
{
    internal partial class BufferPool
    {
        private static readonly object syncRoot;
        private static readonly int maxValue;
        private static readonly int minValue;
        private static readonly MemoryStream firstStream;
        private static readonly MemoryStream secondStream;
        private static readonly byte marker;

        static BufferPool()
        {
            maxValue = int.MaxValue;
            minValue = int.MinValue;
            firstStream = new MemoryStream(0);
            secondStream = new MemoryStream(0);
            syncRoot = new object();
        }

        /// <summary>
        /// The bytes of the stream as they stand; an empty array where there is no stream.
        /// </summary>
        internal static byte[] fv(long key, Stream stream)
        {
            if (stream == null)
                return new byte[0];
            lock (syncRoot)
            {
                MemoryStream copy = new MemoryStream();
                // CopyTo reads from the stream's current position to its end. The result therefore
                // holds only the unread part, and the stream is left at its end.
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }
    }
}
