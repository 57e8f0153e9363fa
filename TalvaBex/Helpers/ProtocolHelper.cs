/*
 * Frames outgoing payloads with an eight-byte header and recovers them from a receive buffer, and
 * converts between numbers and little-endian bytes. A reader first calls GetPreambleStartIndex to
 * advance its read index to a plausible header. It then calls GetPackage to copy the payload once
 * enough bytes have arrived. All multi-byte values are little-endian whatever the platform's byte
 * order.
 */
using TalvaBex.Enumerations;
using System;

namespace TalvaBex.Helpers
{
    public static class ProtocolHelper
    {
        /// <summary>
        /// Header bytes 0 to 7 plus the first payload byte; a header is recognised only once these
        /// nine bytes are buffered.
        /// </summary>
        public const int PackagePreambleLength = 9;
        private const byte PREAMBLE_0 = 0xff;
        private const byte PREAMBLE_1 = 0xff;
        private const byte PREAMBLE_2 = 0xff;
        private const byte PREAMBLE_3 = 0xff;
        private const byte DIVIDER = 0x00;

        //format:
        //bytes 0-3 - 0xff
        //byte 4 - divider
        //byte 5 - length of package starting from byte 8
        //byte 6 ^
        //byte 7 - divider
        //byte 8 - comamnd type

        public static bool GetPreambleStartIndex(byte[] buffer, ref int bufferDataReadIndex, int bufferDataWriteIndex)
        {
            // Tries only start positions with at least nine bytes before the write index; on
            // false, the read index stops there, so the last eight bytes remain for the next scan
            // once more data arrives.
            while (bufferDataReadIndex < bufferDataWriteIndex - PackagePreambleLength + 1)
            {
                if (buffer[bufferDataReadIndex] != PREAMBLE_0)
                {
                    bufferDataReadIndex++;
                    continue;
                }

                // Besides the fixed bytes, the length must be nonzero and the first payload byte
                // nonzero, which rejects runs of 0xff followed by zeros.
                if (buffer[bufferDataReadIndex] == PREAMBLE_0
                    && buffer[bufferDataReadIndex + 1] == PREAMBLE_1
                    && buffer[bufferDataReadIndex + 2] == PREAMBLE_2
                    && buffer[bufferDataReadIndex + 3] == PREAMBLE_3
                    && buffer[bufferDataReadIndex + 4] == DIVIDER
                    && (buffer[bufferDataReadIndex + 5] != 0 || buffer[bufferDataReadIndex + 6] != 0)
                    && buffer[bufferDataReadIndex + 7] == DIVIDER
                    && buffer[bufferDataReadIndex + 8] != DIVIDER
                    )
                {
                    return true;
                }

                bufferDataReadIndex++;
            }
            return false;
        }

        public static byte[] GetPackage(byte[] buffer, int protocolPreambleStartIndex, int bufferDataWriteIndex)
        {
            int protocolAvailableLength = bufferDataWriteIndex - protocolPreambleStartIndex;

            // Returns null while the length bytes or the payload have not fully arrived, so the
            // caller can retry with the same start index.
            if (protocolAvailableLength < PackagePreambleLength - 2)
                return null;

            var payloadLength = GetUInt16(buffer, protocolPreambleStartIndex + 5);
            // Trace: a 3-byte payload framed by PackageToTransport has length field 4 and 11 bytes
            // in total; this check needs 7 + 4 = 11 available, then copies 3 bytes from offset 8.
            if (protocolAvailableLength < PackagePreambleLength - 2 + payloadLength)
                return null;

            int resultlength = payloadLength - 1;
            var result = new byte[resultlength];
            Array.Copy(buffer, protocolPreambleStartIndex + ProtocolHelper.PackagePreambleLength - 1, result, 0, resultlength);

            return result;
        }

