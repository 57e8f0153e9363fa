/*
 * Base for a board connection that reads bytes into one large pooled buffer on a background thread
 * and cuts framed packages out of it. Derived classes implement connecting, writing, ListenPort
 * and ReadData. The protected indices let them append received bytes at bufferDataWriteIndex;
 * ParseBuffer then consumes packages from bufferDataReadIndex, raising PackageReceived for each.
 * CheckBufferConsistency moves unread bytes to the front when room at the end runs short.
 */
using TalvaBex.Enumerations;
using TalvaBex.Helpers;
using TalvaBex.Interfaces;
using TalvaBex.Settings;
using System;
using System.Buffers;
using System.Threading;

namespace TalvaBex.DataSource
{
    public abstract class ADataSource : IDataSource
    {
        protected ArrayPool<byte> bytePool = ArrayPool<byte>.Shared;
        /// <summary>
        /// Room that CheckBufferConsistency keeps free after the write index, enough for one read.
        /// </summary>
        protected const int READ_BUFFER_LENGTH = 32768;
        protected const int BUFFER_LENGTH = 16777216; //16,7 Мбайт - мин. время для заполнения - 70 сек (пакет 177 байт, 226 440 байт/c, 6 пакетов по 177 байт - это 971 мкс - один большой кадр + 35 строчек)
        protected const int WRITE_TIMEOUT = 500; //время ожидания подтверждения успешности операции Write (в мс)
        protected const int READ_SLEEP = 15;  //время ожидания для подхвата новых пакетов (в мс)
        /// <summary>
        /// Unread data lies between bufferDataReadIndex and bufferDataWriteIndex; ParseBuffer
        /// advances the first, and compaction resets both.
        /// </summary>
        protected int bufferDataReadIndex;
        protected int bufferDataWriteIndex;
        /// <summary>
        /// Start of the preamble found last, or -1 when the search found none.
        /// </summary>
        protected int protocolPreambleStartIndex;
        protected bool isBufferConsistencyChecking;

        public long BytesSent { get; protected set; }
        public long BytesReceived { get; protected set; }

        protected TalvaBex.Settings.ConnectionSettings ConnectionSettings { get; set; }
        protected string Name { get; set; }
        protected byte[] Buffer { get; set; }
        protected Thread ReadListener { get; set; }
        protected bool IsListeningEnabled { get; set; }

        public abstract bool IsConnected { get; }
        public abstract void Connect(bool exception = false);
        public abstract void Disconnect();
        public abstract bool Write(byte[] package);
        protected abstract void ListenPort();
        protected abstract int ReadData();

        public event PackageReceivedEventHandler PackageReceived;

        public ADataSource(TalvaBex.Settings.ConnectionSettings connectionSettings, string clientName)
        {
            // ArrayPool.Rent may return a longer array; the limits here are computed from
            // BUFFER_LENGTH, not from the array length.
            Buffer = bytePool.Rent(BUFFER_LENGTH);
            ConnectionSettings = connectionSettings;
            Name = clientName;
        }

        protected void StartListen()
        {
            // Any earlier listener is stopped and joined first, so two threads started here never
            // run ListenPort together.
            StopListen();
            IsListeningEnabled = true;
            ReadListener = new Thread(ListenPort) { Priority = ThreadPriority.Normal };
            ReadListener.Name = "DataSourceHandle" + ReadListener.ManagedThreadId.ToString();
            ReadListener.Start();
        }

        protected void StopListen()
        {
            IsListeningEnabled = false;
            if (ReadListener != null && ReadListener.IsAlive)
            {
                // Join blocks the caller until the listener thread has ended.
                ReadListener.Join();
            }
            ReadListener = null;
        }

        protected void ParseBuffer()
        {
            // Each pass searches for the next preamble from bufferDataReadIndex and tries to cut a
            // whole package starting there.
            while (GetPreambleStartIndex() >= 0)
            {
               byte[] package =  ProtocolHelper.GetPackage(Buffer, protocolPreambleStartIndex, bufferDataWriteIndex);

               if (package != null) 
               { 
                    OnPackageReceived(package);
                    // The read index moves 8 bytes beyond the returned package length past the
                    // preamble, so the next search starts after this package.
                    bufferDataReadIndex = protocolPreambleStartIndex + package.Length + 8;
                }
                else
                {
                    // An incomplete package leaves the read index on its preamble, so the next
                    // call tries it again once more bytes have arrived.
                    return;
                }
            }
        }

        private int GetPreambleStartIndex()
        {
            // ProtocolHelper moves bufferDataReadIndex by reference; when a preamble is found,
            // that index is its start.
            if (ProtocolHelper.GetPreambleStartIndex(Buffer, ref bufferDataReadIndex, bufferDataWriteIndex))            
                protocolPreambleStartIndex = bufferDataReadIndex;
            else            
                protocolPreambleStartIndex = -1;

            return protocolPreambleStartIndex;
        }

        protected void CheckBufferConsistency()
        {
            // Compaction runs only when fewer than READ_BUFFER_LENGTH bytes remain after the write
            // index. Example: with write 16,760,000 and read 16,750,000, the sum 16,792,768
            // exceeds 16,777,216, so the 10,000 unread bytes move to index 0 and the indices
            // become 0 and 10,000.
            if (bufferDataWriteIndex + READ_BUFFER_LENGTH > BUFFER_LENGTH)
            {
                // The flag is true only while bytes and indices are being moved.
                isBufferConsistencyChecking = true;
                if (bufferDataReadIndex == bufferDataWriteIndex)
                    bufferDataReadIndex = bufferDataWriteIndex = 0;
                else
                {
                    int size = bufferDataWriteIndex - bufferDataReadIndex;
                    Array.Copy(Buffer, bufferDataReadIndex, Buffer, 0, size);
                    bufferDataReadIndex = 0;
                    bufferDataWriteIndex = size;
                }
                isBufferConsistencyChecking = false;
            }
        }

        protected void OnPackageReceived(byte[] package)
        {
            PackageReceived?.Invoke(package);
        }

        /// <summary>
        /// The buffer goes back to the pool only once, so a second Dispose returns nothing.
        /// </summary>
        public void Dispose()
        {
            Disconnect();
            if (Buffer != null) bytePool.Return(Buffer);
            Buffer = null;
        }
    }
}
