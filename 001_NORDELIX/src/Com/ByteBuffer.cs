/*
 * Keeps a first-in, first-out queue of bytes on a ConcurrentQueue, along with a running total of
 * bytes added. Producers call an Add overload, and consumers check DataAvailable or Count and take
 * bytes with GetByte. Purge swaps in an empty queue and zeroes the total.
 */
using System.Collections.Concurrent;

namespace NORDELIX.Com
{
    public class ByteBuffer
    {
        private ConcurrentQueue<byte> buffer;
        /// <summary>
        /// Counts bytes enqueued since the last Purge. GetByte does not lower it.
        /// </summary>
        public long received;

        private void Clear()
        {
            buffer = new ConcurrentQueue<byte>();
        }

        public bool GetByte(ref byte AData)
        {
            try
            {
                // Returns false and sets AData to 0 when the queue is empty.
                return buffer.TryDequeue(out AData);
            }
            catch
            {
                return false;
            }
        }

        public ByteBuffer()
        {
            this.buffer = new ConcurrentQueue<byte>();
            Purge();
        }

        public void Purge()
        {
            Clear();
            received = 0L;
        }

        public bool Add(byte data)
        {
            try
            {
                buffer.Enqueue(data);
                received += 1L;
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool Add(byte[] AData)
        {
            // A null AData throws here, outside any try, instead of returning false.
            return Add(AData, 0, AData.Length);
        }

        public bool Add(byte[] AData, int AStart)
        {
            return Add(AData, AStart, AData.Length - AStart);
        }

        /// <summary>
        /// Bytes from AStart to AStart+ALength-1 are enqueued in order. An out-of-range index stops
        /// the loop and returns false but keeps the bytes already added: a 3-byte array with AStart
        /// 1 and ALength 5 adds two bytes, then returns false.
        /// </summary>
        public bool Add(byte[] AData, int AStart, int ALength)
        {
            try
            {
                for (var i = AStart; i < AStart + ALength; i++)
                {
                    buffer.Enqueue(AData[i]);
                    received += 1L;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool DataAvailable()
        {
            return buffer.Count > 0;
        }

        public int Count()
        {
            return buffer.Count;
        }
    }
}
