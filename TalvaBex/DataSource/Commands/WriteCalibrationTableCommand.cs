/*
 * Serializes a CalibrationStatesCollection and sends it to the device as a series of packets, one
 * per ToByteArray call. Setting CalibrationTable encodes the reference values and all pixel values
 * into two byte arrays and resets the cursor. ToByteArray first emits a header packet carrying
 * every reference value, then pixel packets of at most MaximumFragmentSize data bytes, advancing
 * commandReadIndex as it goes; BytesLeft reports what remains of the current part. The layout
 * matches what ReadCalibrationTableCommand decodes, including the x-outer, y-inner pixel order.
 */
using TalvaBex.Calibration;
using TalvaBex.Helpers;
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace TalvaBex.DataSource.Commands
{
    class WriteCalibrationTableCommand : ACommand
    {
        /// <summary>
        /// Both arrays are encoded once by the CalibrationTable setter; each value takes
        /// bytesPerValue bytes.
        /// </summary>
        byte[] referenceTableBytes;
        byte[] pixelsValuesBytes;
        int bytesPerValue;

        public override CommandType Type => CommandType.WriteCalibrationTable;

        enum CalibrationTablePart
        {
            None,
            ReferenceValues,
            PixelsValues
        }

        /// <summary>
        /// Selects which array ToByteArray sends from; commandReadIndex is the offset into that
        /// array.
        /// </summary>
        CalibrationTablePart currentTablePart;

        int commandReadIndex;

        public override int Timeout { get; set; } = 3000;

        CalibrationStatesCollection calibrationTable;
        public CalibrationStatesCollection CalibrationTable
        {
            // Values are written as 16-bit when the detected size is 2 and as 32-bit otherwise.
            // Pixels go state by state, x outer and y inner, read from state[y, x]. Example: 3
            // states of a 16×16 matrix at 2 bytes give 3·16·16·2 = 1536 pixel bytes and 6
            // reference bytes.
            set
            {
                calibrationTable = value;
                currentTablePart = CalibrationTablePart.ReferenceValues;
                commandReadIndex = 0;

                if (calibrationTable == null) throw new ArgumentNullException("calibration table");

                bytesPerValue = calibrationTable.DetectBytesPersValuesLength();

                var referenceValues = calibrationTable.AdcReferenceValues;

                referenceTableBytes = new byte[bytesPerValue * referenceValues.Count];

                MemoryStream ms = new MemoryStream();

                for (int i = 0; i < referenceValues.Count; i++)
                {
                    byte[] buff;
                    if (bytesPerValue == 2)
                    {
                        buff = ProtocolHelper.GetBytes((ushort)referenceValues[i]);
                    }
                    else
                    {
                        buff = ProtocolHelper.GetBytes((uint)referenceValues[i]);
                    }

                    ms.Write(buff, 0, bytesPerValue);
                }
                referenceTableBytes = ms.ToArray();

                ms.SetLength(0);

                var matrixHeight = calibrationTable.MatrixHeight;
                var matrixWidth = calibrationTable.MatrixWidth;
                var statesCount = calibrationTable.Count;

                pixelsValuesBytes = new byte[bytesPerValue * matrixHeight * matrixWidth * statesCount];

                foreach (var state in calibrationTable.ToList())
                {
                    for (int x = 0; x < matrixWidth; x++)
                    {
                        for (int y = 0; y < matrixHeight; y++)
                        {
                            byte[] buff;

                            if (bytesPerValue == 2)
                            {
                                buff = ProtocolHelper.GetBytes((ushort)state[y, x]);
                            }
                            else
                            {
                                buff = ProtocolHelper.GetBytes((uint)state[y, x]);
                            }

                            ms.Write(buff, 0, bytesPerValue);
                        }
                    }
                }
                pixelsValuesBytes = ms.ToArray();

                ms.Close();
            }
        }

        /// <summary>
        /// Проверывает годятся ли для текущей таблицы калибровки текущие данные с матрицы по размерности выдаваемых данных
        /// </summary>
        /// <param name="dataResolution"></param>
        /// <returns></returns>
        public bool IsDataResolutionCompatible(int dataResolution)
        {
            bool result = true;

            if (calibrationTable != null)
            {
                int tableBytesPerValue = calibrationTable.DetectBytesPersValuesLength();

                // The bytes a value needs are rounded up: 20-bit data needs 3 bytes, which will not
                // fit a 2-byte table, while data of 12 bits needs 2, so any table accepts it.
                if ((dataResolution + 7) / 8 > tableBytesPerValue)
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// The fragment size applies only to pixel packets; the setter raises any value below 32 to
        /// 32.
        /// </summary>
        int maximumFragmentSize = 32;

        public int MaximumFragmentSize
        {
            set
            {
                if (value < 32) maximumFragmentSize = 32;
                else maximumFragmentSize = value;
            }
            get
            {
                return maximumFragmentSize;
            }
        }

        /// <summary>
        /// Gives the remaining bytes of the current part, and 0 when no table is set or the part is
        /// None.
        /// </summary>
        public int BytesLeft
        {
            get
            {
                int bytesLeft = 0;

                if (calibrationTable == null) return 0;

                switch (currentTablePart)
                {
                    case CalibrationTablePart.ReferenceValues:
                        bytesLeft = referenceTableBytes.Length - commandReadIndex;
                        break;
                    case CalibrationTablePart.PixelsValues:
                        bytesLeft = pixelsValuesBytes.Length - commandReadIndex;
                        break;
                }

                return bytesLeft;
            }
        }

        /// <summary>
        /// Each call consumes data and moves the cursor, so packets must be sent in the order they
        /// are produced.
        /// </summary>
        public override byte[] ToByteArray()
        {
            byte[] result = null;

            int bytesToWrite;
            int bytesLeft = bytesToWrite = BytesLeft;

            // Only pixel data is split; the whole reference part goes out in one packet.
            if (currentTablePart == CalibrationTablePart.PixelsValues)
            {
                if (bytesLeft > maximumFragmentSize)
                {
                    bytesToWrite = maximumFragmentSize;
                }
            }

            switch (currentTablePart)
            {
                case CalibrationTablePart.ReferenceValues:

                    // Header layout: byte 0 is the id, bytes 1–2 the width and height, 3–6 the
                    // coefficient, 8–11 the offset, 13–40 the unit name cut to 28 bytes, 42 the
                    // value size and 43 the state count, followed by the reference bytes and the
                    // CRC. Bytes 7, 12 and 41 and any unused name bytes stay zero, matching the
                    // separators and terminator the reading side checks. Example: 3 states at 2
                    // bytes make a 42 + 2 + 6 + 2 = 52-byte packet.
                    int pos = 42;

                    result = new byte[pos + 1 + 1 + bytesToWrite + 2]; //42 bytes before table header + 1 byte bytes per pixel + 1 byte reference values count + data block + crc16

                    result[0] = IdCommandWriteAdcReferenceValues;

                    result[1] = (byte)calibrationTable.MatrixWidth;
                    result[2] = (byte)calibrationTable.MatrixHeight;

                    var buff = ProtocolHelper.GetBytes(calibrationTable.MeasureCoefficient);
                    var offsetBytes = ProtocolHelper.GetBytes(calibrationTable.MeasureOffset);
                    var unitNameBytes = Encoding.UTF8.GetBytes(calibrationTable.MeasureUnitName);

                    //no more than 28 
                    if (unitNameBytes.Length > 28) Array.Resize(ref unitNameBytes, 28);

                    Array.Copy(buff, 0, result, 3, 4);
                    Array.Copy(offsetBytes, 0, result, 8, 4);
                    Array.Copy(unitNameBytes, 0, result, 13, unitNameBytes.Length);

                    result[pos++] = (byte)bytesPerValue;
                    result[pos++] = (byte)calibrationTable.Count;

                    Array.Copy(referenceTableBytes, commandReadIndex, result, pos, bytesToWrite);

                    // The CRC is computed while its own two bytes are still zero, then written
                    // into the last two bytes.
                    ushort crc = Crc16Helper.ComputeCrc16(result, result.Length - 2, 1);
                    var crcBytes = ProtocolHelper.GetBytes(crc);


                    int crcPos = pos + bytesToWrite;

                    result[crcPos] = crcBytes[0];
                    result[crcPos + 1] = crcBytes[1];

                    commandReadIndex += bytesToWrite;

                    // Once the reference part is used up, the cursor resets and the next call
                    // starts the pixel part.
                    if (BytesLeft == 0)
                    {
                        currentTablePart = CalibrationTablePart.PixelsValues;
                        commandReadIndex = 0;
                    }

                    break;

                case CalibrationTablePart.PixelsValues:

                    pos = 2;

                    // Pixel packet layout is id, value size, up to MaximumFragmentSize data bytes,
                    // then the CRC. Example: 1536 pixel bytes at the default size of 32 take 48
                    // packets of 36 bytes each.
                    result = new byte[pos + bytesToWrite + 2]; //1 packet header + 1 bytesperpixel + data block + crc16

                    result[0] = IdCommandWritePixelsCalibrationTable;

                    result[1] = (byte)bytesPerValue;

                    Array.Copy(pixelsValuesBytes, commandReadIndex, result, pos, bytesToWrite);

                    ushort crc1 = Crc16Helper.ComputeCrc16(result, result.Length - 2, 1);
                    var crcBytes1 = ProtocolHelper.GetBytes(crc1);

                    int crcPos1 = pos + bytesToWrite;
                    result[crcPos1] = crcBytes1[0];
                    result[crcPos1 + 1] = crcBytes1[1];

                    // The part never moves past PixelsValues; BytesLeft drops to 0 after the last
                    // fragment.
                    commandReadIndex += bytesToWrite;

                    break;
            }

            return result;

        }



        protected override bool ParseResponse(byte[] data, out object result)
        {
            result = null;

            // Both packet ids are acknowledged the same way, with result true.
            if (data[0] == IdCommandWriteAdcReferenceValues || data[0] == IdCommandWritePixelsCalibrationTable)
            {
                result = true;
                return true;
            }
            else
                return false;
        }
    }
}
