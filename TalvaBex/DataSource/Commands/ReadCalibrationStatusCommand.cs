/*
 * Sends a one-byte request for the calibration status and turns the device's reply into a
 * CalibrationStatus holding two flags.
 */
using System;

namespace TalvaBex.DataSource.Commands
{
    public class ReadCalibrationStatusCommand : ACommand
    {
        /// <summary>
        /// No default is set, so this timeout is 0 unless a caller assigns one.
        /// </summary>
        public override int Timeout { get; set; }
        public override CommandType Type => CommandType.ReadCalibrationStatus;

        public override byte[] ToByteArray()
        {
            return new byte[] { IdCommandReadCalibrationStatus };
        }

        protected override bool ParseResponse(byte[] data, out object result)
        {
            result = null;

            try
            {
                if (data[0] == IdCommandReadCalibrationStatus)
                {
                    // Byte 1 sets in-board calibration and byte 2 sets value mapping. Only a value
                    // of exactly 1 counts as enabled, so 0, 2 or any other value reads as false.
                    result = new Calibration.CalibrationStatus()
                    {
                        EnableInBoardCalibration = data[1] == 1,
                        EnableValueMapping = data[2] == 1
                    };
                    return true;
                }
                else
                    return false;
            }
            catch
            {
                // A reply shorter than three bytes throws when indexed and ends up here, so it is
                // rejected rather than partly parsed.
                return false;
            }
        }
    }
}
