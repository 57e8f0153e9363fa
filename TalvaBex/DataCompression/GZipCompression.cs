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
            var output = Array.Empty<byte>();
            var memoryStream = new MemoryStream();
            try
            {
                // leaveOpen is true, so Close writes the gzip trailer without closing memoryStream before
                // ToArray.
                var gzipStream = new GZipStream(memoryStream, CompressionMode.Compress, true);
                gzipStream.Write(data, 0, data.Length);
                gzipStream.Close();
                output = memoryStream.ToArray();
            }
            catch
            {
            }
            finally
            {
                if (memoryStream != null)
                {
                    memoryStream.Close();
                    memoryStream.Dispose();
                }
            }

            return output;
        }

        public static byte[] DecompressData(byte[] data)
        {
            var output = Array.Empty<byte>();
            if (data == null) return output;
            var memoryStream = new MemoryStream();
            GZipStream gzipStream = null;
            memoryStream.Write(data, 0, data.Length);
            memoryStream.Position = 0;
            try
            {
                gzipStream = new GZipStream(memoryStream, CompressionMode.Decompress);
                // This buffer is only a first guess; the reader grows it as needed and passes it
                // back by ref.
                var dataBuffer = new byte[data.Length + 10240];
                var readDataLength = ReadAllBytesFromStream(gzipStream, ref dataBuffer);
                output = new byte[readDataLength];
                Array.Copy(dataBuffer, 0, output, 0, readDataLength);
            }
            catch
            {
                output = null;
            }
            finally
            {
                if (memoryStream != null)
                {
                    memoryStream.Close();
                    memoryStream.Dispose();
                }

                if (gzipStream != null)
                {
                    gzipStream.Close();
                    gzipStream.Dispose();
                }
            }


            return output;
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
