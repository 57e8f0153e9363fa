/*
 * Sends the board's global configuration as CRC-protected fragments. Setting FileData turns a
 * string payload into ASCII bytes, or a null payload into an empty file. It also sets the payload
 * size per fragment from the transmit buffer size and rewinds the send position. Each ToByteArray
 * call then emits the next fragment with a two-byte header and advances. A reply is accepted when
 * it starts with the command ID.
 */
using System;
using System.Text;

using TalvaBex.Enumerations;
using TalvaBex.Helpers;
using TalvaBex.UniversalBoardSettings;

namespace TalvaBex.DataSource.Commands
{
    public class UniversalMatrixWriteGlobalConfigurationCommand : ACommand
    {
        #region ACommand impl
        public override CommandType Type
        {
            get { return CommandType.UniversalMatrixWriteGlobalConfiguration; }
        }
        #endregion

        #region Private fields
        private int maximumFragmentSize = 32;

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

                // Only null and string payloads are converted here. For any other type,
                // FileBinaryData is used as it is already set on the struct.
                switch (fileDataStruct.FileData)
                {
                    case null:
                        fileDataStruct.FileBinaryData = new byte[0];
                        break;
                    case string:
                        fileDataStruct.FileBinaryData = Encoding.ASCII.GetBytes(fileDataStruct.FileData as string);
                        break;
                }
                commandDataIndex = 0;
            }
        }

        public int BytesLeft
        {
            get
            {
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

        public int MaximumFragmentSize
        {
            get { return maximumFragmentSize; }
            set
            {
                // Nine bytes of the transmit buffer are kept back. For example, 32 gives 23
                // payload bytes, and sizes below 23 fall back to 32.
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

            int leftBytes = this.BytesLeft;
            int thisStepBytes = this.BytesLeft;

            if (leftBytes > this.maximumFragmentSize)
            {
                thisStepBytes = this.maximumFragmentSize;
            }

            byte ctrlFlags = 0;

            // The start flag 0x01 goes on the first fragment, while nothing has been sent.
            if (leftBytes == this.FileBytesLength)
            {
                ctrlFlags |= 0x01;
            }

            // The end flag 0x02 is set when the remaining bytes fit. For example, 50 bytes at 23
            // per fragment go as 23 (0x01), 23 (0x00) and 4 (0x02).
            if (leftBytes <= this.MaximumFragmentSize)
            {
                ctrlFlags |= 0x02;
            }


            int commandHeaderLength = 2; //CommandCode + FragmentFlags;
            // A fragment is 2 header bytes, the payload and 2 CRC bytes, for example 27 bytes for
            // a 23-byte payload.
            int commandLength = commandHeaderLength + thisStepBytes + 2; //CRC



            result = new byte[commandLength];
            result[0] = IdUniversalMatrixWriteGlobalConfiguration;
            result[1] = ctrlFlags;


            Array.Copy(this.fileDataStruct.FileBinaryData, this.commandDataIndex, result, commandHeaderLength, thisStepBytes);

            // The CRC is computed over every byte before the final two and placed right after the
            // payload.
            ushort calculatedCrc16 = Crc16Helper.ComputeCrc16(result, result.Length - 2, 1);
            byte[] crc16bytes = ProtocolHelper.GetBytes(calculatedCrc16);

            int crc16Position = commandHeaderLength + thisStepBytes;
            result[crc16Position] = crc16bytes[0];
            result[crc16Position + 1] = crc16bytes[1];


            // Each call moves the send position forward by the payload size just used.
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
                // Only the first byte of the reply is checked.
                if (data[0] == IdUniversalMatrixWriteGlobalConfiguration)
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
