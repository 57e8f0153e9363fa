/*
 * Compresses and decompresses whole byte arrays in raw Deflate format through a DeflateStream over
 * a MemoryStream. Errors are swallowed: CompressData then returns an empty array and
 * DecompressData returns null, while a null input to DecompressData gives an empty array.
 * DecompressData collects the inflated bytes through ReadAllBytesFromStream, which grows its
 * buffer as needed.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace TalvaBex.DataCompression
{
    /// <summary>
    ///     Compress and Decompress data using Deflate stream
    /// </summary>
    public class DeflateCompression
    {
        #region Static methods

        public static byte[] CompressData(byte[] data)
        {
            // Stays empty if anything below throws; for example, a null input throws on
            // data.Length and the empty array is returned.
            var output = Array.Empty<byte>();
            var memoryStream = new MemoryStream();
            try
            {
                // leaveOpen is true, so closing the deflate stream flushes the final block while
                // memoryStream stays readable for ToArray.
                var deflateStream = new DeflateStream(memoryStream, CompressionMode.Compress, true);
                deflateStream.Write(data, 0, data.Length);
                deflateStream.Close();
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

        /// <summary>
        /// Returns null when the data cannot be decompressed, so a failure is not taken for empty
        /// output.
        /// </summary>
        public static byte[] DecompressData(byte[] data)
        {
            var output = Array.Empty<byte>();
            if (data == null) return output;
            var memoryStream = new MemoryStream();
            DeflateStream deflateStream = null;
            // The input is copied in and rewound to position 0 so that the decompressor reads from
            // the start.
            memoryStream.Write(data, 0, data.Length);
            memoryStream.Position = 0;
            try
            {
                deflateStream = new DeflateStream(memoryStream, CompressionMode.Decompress);
                // The starting size is the input size plus 10240 bytes, and ReadAllBytesFromStream
                // enlarges it when the inflated data is larger.
                var dataBuffer = new byte[data.Length + 10240];
                var readDataLength = ReadAllBytesFromStream(deflateStream, ref dataBuffer);
                // Trims the oversized buffer to exactly the bytes read.
                output = new byte[readDataLength];
                Array.Copy(dataBuffer, 0, output, 0, readDataLength);
                deflateStream.Close();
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

                if (deflateStream != null)
                {
                    deflateStream.Close();
                    deflateStream.Dispose();
                }
            }

            return output;
        }
        /// <summary>
        /// Reads in 1024-byte chunks until Read returns 0, growing the buffer by 2048 bytes
        /// whenever fewer than 1024 bytes are free after the data read so far, so each Read fits.
        /// The buffer is passed by ref because Array.Resize replaces the array. For example, a
        /// 1500-byte buffer holding 1024 bytes grows to 3548 before the next read. Returns the byte
        /// count, not the buffer length.
        /// </summary>
        public static int ReadAllBytesFromStream(Stream stream, ref byte[] buffer)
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
