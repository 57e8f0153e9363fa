using TalvaBex.Helpers;
using System;

namespace TalvaBex.DataSource.Commands
{
    public class DataSampleCommand : ACommand
    {
        /// <summary>
        /// Количество байт в ответе помимо размерности матрицы
        /// </summary>
        const int AdditionalDataBeforeDataFrameDataDefaultMatrixOffset = 19;

        public override CommandType Type => CommandType.DataSample;

        private int GetPackageLength(DeviceSession.SessionInfo session)
        {
            // With no session the expected length is 0, so every frame fails the length check.
            if (session == null) return 0;

            int packagelenght;

            if (!(session.AdcResolutionBits > 16))
            {
                // Payload size is (width - ShiftX) * (height - ShiftY) values, at 2 bytes each up
                // to 16-bit ADC resolution and 4 bytes above that, plus 19 header bytes.
                packagelenght = AdditionalDataBeforeDataFrameDataDefaultMatrixOffset + 2 * (session.MatrixWidth - session.ShiftX) * (session.MatrixHeight - session.ShiftY);
            }
            else
            {
                packagelenght = AdditionalDataBeforeDataFrameDataDefaultMatrixOffset + 4 * (session.MatrixWidth - session.ShiftX) * (session.MatrixHeight - session.ShiftY);
            }
            return packagelenght;
        }

        protected override bool ParseResponse(byte[] data, out object result)
        {
            result = null;
            try
            {
                if (data[0] == 0x04)
                {
                    var session = GlobalVariables.SessionsCollection[0, 0];

                    // Frames whose length does not match the current session's matrix are dropped
                    // before any other check. For example, a 16x16 matrix at 12 bits gives 19 +
                    // 2*16*16 = 531 bytes.
                    if (data.Length != GetPackageLength(session)) return false;

                    // Bytes 1, 4, 7, 10, 13 and 16 must be zero for the header to count as valid.
                    // Any other frame is treated as corrupt.
                    if (data[1] == 0 && data[4] == 0 && data[7] == 0 && data[10] == 0 && data[13] == 0 && data[16] == 0)
                    {
                        // The stopwatch restarts only for frames that pass the header check.
                        RestartCommandStopwatch();

                        var datapkg = new FrameDataProcessing.DataSamplePackage(session, data);

                        int width = datapkg.Width;
                        int height = datapkg.Height;
                        int bytesperval = datapkg.BytesPerValue;

                        if (data.Length > AdditionalDataBeforeDataFrameDataDefaultMatrixOffset + width * height * bytesperval)
                        {
                            result = null;
                            return false;
                        }

                        uint valmask;
                        if (bytesperval == 2)
                        {
                            // The mask marks bits that must be zero. For example, 12-bit data
                            // gives 0x0FFF | 0xB000 = 0xBFFF, inverted and limited to 16 bits this
                            // is 0x4000, so a set bit 14 rejects the frame.
                            valmask = (uint)((1 << datapkg.AdcResolutionBits) - 1);
                            valmask |= 0xB000;
                            valmask = ~valmask;
                            valmask &= 0xFFFF;
                        }
                        else
                        {
                            valmask = (uint)((1 << datapkg.AdcResolutionBits) - 1);
                            valmask |= 0xB0000000;
                            valmask = ~valmask;
                            // Only 16 bits are read per value below, so the 4-byte case also
                            // checks just the low half of each value.
                            valmask &= 0xFFFF;
                        }



                        for (int i = 0; i < width * height; i++)
                        {
                            try
                            {
                                uint v = ProtocolHelper.GetUInt16(data, AdditionalDataBeforeDataFrameDataDefaultMatrixOffset + bytesperval * i);
                                if((v & valmask) != 0)
                                {
                                    result = null;
                                    return false;
                                }
                            }
                            catch
                            {
                                result = null;
                                return false;
                            }
                        }
                        result = datapkg;

                        return true;
                    }
                }

            }
            catch
            {
                return false;
            }

            return false;
        }

        public override byte[] ToByteArray()
        {
            // Sample frames are pushed by the device without being requested, so this command is
            // only used to parse them.
            throw new Exception("Matrix data sample is passive, no requests needed");
        }

        public override int Timeout { get; set; } = 3000;
    }
}
