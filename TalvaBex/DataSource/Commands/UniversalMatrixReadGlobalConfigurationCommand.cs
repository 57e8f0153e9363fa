/*
 * Reads the board's global configuration, which the device sends as fragments of UTF-8 text. Each
 * ParseResponse call checks the fragment's CRC, opens a new buffer on the start flag and appends
 * the payload that follows the two-byte header. On the end flag it parses the text into a board
 * configuration and wraps it, together with the raw bytes, in a read-type file-data object.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Serialization;

using TalvaBex.Helpers;
using TalvaBex.Enumerations;
using TalvaBex.UniversalBoardSettings;
using TalvaBex.DeviceSession;
using TalvaBex.Settings;

using Newtonsoft.Json;

namespace TalvaBex.DataSource.Commands
{
    public class UniversalMatrixReadGlobalConfigurationCommand : ACommand
    {
        #region ACommand impl
        public override CommandType Type
        {
            get { return CommandType.UniversalMatrixReadGlobalConfiguration; }
        }
        #endregion

        #region Private fields
        private MemoryStream memoryStream;

        private bool hasError;
        #endregion

        #region Methods
        public override byte[] ToByteArray()
        {
            return new byte[] { IdUniversalMatrixReadGlobalConfiguration };
        }

        #region Response
        protected override bool ParseResponse(byte[] data, out object result)
        {
            result = null;
            try
            {
                if (data[0] != IdUniversalMatrixReadGlobalConfiguration) return false;

                // Fragment layout: ID, control flags (0x01 first, 0x02 last), payload, two-byte
                // CRC. There are no module or stream IDs in it.
                byte ctrlFlags = data[1];
                byte[] fragmentData = new byte[data.Length - 2];
                uint crc16 = ProtocolHelper.GetUInt16(data, data.Length - 2);
                // The CRC covers everything before the last two bytes, header included.
                Array.Copy(data, 0, fragmentData, 0, data.Length - 2);
                uint calcCrc16 = Crc16Helper.ComputeCrc16(fragmentData, fragmentData.Length, 1);

                // A failing fragment marks the transfer, so later fragments are dropped until a
                // new start fragment arrives.
                if (calcCrc16 != crc16)
                {
                    this.hasError = true;
                    return false;
                }

                bool startFlag = (ctrlFlags & 0x01) > 0;
                if (startFlag)
                {
                    this.memoryStream?.Dispose();
                    this.memoryStream = new MemoryStream();
                    this.hasError = false;
                }
                if (this.hasError) return false;

                // Offset 2 skips the ID and flags. For example, a 20-byte fragment appends 16
                // payload bytes.
                this.memoryStream.Write(fragmentData, 2, fragmentData.Length - 2);
                result = true;

                bool endFlag = (ctrlFlags & 0x02) > 0;
                if (endFlag)
                {
                    if (this.hasError) return false;

                    string inputFileConfigText = Encoding.UTF8.GetString(this.memoryStream.ToArray());
                    UniversalBoardConfiguration globalConfiguration = BoardConfigurationsHelper.ParseGlobalBoardConfiguration(inputFileConfigText);
                    UniversalMatrixFileData fileData = new UniversalMatrixFileData(DataContentType.GlobalSettings, DataOperationType.Read)
                    { FileData = globalConfiguration, FileBinaryData = this.memoryStream.ToArray() };

                    result = fileData;
                    return true;
                }

                // The stopwatch restarts only when the flags byte is exactly 0 or 1, so the last
                // fragment does not restart it.
                if ((ctrlFlags == 0) || (ctrlFlags == 1))
                    RestartCommandStopwatch();
            }
            catch
            {
                result = null;
                return false;
            }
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
