using System;
using System.IO;
using System.IO.Compression;

namespace TalvaBex.DataCompression
{
    /// <summary>
    /// Same contract as DeflateCompression but with the gzip format: a failed compression gives an
    /// empty array, and a failed decompression gives null.
    /// </summary>
    class GZipCompression
    {
        #region Static methods

        public static byte[] CompressData(byte[] data)
        {
            var arrOut = Array.Empty<byte>();
            var msi = new MemoryStream();
            try
            {
                // leaveOpen is true, so Close writes the gzip trailer without closing msi before
                // ToArray.
                var gzipStream = new GZipStream(msi, CompressionMode.Compress, true);
                gzipStream.Write(data, 0, data.Length);
                gzipStream.Close();
                arrOut = msi.ToArray();
            }
            catch
            {
            }
            finally
            {
                if (msi != null)
                {
                    msi.Close();
                    msi.Dispose();
                }
            }

            return arrOut;
        }

        public static byte[] DecopmressData(byte[] data)
        {
            var arrOut = Array.Empty<byte>();
            if (data == null) return arrOut;
            var msi = new MemoryStream();
            GZipStream gzipStream = null;
            msi.Write(data, 0, data.Length);
            msi.Position = 0;
            try
            {
                gzipStream = new GZipStream(msi, CompressionMode.Decompress);
                // This buffer is only a first guess; the reader grows it as needed and passes it
                // back by ref.
                var dataBuffer = new byte[data.Length + 10240];
                var readDataLength = ReadAllBytesFromStream(gzipStream, ref dataBuffer);
                var i = readDataLength;
                arrOut = new byte[readDataLength];
                Array.Copy(dataBuffer, 0, arrOut, 0, readDataLength);
            }
            catch
            {
                arrOut = null;
            }
            finally
            {
                if (msi != null)
                {
                    msi.Close();
                    msi.Dispose();
                }

                if (gzipStream != null)
                {
                    gzipStream.Close();
                    gzipStream.Dispose();
                }
            }


            return arrOut;
        }

        /// <summary>
        /// Read all available bytes from stream
        /// </summary>
        /// <param name="stream">Stream for reading</param>
        /// <param name="buffer">Pointer to array for read data</param>
        /// <returns>Number of read bytes</returns>
        private static int ReadAllBytesFromStream(Stream stream, ref byte[] buffer)
        {
            var offset = 0;
            var totalCount = 0;
            while (true)
            {
                if (buffer.Length < 1024 + totalCount)
                {
                    Array.Resize(ref buffer, buffer.Length + 2048);
                }

                var bytesRead = stream.Read(buffer, offset, 1024);
                if (bytesRead == 0) break;
                offset += bytesRead;
                totalCount += bytesRead;
            }
            return totalCount;
        }

        #endregion
    }
}
