/*
 * Collects byte segments in order and concatenates them into one array, optionally handing out
 * pooled buffers to fill first. A segment is an array plus the count of its leading bytes to use,
 * so partly filled buffers can be appended. Pooling uses WCF's BufferManager, the shared
 * ArrayPool, or nothing; TakeBuffer records each rented buffer so that Clear, Dispose or a copying
 * ToArray can return them all. The usual order is TakeBuffer, fill, Append with the filled length,
 * then ToArray; once buffers are returned they must not be read or written.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Channels;

namespace Peak.Tools
{ 
    public class ByteArrayBuilder : IDisposable
    {
        public ByteArrayBuilder()
            : this(false)
        {
        }

        public ByteArrayBuilder(long maxBufferPoolSize, int maxBufferSize)
        {
            // Either limit being zero or negative turns pooling off, and TakeBuffer will then
            // throw.
            if (maxBufferPoolSize <= 0 || maxBufferSize <= 0)
            {
                _poolingMode = PoolingMode.None;
            }
            else
            {
                BufferManager = BufferManager.CreateBufferManager(maxBufferPoolSize, maxBufferSize);
                _poolingMode = PoolingMode.WcfBufferManager;
            }
        }

        public ByteArrayBuilder(bool poolEnabled)
        {
            _poolingMode = poolEnabled ? PoolingMode.ArrayPool : PoolingMode.None;
        }

        private readonly PoolingMode _poolingMode;

        private List<ArrayWithLength> Arrays { get; } = new List<ArrayWithLength>();

        /// <summary>
        /// Only buffers obtained through TakeBuffer are listed here and returned to a pool; arrays
        /// the caller appends itself are never returned.
        /// </summary>
        private List<byte[]> TakenBuffers { get; } = new List<byte[]>();

        private BufferManager BufferManager { get; }

        public ByteArrayBuilder Append(byte[] array)
        {
            return Append(array, array.Length);
        }

        public ByteArrayBuilder Append(byte[] array, int length)
        {
            if (array == null) throw new ArgumentNullException(nameof(array));
            if (length < 0 || length > array.Length) throw new ArgumentOutOfRangeException(nameof(length));

            Arrays.Add(new ArrayWithLength(array, length));

            return this;
        }

        public ByteArrayBuilder InsertAtBeginning(byte[] array)
        {
            InsertAtBeginning(array, array.Length);
            return this;
        }

        public ByteArrayBuilder InsertAtBeginning(byte[] array, int length)
        {
            if (array == null) throw new ArgumentNullException(nameof(array));
            if (length < 0 || length > array.Length) throw new ArgumentOutOfRangeException(nameof(length));

            Arrays.Insert(0, new ArrayWithLength(array, length));

            return this;
        }

        public void Clear()
        {
            ClearArraysAndReturnBuffers();
        }

        public byte[] ToArray()
        {
            return ToArray(false);
        }

        public byte[] ToArray(bool copyToNewArray)
        {
            if (Arrays.Count == 0)
                return Array.Empty<byte>();

            // A single segment that spans its whole array is returned as is, with no copy. A
            // rented ArrayPool buffer is excluded because it will go back to the pool later while
            // the caller still holds it; a rented buffer longer than the appended length also
            // fails the length test and is copied.
            if (!copyToNewArray && Arrays.Count == 1 && Arrays[0].Array.Length == Arrays[0].Length)
            {
                if (_poolingMode == PoolingMode.ArrayPool && TakenBuffers.Contains(Arrays[0].Array))
                {
                    // Not possible to return to pool a buffer that's in use
                }
                else
                {
                    return Arrays[0].Array;
                }
            }

            // Example: segments of 3 and 5 bytes give an 8-byte array, filled at offsets 0 and 3.
            var newArray = new byte[Arrays.Sum(a => a.Length)];

            int offset = 0;

            foreach (var a in Arrays)
            {
                Buffer.BlockCopy(a.Array, 0, newArray, offset, a.Length);
                offset += a.Length;
            }

            // Array was clone and original array are in buffer pool 
            // We must return arrays in buffer pool
            ClearArraysAndReturnBuffers();

            // Add array in new buffer array
            Append(newArray);

            // After the copy the builder holds only the result as its single segment, so a later
            // ToArray() returns this same array without copying, and further Append calls add
            // after it.
            return newArray;
        }

        private void ClearArraysAndReturnBuffers()
        {
            Arrays.Clear();

            // In None mode nothing is ever taken, since TakeBuffer throws, so there is nothing to
            // return.
            if (TakenBuffers.Count > 0)
            {
                switch (_poolingMode)
                {
                    case PoolingMode.WcfBufferManager:
                        foreach (var buffer in TakenBuffers)
                        {
                            BufferManager.ReturnBuffer(buffer);
                        }
                        break;

                    case PoolingMode.ArrayPool:
                        foreach (var buffer in TakenBuffers)
                        {
                            ArrayPool<byte>.Shared.Return(buffer);
                        }
                        break;
                }
            }

            TakenBuffers.Clear();
        }

        public byte[] TakeBuffer(int bufferSize)
        {
            if (bufferSize <= 0) throw new ArgumentOutOfRangeException(nameof(bufferSize));

            byte[] buffer;

            switch (_poolingMode)
            {
                case PoolingMode.WcfBufferManager:
                    buffer = BufferManager.TakeBuffer(bufferSize);
                    break;
                case PoolingMode.ArrayPool:
                    // Rent can hand back an array longer than bufferSize, so the caller must pass
                    // the filled length to Append rather than the buffer's length.
                    buffer = ArrayPool<byte>.Shared.Rent(bufferSize);
                    break;
                default:
                    throw new InvalidOperationException("You must enable pooling to use the method TakeBuffer");
            }

            TakenBuffers.Add(buffer);

            return buffer;
        }

        public void Dispose()
        {
            ClearArraysAndReturnBuffers();
        }

        private sealed class ArrayWithLength
        {
            public ArrayWithLength(byte[] array, int length)
            {
                Array = array;
                Length = length;
            }

            public byte[] Array { get; }

            public int Length { get; }
        }

        private enum PoolingMode
        {
            None,
            WcfBufferManager,
            ArrayPool,
        }
    }
}
