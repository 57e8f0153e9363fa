/*
 * Reads one file from the device for a given analog module and stream. The request names the
 * module, stream and file type, and the device answers with a series of fragments. ParseResponse
 * runs once per fragment: it checks the CRC and IDs, opens a fresh buffer on a start fragment and
 * appends each payload. On the end fragment it decodes the whole buffer by FileType into FileData
 * and keeps the raw bytes in FileBinaryData. FileData must be set first, and for calibration files
 * its FileData must already hold a collection.
 */
using System;
using System.Collections.Generic;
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
    public class UniversalMatrixReadFileCommand : ACommand
    {
        #region ACommand impl
        public override CommandType Type
        {
            get { return CommandType.UniversalMatrixReadFileCommand; }
        }
        #endregion

        #region Private fields
        /// <summary>
        /// Collects fragment payloads between the start and end flags; it is replaced on every
        /// start fragment.
        /// </summary>
        private MemoryStream memoryStream;

        /// <summary>
        /// Set when a fragment fails its checks. Later fragments are then rejected until a new
        /// start fragment clears it.
        /// </summary>
        private bool hasError;

        /// <summary>
        /// Names the file to read and receives the decoded result. For the calibration cases, its
        /// FileData is also the collection that gets filled.
        /// </summary>
        private UniversalMatrixFileData fileDataStruct;
        #endregion

        #region Public properties
        public UniversalMatrixFileData FileData
        {
            get { return fileDataStruct; }
            set
            {
                fileDataStruct = value;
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
        #endregion

        #region Methods
        public override byte[] ToByteArray()
        {
            byte fileTypeByte;
            // File type codes on the wire: stream settings 0, frame processing JSON 1, calibration
            // references 2, calibration values 3. Any other type also sends 0.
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

            // The request is four bytes: command ID, module ID, stream ID and file type, with no
            // CRC.
            return new byte[]
                                {
                                IdUniversalMatrixReadFileCommand,
                                AnalogModuleId, 
                                StreamId,
                                fileTypeByte
                                };
        }

        #region Response
        protected override bool ParseResponse(byte[] data, out object result)
        {
            result = null;
            try
            {
                // Fragment layout: ID, module, stream, byte 3, control flags at byte 4, then the
                // payload, then a two-byte CRC.
                if (data[0] != IdUniversalMatrixReadFileCommand) return false;

                byte analogModuleId = data[1];
                byte streamId = data[2];
                byte crDat = data[3];
                byte ctrlFlags = data[4];
                // fragmentData is the whole fragment without its CRC, header included. The CRC is
                // computed over it, and the payload is later taken from offset 5.
                byte[] fragmentData = new byte[data.Length - 2];
                uint crc16 = ProtocolHelper.GetUInt16(data, data.Length - 2);
                Array.Copy(data, fragmentData, data.Length - 2);
                uint calcCrc16 = Crc16Helper.ComputeCrc16(fragmentData, fragmentData.Length, 1);
                // A bad CRC, or a fragment for another module or stream, blocks the transfer until
                // the next start fragment.
                if ((calcCrc16 != crc16) || (analogModuleId != AnalogModuleId) || (streamId != StreamId))
                {
                    this.hasError = true;
                    return false;
                }

                // Flag bit 0x01 marks the first fragment and 0x02 the last. A one-fragment file
                // sets both, so it is reset, appended and decoded in a single call.
                bool startFlag = (ctrlFlags & 0x01) > 0;
                if (startFlag)
                {
                    this.memoryStream?.Dispose();
                    this.memoryStream = new MemoryStream();
                    this.hasError = false;
                    // The command stopwatch is restarted here and after each middle fragment
                    // below, so a long transfer restarts it as fragments arrive.
                    RestartCommandStopwatch();
                }
                // After a rejected fragment, the following ones are dropped here, so a broken file
                // is not assembled.
                if (this.hasError) return false;

                // The payload starts after the 5 header bytes. For example, a 40-byte fragment
                // gives 38 bytes without its CRC and appends 33.
                this.memoryStream.Write(fragmentData, 5, fragmentData.Length - 5);
                // A result of true marks an accepted fragment; on the end fragment the decoded
                // struct replaces it.
                result = true;

                bool endFlag = (ctrlFlags & 0x02) > 0;
                if (endFlag)
                {
                    if (this.hasError) return false;
                    switch (fileDataStruct.FileType)
                    {
                        case DataContentType.StreamSettings:
                            // Stream settings arrive as UTF-8 text parsed by the board helper. The
                            // module and stream IDs are copied from the request, not from the
                            // text.
                            var inputFileConfigText = Encoding.UTF8.GetString(this.memoryStream.ToArray());
                            StreamConfiguration streamConfiguration = BoardConfigurationsHelper.ParseStreamConfiguration(inputFileConfigText);
                            streamConfiguration.AnalogModuleId = fileDataStruct.AnalogModuleId;
                            streamConfiguration.StreamId = fileDataStruct.StreamId;
                            fileDataStruct.FileData = streamConfiguration;
                            fileDataStruct.FileBinaryData = this.memoryStream.ToArray();
                            break;
                        case DataContentType.JsonFrameProcessingSettings:
                            // If the JSON fails to parse, FileData becomes null and FileBinaryData
                            // is left as it was. The call still returns the struct with true.
                            try
                            {
                                var inputJsonText = Encoding.UTF8.GetString(this.memoryStream.ToArray());
                                fileDataStruct.FileData = JsonConvert.DeserializeObject<FrameConfiguration>(inputJsonText);
                                fileDataStruct.FileBinaryData = this.memoryStream.ToArray();
                            }
                            catch
                            {
                                fileDataStruct.FileData = null;
                            }
                            break;
                        case DataContentType.CalibrationTableValues:
                            // Values layout: for each state, MatrixWidth × MatrixHeight cells,
                            // with i over the width outer and j over the height inner. Each cell
                            // is read with GetUInt16 when BytesPerValue is 2 and GetUInt32
                            // otherwise. After all cells, each state has a length byte and that
                            // many UTF-8 label bytes. For example, a 2×3 matrix with 2 states at 2
                            // bytes per value has 24 cell bytes before the labels.
                            CalibrationStatesCollection valuesCollection = fileDataStruct.FileData as CalibrationStatesCollection;
                            try
                            {
                                this.memoryStream.Position = 0;
                                var matrixWidth = valuesCollection.MatrixWidth;
                                var matrixHeight = valuesCollection.MatrixHeight;
                                var bytesPerValue = valuesCollection.BytesPerValue;
                                // The number of reference values sets how many states are read, so
                                // the collection must already hold its references.
                                var count = valuesCollection.AdcReferenceValues.Count;
                                for (int stateIndex = 0; stateIndex < count; stateIndex++)
                                {
                                    var state = valuesCollection[stateIndex];
                                    for (int i = 0; i < matrixWidth; i++)
                                    {
                                        for (int j = 0; j < matrixHeight; j++)
                                        {
                                            byte[] cellBytes = new byte[bytesPerValue];
                                            this.memoryStream.Read(cellBytes, 0, bytesPerValue);
                                            uint cellValue;
                                            if (bytesPerValue == 2)
                                                cellValue = ProtocolHelper.GetUInt16(cellBytes, 0);
                                            else
                                                cellValue = ProtocolHelper.GetUInt32(cellBytes, 0);
                                            state[j, i] = cellValue;
                                        }
                                    }
                                }
                                for (int stateIndex = 0; stateIndex < count; stateIndex++)
                                {
                                    var state = valuesCollection[stateIndex];
                                    var labelLength = this.memoryStream.ReadByte();
                                    byte[] label = new byte[labelLength];
                                    this.memoryStream.Read(label, 0, labelLength);
                                    state.StateName = Encoding.UTF8.GetString(label);
                                }
                            }
                            catch
                            {
                                // Any decoding error, including a missing collection, leaves
                                // FileData null while the raw bytes are still stored.
                                valuesCollection = null;
                            }
                            fileDataStruct.FileData = valuesCollection;
                            fileDataStruct.FileBinaryData = this.memoryStream.ToArray();
                            break;
                        case DataContentType.CalibrationTableReferences:
                            // References layout: width, height, bytes per value and value count,
                            // one byte each, then count values of that size. For example, the
                            // header 8, 4, 2, 3 is followed by 6 value bytes, 10 bytes in all.
                            CalibrationStatesCollection referencesCollection = fileDataStruct.FileData as CalibrationStatesCollection;
                            try
                            {
                                memoryStream.Position = 0;
                                var width = memoryStream.ReadByte();
                                var height = memoryStream.ReadByte();
                                var bytesForValues = memoryStream.ReadByte();
                                var count = memoryStream.ReadByte();
                                referencesCollection.MatrixWidth = width;
                                referencesCollection.MatrixHeight = height;
                                referencesCollection.BytesPerValue = bytesForValues;
                                var valuesList = new List<uint>();
                                for (int i = 0; i < count; i++)
                                {
                                    byte[] cellBytes = new byte[bytesForValues];
                                    memoryStream.Read(cellBytes, 0, bytesForValues);
                                    uint cellValue;
                                    if (bytesForValues == 2)
                                        cellValue = ProtocolHelper.GetUInt16(cellBytes, 0);
                                    else
                                        cellValue = ProtocolHelper.GetUInt32(cellBytes, 0);
                                    valuesList.Add(cellValue);
                                }
                                referencesCollection.AdcReferenceValues = valuesList;
                                fileDataStruct.FileData = referencesCollection;
                                fileDataStruct.FileBinaryData = memoryStream.ToArray();
                            }
                            catch
                            {
                                fileDataStruct.FileData = null;
                            }
                            break;
                    }

                    // The end fragment returns the struct even when decoding set its FileData to
                    // null.
                    result = fileDataStruct;                        
                    return true;
                }

                // Only a flags byte of exactly 0 or 1 restarts the stopwatch; a byte with any
                // other bit set does not.
                if ((ctrlFlags == 0) || (ctrlFlags == 1))
                    RestartCommandStopwatch();
            }
            catch
            {
                result = null;
                return false;
            }
            // A middle fragment that is accepted returns true with a result of true.
            return true;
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
