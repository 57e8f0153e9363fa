/*
 * Rebuilds a calibration table that the device sends as two streams of fragments, and turns it
 * into a CalibrationStatesCollection. ParseResponse checks the CRC of each fragment and appends
 * its payload to one of two MemoryStreams, chosen by the packet id: one holds the table header
 * with the ADC reference values, the other the per-pixel values. When the last-frame id arrives,
 * ParseCalibrationTableBytes rewinds both streams and decodes them. StartReading must be called
 * before a new read, because the streams keep whatever earlier reads appended.
 */
using TalvaBex.Calibration;
using TalvaBex.Helpers;
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace TalvaBex.DataSource.Commands
{
    class ReadCalibrationTableCommand : ACommand
    {
        public override CommandType Type => CommandType.ReadCalibrationTable;

        public override int Timeout { get; set; } = 15000;

        /// <summary>
        /// Both buffers live as long as the command and grow across fragments; only StartReading
        /// empties them.
        /// </summary>
        MemoryStream msAdcReferences = new MemoryStream();
        MemoryStream msCalibrationTable = new MemoryStream();

        public void StartReading()
        {
            msAdcReferences.SetLength(0);
            msCalibrationTable.SetLength(0);
        }

        public override byte[] ToByteArray()
        {
            return new byte[] { IdCommandReadCalibrationTableRequest };
        }

        /// <summary>
        /// Decodes the header stream in this order: width and height bytes, a 4-byte coefficient, a
        /// zero byte, a 4-byte offset, a zero byte, a 28-byte unit name, a zero byte, the value
        /// size, the reference count, then the reference values. A nonzero separator returns null,
        /// and any exception also yields null.
        /// </summary>
        CalibrationStatesCollection ParseCalibrationTableBytes()
        {
            var resultTable = new CalibrationStatesCollection(0, 0);

            try
            {
                // Writes in ParseResponse leave both positions at the end, so the streams must be
                // rewound before decoding.
                msAdcReferences.Position = 0;
                msCalibrationTable.Position = 0;

                int width = msAdcReferences.ReadByte();
                int height = msAdcReferences.ReadByte();

                byte[] buf = new byte[4];
                msAdcReferences.Read(buf, 0, 4);

                float measureCoeff = ProtocolHelper.GetFloat(buf, 0);

                if (msAdcReferences.ReadByte() != 0x00) return null;

                buf = new byte[4];
                msAdcReferences.Read(buf, 0, 4);
                float measureOffset = ProtocolHelper.GetFloat(buf, 0);

                if (msAdcReferences.ReadByte() != 0x00) return null;

                //27 symbol + 1 \0 
                buf = new byte[28];
                msAdcReferences.Read(buf, 0, 28);

                // The name ends at the first zero byte; if none of the 28 bytes is zero, all 28
                // are kept.
                int nameLength = 0;
                for (int i = 0; i < 28; i++)
                {
                    if (buf[i] == 0x00) break;
                    nameLength++;
                }

                Array.Resize(ref buf, nameLength);

                var measureUnitName = Encoding.UTF8.GetString(buf);

                if (msAdcReferences.ReadByte() != 0x00) return null;

                //read bytes per pixel value
                int bytesPerValue = msAdcReferences.ReadByte();

                //read and parse reference values
                int referenceValuesCount = msAdcReferences.ReadByte();

                List<uint> referenceValues = new List<uint>();
                // Values are read as 16-bit when the size byte is 2 and as 32-bit for any other
                // size.
                for (int i = 0; i < referenceValuesCount; i++)
                {
                    var buff = new byte[bytesPerValue];
                    msAdcReferences.Read(buff, 0, bytesPerValue);

                    uint val;

                    if (bytesPerValue == 2)
                    {
                        val = ProtocolHelper.GetUInt16(buff, 0);
                    }
                    else
                    {
                        val = ProtocolHelper.GetUInt32(buff, 0);
                    }

                    referenceValues.Add(val);
                }

                //read bytes per pixel value
                bytesPerValue = msCalibrationTable.ReadByte();

                //parse results
                resultTable.MatrixWidth = width;
                resultTable.MatrixHeight = height;
                resultTable.MeasureCoefficient = measureCoeff;
                resultTable.MeasureOffset = measureOffset;
                resultTable.MeasureUnitName = measureUnitName;

                // One state is built per reference value and named "State n" after its index. The
                // pixel stream holds the states one after another, and within a state x is the
                // outer loop and y the inner, stored at state[y, x]. Example: for a 2-wide, 3-high
                // matrix the first values fill [0,0], [1,0], [2,0], then [0,1].
                for (int referenceIndex = 0; referenceIndex < referenceValuesCount; referenceIndex++)
                {
                    CalibrationState state = new CalibrationState(width, height)
                    {
                        AdcReferenceValue = referenceValues[referenceIndex],
                        StateName = $"State {referenceIndex}"
                    };

                    for (int x = 0; x < width; x++)
                    {
                        for (int y = 0; y < height; y++)
                        {
                            var buff = new byte[bytesPerValue];
                            msCalibrationTable.Read(buff, 0, bytesPerValue);

                            uint val;

                            if (bytesPerValue == 2)
                            {
                                val = ProtocolHelper.GetUInt16(buff, 0);
                            }
                            else
                            {
                                val = ProtocolHelper.GetUInt32(buff, 0);
                            }

                            state[y, x] = val;
                        }
                    }

                    resultTable.Add(state);
                }

            }
            catch
            {
                resultTable = null;
            }

            return resultTable;
        }

        /// <summary>
        /// A fragment packet returns true even when its CRC fails, with result false to mark that
        /// case; the fragment is then not stored. The last-frame packet returns true with the
        /// decoded collection, or with null if decoding failed. Any other id, or an exception,
        /// returns false.
        /// </summary>
        protected override bool ParseResponse(byte[] data, out object result)
        {
            result = null;

            try
            {
                if (data[0] == IdCommandReadCalibrationTableAdcReferencesResponse) //reference values data
                {
                    // The last two bytes carry the CRC. The stored payload drops the id byte and
                    // those two bytes, so a 36-byte packet adds 33 bytes.
                    var crc = Crc16Helper.ComputeCrc16(data, data.Length - 2, 1);
                    var packageCrc = ProtocolHelper.GetUInt16(data, data.Length - 2);

                    if (crc == packageCrc)
                    {
                        if (msAdcReferences == null) msAdcReferences = new MemoryStream();

                        msAdcReferences.Write(data, 1, data.Length - 3);
                        result = true;
                        return true;
                    }
                    else
                    {
                        result = false;
                        return true;
                    }
                }
                else
                if (data[0] == IdCommandReadCalibrationTablePixelsValues) //calibration table data
                {
                    // Same framing as the reference fragments, but the payload goes to the pixel
                    // stream.
                    var crc = Crc16Helper.ComputeCrc16(data, data.Length - 2, 1);
                    var packageCrc = ProtocolHelper.GetUInt16(data, data.Length - 2);

                    if (crc == packageCrc)
                    {
                        if (msCalibrationTable == null) msCalibrationTable = new MemoryStream();

                        msCalibrationTable.Write(data, 1, data.Length - 3);
                        result = true;
                        return true;
                    }
                    else
                    {
                        result = false;
                        return true;
                    }
                }
                else
               if (data[0] == IdCommandReadCalibrationTableLastDataFrame) //calibration table parse
                {
                    result = ParseCalibrationTableBytes();
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }
    }
}
