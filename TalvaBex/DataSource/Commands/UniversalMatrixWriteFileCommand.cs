/*
 * Sends one file to the board for a given analog module and stream, in CRC-protected fragments.
 * Setting FileData converts the payload into FileBinaryData by type: ASCII string, binary
 * calibration references or values, or compact JSON frame configuration. It also sets the fragment
 * size from the transmit buffer size and rewinds the send position. Each ToByteArray call then
 * builds the next fragment and advances, so repeated calls walk through the file until BytesLeft
 * reaches zero. A reply is accepted when it echoes the command ID.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

using TalvaBex.Calibration;
using TalvaBex.Enumerations;
using TalvaBex.Helpers;
using TalvaBex.Settings;
using TalvaBex.UniversalBoardSettings;

using Newtonsoft.Json;

namespace TalvaBex.DataSource.Commands
{
    public class UniversalMatrixWriteFileCommand : ACommand
    {
        #region ACommand impl
        public override CommandType Type
        {
            get { return CommandType.UniversalMatrixWriteFileCommand; }
        }
        #endregion

        #region Private fields
        /// <summary>
        /// Payload bytes per fragment; it stays 32 until FileData sets it.
        /// </summary>
        private int maximumFragmentSize = 32;

        /// <summary>
        /// Offset in FileBinaryData of the next byte to send.
        /// </summary>
        private int commandDataIndex = 0;

        private UniversalMatrixFileData fileDataStruct;
        #endregion

        #region Public properties
        public UniversalMatrixFileData FileData
        {
            get { return fileDataStruct; }
            set
            {
                fileDataStruct = value;
                this.MaximumFragmentSize = value.TransmitBufferSize;

                switch (fileDataStruct.FileData)
                {
                    case null:
                        // With no data, a zero-length file is sent as one fragment with both start
                        // and end flags and an empty payload.
                        fileDataStruct.FileBinaryData = new byte[0];
                        break;
                    case string:
                        fileDataStruct.FileBinaryData = Encoding.ASCII.GetBytes(fileDataStruct.FileData as string);
                        break;
                    case CalibrationStatesCollection:
                        // References layout, the same one the read command parses: width, height,
                        // bytes per value and value count, one byte each. Then each value follows,
                        // 2 bytes when the detected size is 2, otherwise the first bytesForValues
                        // bytes of its 4-byte encoding. For example, 3 values at 2 bytes give 4 +
                        // 6 = 10 bytes.
                        if (fileDataStruct.FileType == DataContentType.CalibrationTableReferences)
                        {
                            var states = (CalibrationStatesCollection)fileDataStruct.FileData;
                            var bytesForValues = states.DetectBytesPersValuesLength();
                            var referenceValues = states.AdcReferenceValues;

                            MemoryStream memoryStream = new MemoryStream();
                            // Each header field takes a single byte.
                            memoryStream.WriteByte((byte)states.MatrixWidth);
                            memoryStream.WriteByte((byte)states.MatrixHeight);
                            memoryStream.WriteByte((byte)bytesForValues);
                            memoryStream.WriteByte((byte)states.AdcReferenceValues.Count);

                            for (int referenceIndex = 0; referenceIndex < referenceValues.Count; referenceIndex++)
                            {
                                byte[] cellValueBytes;
                                if (bytesForValues == 2)
                                {
                                    cellValueBytes = ProtocolHelper.GetBytes((ushort)referenceValues[referenceIndex]);
                                }
                                else
                                {
                                    cellValueBytes = ProtocolHelper.GetBytes(referenceValues[referenceIndex]);
                                }
                                memoryStream.Write(cellValueBytes, 0, bytesForValues);
                            }

                            fileDataStruct.FileBinaryData = memoryStream.ToArray();

                            memoryStream.Close();
                            memoryStream.Dispose();
                        }
                        if (fileDataStruct.FileType == DataContentType.CalibrationTableValues)
                        {
                            var states = (CalibrationStatesCollection)fileDataStruct.FileData;
                            var bytesForValues = states.DetectBytesPersValuesLength();
                            MemoryStream memoryStream = new MemoryStream();
                            // width takes MatrixHeight and height takes MatrixWidth. The loops
                            // therefore run i over MatrixWidth outer and j over MatrixHeight
                            // inner, writing state[j, i]. This is the same cell order the read
                            // command uses.
                            var width = states.MatrixHeight;
                            var height = states.MatrixWidth;
                            foreach (var state in states.ToList())
                            {
                                for (int i = 0; i < height; i++)
                                {
                                    for (int j = 0; j < width; j++)
                                    {
                                        byte[] cellValueBytes;
                                        if (bytesForValues == 2)
                                        {
                                            cellValueBytes = ProtocolHelper.GetBytes((ushort)state[j, i]);
                                        }
                                        else
                                        {
                                            cellValueBytes = ProtocolHelper.GetBytes(state[j, i]);
                                        }
                                        memoryStream.Write(cellValueBytes, 0, bytesForValues);
                                    }
                                }
                            }
                            // The labels come after all cells, one length byte then the UTF-8
                            // bytes for each state, in the same state order.
                            foreach (var state in states.ToList())
                            {
                                var labelBytes = Encoding.UTF8.GetBytes(state.StateName);
                                memoryStream.WriteByte((byte)labelBytes.Length);
                                memoryStream.Write(labelBytes, 0, labelBytes.Length);
                            }
                            fileDataStruct.FileBinaryData = memoryStream.ToArray();
                            memoryStream.Close();
                            memoryStream.Dispose();
                        }
                        break;
                    case FrameConfiguration:
                        // Formatting.None gives compact JSON with no whitespace.
                        var str = JsonConvert.SerializeObject(fileDataStruct.FileData, Formatting.None);
                        fileDataStruct.FileBinaryData = Encoding.UTF8.GetBytes(str);
                        break;
                }
                // Rewinds so that a new FileData is sent from its first byte.
                commandDataIndex = 0;
            }
        }

        private byte AnalogModuleId
        {
            get { return (byte)fileDataStruct.AnalogModuleId; }
        }

        private byte StreamId
        {
            get { return (byte)fileDataStruct.StreamId; }
        }

        private DataContentType FileType
        {
            get { return fileDataStruct.FileType; }
        }

        public int BytesLeft
        {
            get
            {
                // When no binary form was built, nothing is left to send.
                if (fileDataStruct.FileBinaryData == null) return 0;
                return fileDataStruct.FileBinaryData.Length - this.commandDataIndex;
            }
        }

        private int FileBytesLength
        {
            get
            {
                if (fileDataStruct.FileBinaryData == null) return 0;
                else return fileDataStruct.FileBinaryData.Length;
            }
        }

        /// <summary>
        /// Takes a transmit buffer size and keeps 9 bytes of it back, so 64 gives 55 payload bytes.
        /// Any size below 23 falls back to 32.
        /// </summary>
        public int MaximumFragmentSize
        {
            get { return maximumFragmentSize; }
            set
            {
                if (value < 23)
                {
                    this.maximumFragmentSize = 32;
                }
                else
                {
                    this.maximumFragmentSize = value - 9;
                }
            }
        }
        #endregion

        #region Methods

        #region Request
        public override byte[] ToByteArray()
        {
            byte[] result = null;

            byte fileTypeByte;
            // Same file type codes as the read command: 0 stream settings, 1 frame JSON, 2
            // references, 3 values. Other types send 0.
            switch (FileType)
            {
                case DataContentType.StreamSettings:
                    fileTypeByte = 0;
                    break;
                case DataContentType.JsonFrameProcessingSettings:
                    fileTypeByte = 1;
                    break;
                case DataContentType.CalibrationTableReferences:
                    fileTypeByte = 2;
                    break;
                case DataContentType.CalibrationTableValues:
                    fileTypeByte = 3;
                    break;
                default:
                    fileTypeByte = 0x00;
                    break;
            }

            // Example with 55-byte fragments and a 120-byte file: successive calls send 55 bytes
            // (flags 0x01), 55 bytes (0x00) and 10 bytes (0x02).
            int leftBytes = this.BytesLeft;
            int thisStepBytes = this.BytesLeft;

            if (leftBytes > this.maximumFragmentSize)
            {
                thisStepBytes = this.maximumFragmentSize;
            }

            byte ctrlFlags = 0;

            // The start flag is set only while nothing has been sent yet.
            if (leftBytes == this.FileBytesLength)
            {
                ctrlFlags |= 0x01;
            }

            // The end flag is set when the rest fits in this fragment. A file no longer than one
            // fragment gets both flags, 0x03.
            if (leftBytes <= this.MaximumFragmentSize)
            {
                ctrlFlags |= 0x02;
            }

            int commandHeaderLength = 5; //0x36 + AnalogModuleId + StreamId + FileType + ControlFlags;
            // A fragment is 5 header bytes, the payload and 2 CRC bytes. With a 55-byte payload
            // that is 62 bytes.
            int commandLength = commandHeaderLength + thisStepBytes + 2;//CRC


            result = new byte[commandLength];
            result[0] = IdUniversalMatrixWriteFileCommand;
            result[1] = AnalogModuleId;
            result[2] = StreamId;
            result[3] = fileTypeByte;
            result[4] = ctrlFlags;

            Array.Copy(this.fileDataStruct.FileBinaryData, this.commandDataIndex, result, commandHeaderLength, thisStepBytes);

            // The CRC covers the header and payload, meaning all but the last two bytes, and is
            // written into those two bytes.
            ushort calculatedCrc16 = Crc16Helper.ComputeCrc16(result, result.Length - 2, 1);
            byte[] crc16bytes = ProtocolHelper.GetBytes(calculatedCrc16);

            int crc16Position = commandHeaderLength + thisStepBytes;
            result[crc16Position] = crc16bytes[0];
            result[crc16Position + 1] = crc16bytes[1];

            // Each call uses up one fragment's worth of data. Another call after the last fragment
            // builds an empty fragment flagged as last.
            this.commandDataIndex += thisStepBytes;

            return result;
        }
        #endregion

        #region Response
        protected override bool ParseResponse(byte[] data, out object result)
        {
            result = null;
            try
            {
                // Success needs only the command ID as the first byte.
                if (data[0] == IdUniversalMatrixWriteFileCommand)
                {
                    result = true;
                    return true;
                }
            }
            catch
            {
                result = null;
                return false;
            }
            return false;
        }

        public override int Timeout
        {
            get;
            set;
        } = 3000;
        #endregion
        #endregion
    }
}