        /// <summary>
        /// The length field is the data length plus one, matching the minus one in GetPackage, so a
        /// framed payload comes back unchanged; the first data byte sits at offset 8, where the
        /// format places the command type.
        /// </summary>
        public static byte[] PackageToTransport(byte[] data)
        {
            var lengthBytes = GetBytes((ushort)(data.Length + 1));
            var result = new byte[data.Length + 8];
            result[0] = PREAMBLE_0;
            result[1] = PREAMBLE_1;
            result[2] = PREAMBLE_2;
            result[3] = PREAMBLE_3;
            result[4] = DIVIDER;
            result[5] = lengthBytes[0];
            result[6] = lengthBytes[1];
            result[7] = DIVIDER;
            data.CopyTo(result, 8);
            return result;
        }

        /// <summary>
        /// BitConverter follows the platform's byte order, so bytes are reversed on big-endian
        /// machines to give little-endian output.
        /// </summary>
        public static byte[] GetBytes(short value)
        {
            var bytes = BitConverter.GetBytes(value);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }

        public static byte[] GetBytes(ushort value)
        {
            var bytes = BitConverter.GetBytes(value);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }

        public static byte[] GetBytes(uint value)
        {
            var bytes = BitConverter.GetBytes(value);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }

        public static byte[] GetBytes(int value)
        {
            var bytes = BitConverter.GetBytes(value);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }

        public static byte[] GetBytes(float value)
        {
            var bytes = BitConverter.GetBytes(value);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }

        /// <summary>
        /// Copies two bytes out before reversing, so the source buffer is never altered; throws if
        /// fewer than two bytes remain at index.
        /// </summary>
        public static ushort GetUInt16(byte[] data, int index = 0)
        {
            var valueBytes = new byte[sizeof(ushort)];

            Array.Copy(data, index, valueBytes, 0, sizeof(ushort));

            if (!BitConverter.IsLittleEndian)
                Array.Reverse(valueBytes);

            return BitConverter.ToUInt16(valueBytes, 0);
        }

        public static uint GetUInt32(byte[] data, int index = 0)
        {
            var valueBytes = new byte[sizeof(uint)];

            Array.Copy(data, index, valueBytes, 0, sizeof(uint));

            if (!BitConverter.IsLittleEndian)
                Array.Reverse(valueBytes);

            return BitConverter.ToUInt32(valueBytes, 0);
        }

        /// <summary>
        /// Reads a signed 16-bit value and widens it to int, so 0xFF 0xFF gives -1.
        /// </summary>
        public static int GetInt16(byte[] data, int index = 0)
        {
            var valueBytes = new byte[sizeof(short)];

            Array.Copy(data, index, valueBytes, 0, sizeof(short));

            if (!BitConverter.IsLittleEndian)
                Array.Reverse(valueBytes);

            return BitConverter.ToInt16(valueBytes, 0);
        }

        public static int GetInt32(byte[] data, int index = 0)
        {
            var valueBytes = new byte[sizeof(int)];

            Array.Copy(data, index, valueBytes, 0, sizeof(int));

            if (!BitConverter.IsLittleEndian)
                Array.Reverse(valueBytes);

            return BitConverter.ToInt32(valueBytes, 0);
        }

        public static float GetFloat(byte[] data, int index = 0)
        {
            var bytes = new byte[sizeof(float)];

            Array.Copy(data, index, bytes, 0, sizeof(float));

            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytes);

            return BitConverter.ToSingle(bytes, 0);
        }

        /// <summary>
        /// Reads the first four bytes as a signed little-endian count of seconds.
        /// </summary>
        public static DateTime GetUnixTime(byte[] data)
        {
            return GetUnixTime(GetInt32(data));
        }

        /// <summary>
        /// Adds the seconds to midnight of 1 January 1970 with DateTimeKind.Unspecified; negative
        /// values give earlier times.
        /// </summary>
        public static DateTime GetUnixTime(int seconds)
        {
            return new DateTime(1970, 1, 1).AddSeconds(seconds);
        }
    }
}
