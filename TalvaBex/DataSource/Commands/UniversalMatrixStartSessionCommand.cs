/*
 * Starts a session on the universal matrix board. The request is one ID byte. The reply must be
 * exactly 13 bytes with a matching CRC. It becomes a SessionInfo holding the module and stream
 * IDs, the device time, the ADC resolution, the matrix size and the start result.
 */
using System;
using System.Threading;

using TalvaBex.Helpers;
using TalvaBex.Enumerations;
using TalvaBex.DeviceSession;

namespace TalvaBex.DataSource.Commands
{
    public class UniversalMatrixStartSessionCommand : ACommand
    {
        #region ACommand impl
        public override CommandType Type
        {
            get { return CommandType.UniversalMatrixStartSessionCommand; }
        }
        #endregion

        #region Methods
        public override byte[] ToByteArray()
        {
            return new byte[] { IdUniversalMatrixStartSessionCommand };
        }

        #region Response
        protected override bool ParseResponse(byte[] data, out object result)
        {
            result = null;

            if (data[0] != IdUniversalMatrixStartSessionCommand) return false;

            try
            {
                // Reply layout: ID, module, stream, 4-byte Unix time at bytes 3 to 6, ADC bits at
                // 7, width at 8, height at 9, result code at 10, CRC at 11 and 12.
                if (data.Length == 13)
                {
                    byte analogModuleId = data[1];
                    byte streamId = data[2];
                    DateTime unixTime = ProtocolHelper.GetUnixTime(new byte[] { data[3], data[4], data[5], data[6] });
                    byte adcResolution = data[7];
                    byte matrixWidth = data[8];
                    byte matrixHeight = data[9];
                    // Result codes 0, 1 and 2 count as started. Any other code gives StartResult
                    // false, but the session info is still returned with true.
                    bool startResult = (data[10] == 0x00 || data[10] == 0x01 || data[10] == 0x02);
                    byte resultCode = data[10];
                    ushort incomingCrc16 = ProtocolHelper.GetUInt16(data, 11);
                    ushort calculatedCrc16 = Crc16Helper.ComputeCrc16(data, data.Length - 2, 1);

                    if (incomingCrc16 != calculatedCrc16) return false;

                    result = new SessionInfo()
                    {
                        AnalogModuleId = analogModuleId,
                        StreamId = streamId,
                        ReceivedHardwareType = HardwareType.UniversalMatrix,
                        MatrixWidth = matrixWidth,
                        MatrixHeight = matrixHeight,
                        AdcResolutionBits = adcResolution,
                        UnixTime = unixTime,
                        StartResult = startResult,
                        StartResultCode = resultCode
                    };
                    return true;
                }

            }
            catch
            {
                result = null;
                return false;
            }
            // A reply of any other length returns false.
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
