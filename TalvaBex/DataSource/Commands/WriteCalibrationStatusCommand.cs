/*
 * Sends the two calibration switches, in-board calibration and value mapping, as a 3-byte packet:
 * the command id, then 0x01 or 0x00 for each flag in that order.
 */
using System;

namespace TalvaBex.DataSource.Commands
{
    class WriteCalibrationStatusCommand : ACommand
    {
        private bool enableInBoardCalibration;
        private bool enableValueMapping;
        public override CommandType Type => CommandType.WriteCalibrationStatus;

        /// <summary>
        /// The property is write-only; the setter copies the two flags, and until it is used both
        /// flags stay false and are sent as 0x00.
        /// </summary>
        public Calibration.CalibrationStatus CalibrationStatus
        {
            set
            {
                enableInBoardCalibration = value.EnableInBoardCalibration;
                enableValueMapping = value.EnableValueMapping;
            }
        }

        public override int Timeout { get; set; } = 1000;

        public override byte[] ToByteArray()
        {
            byte[] data = new byte[3];
            data[0] = IdCommandWriteCalibrationStatus;
            data[1] = enableInBoardCalibration ? (byte)0x01 : (byte)0x00;
            data[2] = enableValueMapping ? (byte)0x01 : (byte)0x00;
            return data;
        }

        protected override bool ParseResponse(byte[] data, out object result)
        {
            result = null;

            // Any reply carrying the same id is taken as acknowledgement.
            if (data[0] == IdCommandWriteCalibrationStatus)
            {
                result = true;
                return true;
            }
            else
                return false;
        }
    }
}
