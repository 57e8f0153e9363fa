/*
 * Handles wait messages from the board; ToByteArray throws instead of building a request.
 * ParseResponse reads a 16-bit battery value from bytes 1 and 2 and checks the trailing CRC over
 * all earlier bytes. On a match, it restarts the command stopwatch and returns the battery value
 * as an int.
 */
using System;
using System.Threading;

using TalvaBex.Enumerations;
using TalvaBex.Helpers;

namespace TalvaBex.DataSource.Commands
{
    public class UniversalMatrixWaitCommand : ACommand
    {
        #region ACommand impl
        public override CommandType Type
        {
            get { return CommandType.UniversalMatrixWaitCommand; }
        }

        protected override bool ParseResponse(byte[] data, out object result)
        {
            result = null;
            try
            {
                if (data[0] != IdUniversalMatrixWaitCommand) return false;

                byte[] batteryBytes = new byte[2];
                Array.Copy(data, 1, batteryBytes, 0, 2);
                int batteryValue = ProtocolHelper.GetUInt16(batteryBytes, 0);

                byte[] fragmentData = new byte[data.Length - 2];
                uint crc16 = ProtocolHelper.GetUInt16(data, data.Length - 2);
                Array.Copy(data, 0, fragmentData, 0, data.Length - 2);
                uint calculatedCrc16 = Crc16Helper.ComputeCrc16(fragmentData, fragmentData.Length, 1);

                // A CRC mismatch returns false, and the stopwatch is not restarted.
                if (crc16 == calculatedCrc16)
                {
                    RestartCommandStopwatch();
                    result = batteryValue;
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

        public override byte[] ToByteArray()
        {
            throw new Exception("Universal matrix wait command is passive");
        }

        public override int Timeout
        {
            get;
            set;
        } = 0;
#endregion
    }
}
