using System;

namespace TalvaBex.Helpers
{
    /// <summary>
    /// This is a table-driven reflected CRC16. Polynomial 0xA001 is 0x8005 bit-reversed, bits are
    /// taken least significant first, the start value is 0xFFFF, and there is no final XOR.
    /// </summary>
    public static class Crc16Helper
    {
        private const ushort Polynomial = 0xA001;
        private const ushort CrcInitialValue = 0xFFFF;
        private static readonly ushort[] table = new ushort[256];

        static Crc16Helper()
        {
            // Each entry is the CRC step for byte i after eight shifts, so the main loop needs one
            // lookup per byte.
            for (ushort i = 0; i < table.Length; i++)
            {
                ushort value = 0;
                ushort temp = i;
                for (byte j = 0; j < 8; j++)
                {
                    if (((value ^ temp) & 0x0001) != 0)
                    {
                        value = (ushort)((value >> 1) ^ Polynomial);
                    }
                    else
                    {
                        value >>= 1;
                    }

                    temp >>= 1;
                }

                table[i] = value;
            }
        }

        /// <summary>
        /// Метод, используемый для расчета контрольной суммы на передачу, учитывает дополнительные требования CAN -> 2 байта обязательно в начале
        /// </summary>
        /// <param name="dataArray">Буфер данных, по которому нужно подсчитать CRC16</param>
        /// <param name="dataLength">Количество байт данных, по которым нужно произвести подсчет CRC16</param>
        /// <param name="zeroBytesBeforeData">Количестно нулевых байт, которые нужно будет добавить к сообщению для расчета CRC16</param>
        /// <returns>Значение контрольной суммы</returns>
        public static ushort ComputeCrc16(byte[] dataArray, int dataLength, int zeroBytesBeforeData)
        {
            // Начальное значение CRC16
            ushort crc = CrcInitialValue;

            // A buffer shorter than dataLength returns 0xFFFF unchanged instead of throwing.
            if (dataArray.Length < dataLength)
                return crc;

            // Leading zero bytes change the result because the register starts at 0xFFFF. With
            // dataLength 3 and 2 zeros, a 5-byte buffer is checked with the data at indexes 2 to
            // 4.
            byte[] buffer = new byte[dataLength + zeroBytesBeforeData];
            Array.Copy(dataArray, 0, buffer, zeroBytesBeforeData, dataLength);
            ComputeChecksum(ref crc, buffer);

            return crc;
        }

        private static void ComputeChecksum(ref ushort crc, byte[] bytes)
        {
            for (int index = 0; index < bytes.Length; ++index)
            {
                byte b = (byte)(crc ^ bytes[index]);
                crc = (ushort)((crc >> 8) ^ table[b]);
            }
        }
    }
}
