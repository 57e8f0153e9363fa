/*
 * Keeps items in a fixed array used as a ring, where writeIndex is the slot for the next item,
 * readIndex is the oldest item, and bufferFreeSpace counts empty slots. The amount of data is
 * derived only from that count. Puts move writeIndex forward and use up free space.
 * GetValueFromBuffer and ExtractDataFromBuffer move readIndex forward and give space back, while
 * GetDataCopyFromBuffer and enumeration copy from readIndex without moving it. InitBuffer and
 * Clear reset the positions and counts but keep the array.
 */
using System.Collections;
using System.Collections.Generic;

namespace TalvaBex.DataBuffer
{
    /// <summary>
    /// Fixed-size ring buffer. With overwriting on, a full buffer keeps accepting writes and drops
    /// its oldest data; otherwise new writes are ignored.
    /// </summary>
    public class CycleBuffer<T> : IEnumerable<T>
    {
        private T[] internalData;
        private int readIndex = 0;
        private int writeIndex = 0;
        private int bufferFreeSpace = 0;
        private readonly bool enableOverwriting = false;
        public bool IsBufferFull { get { return isBufferFull; } }
        /// <summary>
        /// For example, a buffer of length 8 with 5 free slots reports 3 items.
        /// </summary>
        public int DataLenghtInBuffer => bufferLength - bufferFreeSpace;
        public int BufferLength
        {
            get { return bufferLength; }
            // Allocates a new empty array and makes all of it free; bufferEndIndex is the last
            // valid slot, so a length of 4 gives 3.
            set
            {
                bufferLength = value;
                bufferEndIndex = value - 1;
                internalData = new T[value];
                bufferFreeSpace = value;
            }
        }
        private int bufferLength = 0;
        private int bufferEndIndex = 0;
        private bool isBufferFull = false;

        /// <summary>
        /// Sets the length through the property, so the array is allocated and fully free on
        /// return.
        /// </summary>
        public CycleBuffer(int bufferLength, bool enableOverwriting = false)
        {
            BufferLength = bufferLength;
            this.enableOverwriting = enableOverwriting;
        }
        /// <summary>
        ///     Вернуть индексы чтения и записи к началу циклического буфера
        ///     В том числе, сбросить признак полного заполнения буфера
        /// </summary>
        public void InitBuffer()
        {
            readIndex = 0;
            writeIndex = 0;
            bufferFreeSpace = bufferLength;
            isBufferFull = false;
        }
        public void PutDataArrayToBuffer(T[] data)
        {
            for (var i = 0; i < data.Length; i++)
            {
                // When overwriting a full buffer, readIndex moves along with writeIndex, so it
                // always marks the oldest data.
                if (bufferFreeSpace > 0 || enableOverwriting)
                {
                    // Worked example with length 3 and overwriting on: holding A,B,C with read and
                    // write at 0, putting D stores it in slot 0 and moves both indices to 1, so
                    // reads then give B, C, D.
                    internalData[writeIndex] = data[i];
                    writeIndex++;
                    if (writeIndex > bufferEndIndex)
                    {
                        writeIndex = 0;
                    }

                    // Free space never drops below zero, so DataLenghtInBuffer stays at most
                    // bufferLength.
                    if (bufferFreeSpace > 0) bufferFreeSpace--;
                    else readIndex = writeIndex;
                    // Only InitBuffer or a read clears this flag again, so it stays set while
                    // overwriting continues.
                    if (bufferFreeSpace == 0)
                    {
                        isBufferFull = true;
                    }
                }
            }
        }


        /// <summary>
        /// Does the same single-item step as one pass of the array loop above, so the two must be
        /// changed together.
        /// </summary>
        public void PutDataToBuffer(T data)
        {
            if (bufferFreeSpace > 0 || enableOverwriting)
            {
                internalData[writeIndex] = data;
                writeIndex++;
                if (writeIndex > bufferEndIndex)
                {
                    writeIndex = 0;
                }

                if (bufferFreeSpace > 0) bufferFreeSpace--;
                else readIndex = writeIndex;
                if (bufferFreeSpace == 0)
                {
                    isBufferFull = true;
                }
            }
        }

        /// <summary>
        /// The size is taken before draining because each GetValueFromBuffer call changes
        /// DataLenghtInBuffer. The result runs from oldest to newest and leaves the buffer empty,
        /// and an empty buffer gives a zero-length array.
        /// </summary>
        public T[] ExtractDataFromBuffer()
        {
            T[] resultData;
            var size = DataLenghtInBuffer;
            resultData = new T[size];
            for (var i = 0; i < size; i++)
            {
                resultData[i] = GetValueFromBuffer();
            }

            return resultData;
        }

        /// <summary>
        /// Copies the contents starting at readIndex without consuming them; the read position and
        /// free space are unchanged.
        /// </summary>
        public T[] GetDataCopyFromBuffer()
        {
            T[] resultData;
            var size = DataLenghtInBuffer;
            resultData = new T[size];
            var index = readIndex;
            for (var i = 0; i < size; i++)
            {
                resultData[i] = GetValueFromBufferWithoutExtracting(index);
                index++;
                if (index > bufferEndIndex)
                {
                    index = 0;
                }
            }

            return resultData;
        }

        /// <summary>
        /// selectedReadIndex is a raw array slot, not an offset from readIndex, so the caller must
        /// wrap it as GetDataCopyFromBuffer does.
        /// </summary>
        public T GetValueFromBufferWithoutExtracting(int selectedReadIndex)
        {
            var currentData = default(T);
            // An empty buffer returns default(T) and never reads internal storage.
            if (bufferFreeSpace < bufferLength)
            {
                currentData = internalData[selectedReadIndex];
            }

            return currentData;
        }

        /// <summary>
        /// Returns the oldest item and frees its slot, and returns default(T) without changing
        /// state when the buffer is empty.
        /// </summary>
        public T GetValueFromBuffer()
        {
            var currentData = default(T);
            if (bufferFreeSpace < bufferLength)
            {
                currentData = internalData[readIndex];
                bufferFreeSpace++;
                // This is always true after the increment, so any read clears the full flag.
                if (bufferFreeSpace <= bufferLength)
                {
                    isBufferFull = false;
                }

                readIndex++;
                if (readIndex > bufferEndIndex)
                {
                    readIndex = 0;
                }
            }

            return currentData ;
        }

        public void Clear()
        {
            // The array contents stay in place, but they can no longer be read because the free
            // space is back at full length.
            InitBuffer();
        }

        #region IEnumerable
        /// <summary>
        /// Copies the current contents from oldest to newest into a list first, so changes to the
        /// buffer during a foreach do not affect that iteration, and nothing is consumed.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            var data = new List<T>();
            var index = readIndex;
            for (int i = 0; i < DataLenghtInBuffer; i++)
            {
                if (bufferFreeSpace < bufferLength)
                {
                    T nextData = internalData[index++];
                    data.Add(nextData);
                    if (index > bufferEndIndex)
                    {
                        index = 0;
                    }
                }
            }
            return data.GetEnumerator();
        }

        /// <summary>
        /// Builds the same snapshot for non-generic callers, so any change to the walk above must
        /// be made here too.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            var data = new List<T>();
            var index = readIndex;
            for (int i = 0; i < DataLenghtInBuffer; i++)
            {
                if (bufferFreeSpace < bufferLength)
                {
                    T nextData = internalData[index++];
                    data.Add(nextData);
                    if (index > bufferEndIndex)
                    {
                        index = 0;
                    }
                }
            }
            return data.GetEnumerator();
        }
        #endregion
    }
}
