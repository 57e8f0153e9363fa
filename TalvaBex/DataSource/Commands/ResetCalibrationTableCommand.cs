/*
 * Asks the device to reset its calibration table and returns the amount of work the device reports
 * in its reply.
 */
using System;

namespace TalvaBex.DataSource.Commands
{
    class ResetCalibrationTableCommand : ACommand
    {
        public bool WriteAutoStart;

        public override CommandType Type => CommandType.ResetCalibrationTable;

        public override int Timeout { get; set; } = 8000;

        public override byte[] ToByteArray()
        {
            return new byte[] { IdCommandResetCalibrationTable };
        }

        protected override bool ParseResponse(byte[] data, out object result)
        {
            result = null;

            try
            {
                // The reply must be longer than 3 bytes. Byte 2 is a packet count multiplied by 32
                // to give a cell count, and byte 3 is taken as cells per second, both returned in
                // a two-element int array. Example: byte 2 = 10 gives 320 cells.
                if (data[0] == IdCommandResetCalibrationTable && data.Length > 3)
                {
                    byte packetCount = data[2];

                    int cellCount = packetCount * 32; //sizeof data packet is 32 bytes

                    int cellsPerSecond = data[3];

                    result = new int[] { cellCount, cellsPerSecond };

                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
    }
}
