/*
 * Checks a matrix sample packet that the device sends on its own and wraps it in a
 * DataSamplePackage. ParseResponse first checks the leading id byte. It then compares the packet
 * length with the length GetPackageLength derives from the first session in
 * GlobalVariables.SessionsCollection, and requires zero bytes at fixed header positions. Last, it
 * scans every matrix value against a bit mask built from the ADC resolution. The command stopwatch
 * is restarted once the header checks pass, before the package is built, and ToByteArray throws,
 * so no request is ever produced.
 */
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

        /// <summary>
        /// Expected packet size is the 19 header bytes plus one value per pixel of the window left
        /// after subtracting ShiftX and ShiftY, at 2 bytes when AdcResolutionBits is 16 or less and
        /// 4 above. Example: a 32×32 matrix with no shift at 12 bits gives 19 + 2·32·32 = 2067. A
        /// null session yields 0, which no packet holding an id byte can match.
        /// </summary>
        private int GetPackageLength(DeviceSession.SessionInfo session)
        {
            if (session == null) return 0;

            int packageLength;

            if (!(session.AdcResolutionBits > 16))
            {
                packageLength = AdditionalDataBeforeDataFrameDataDefaultMatrixOffset + 2 * (session.MatrixWidth - session.ShiftX) * (session.MatrixHeight - session.ShiftY);
            }
            else
            {
                packageLength = AdditionalDataBeforeDataFrameDataDefaultMatrixOffset + 4 * (session.MatrixWidth - session.ShiftX) * (session.MatrixHeight - session.ShiftY);
            }
            return packageLength;
        }

        protected override bool ParseResponse(byte[] data, out object result)
        {
            result = null;
            try
            {
                if (data[0] == IdCommandDataSample)
                {
                    var session = GlobalVariables.SessionsCollection[0, 0];

                    if (data.Length != GetPackageLength(session)) return false;

                    // Bytes 1, 4, 7, 10, 13 and 16 must all be zero; any other value rejects the
                    // packet before the stopwatch is touched.
                    if (data[1] == 0 && data[4] == 0 && data[7] == 0 && data[10] == 0 && data[13] == 0 && data[16] == 0)
                    {
                        RestartCommandStopwatch();

                        var samplePackage = new FrameDataProcessing.DataSamplePackage(session, data);

                        int width = samplePackage.Width;
                        int height = samplePackage.Height;
                        int bytesPerValue = samplePackage.BytesPerValue;

                        // This second size check uses the width, height and value size reported by
                        // the package rather than the session.
                        if (data.Length > AdditionalDataBeforeDataFrameDataDefaultMatrixOffset + width * height * bytesPerValue)
                        {
                            result = null;
                            return false;
                        }

                        // Builds the bits no value may have set. For 2-byte values at 12 bits, (1
                        // << 12) − 1 = 0x0FFF, OR 0xB000 gives 0xBFFF, and inverted and cut to 16
                        // bits it gives 0x4000, so only values with bit 14 set are rejected.
                        uint valueMask;
                        if (bytesPerValue == 2)
                        {
                            valueMask = (uint)((1 << samplePackage.AdcResolutionBits) - 1);
                            valueMask |= 0xB000;
                            valueMask = ~valueMask;
                            valueMask &= 0xFFFF;
                        }
                        else
                        {
                            valueMask = (uint)((1 << samplePackage.AdcResolutionBits) - 1);
                            valueMask |= 0xB0000000;
                            valueMask = ~valueMask;
                            valueMask &= 0xFFFF;
                        }



                        // Each value is read as a 16-bit word at 19 + bytesPerValue·i; a failed
                        // read or a value with a masked bit set rejects the whole packet.
                        for (int i = 0; i < width * height; i++)
                        {
                            try
                            {
                                uint v = ProtocolHelper.GetUInt16(data, AdditionalDataBeforeDataFrameDataDefaultMatrixOffset + bytesPerValue * i);
                                if((v & valueMask) != 0)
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
                        result = samplePackage;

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

        /// <summary>
        /// Samples are pushed by the device, so this command only parses them and has nothing to
        /// send.
        /// </summary>
        public override byte[] ToByteArray()
        {
            throw new Exception("Matrix data sample is passive, no requests needed");
        }

        public override int Timeout { get; set; } = 3000;
    }
}
