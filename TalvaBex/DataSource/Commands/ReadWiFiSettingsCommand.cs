/*
 * Asks the device for its Wi-Fi access point name and password. The request is a single command-ID
 * byte. ParseResponse reads a fixed-layout reply: a zero-terminated ASCII name at offset 2 and a
 * password at offset 31, each at most 28 bytes. It accepts the reply only when the CRC-16 stored
 * at offset 60 matches the one Crc16Helper computes with length 60.
 */
using System;
using System.Text;

using TalvaBex.Enumerations;
using TalvaBex.Helpers;
using TalvaBex.Settings;

namespace TalvaBex.DataSource.Commands
{
    class ReadWiFiSettingsCommand : ACommand
    {
        #region ACommand impl
        public override CommandType Type
        {
            get { return CommandType.ReadWiFiSettings; }
        }
        #endregion

        #region Methods
        public override byte[] ToByteArray()
        {
            return new byte[] { IdCommandReadWiFiSettings };
        }

        #region Response
        protected override bool ParseResponse(byte[] data, out object result)
        {
            result = null;
            const int bufferForSsidAndPassword = 28;

            // A length above 61 makes sure offsets up to the CRC at 60 and 61 exist, so 62 bytes
            // is the shortest reply accepted.
            if (data[0] == IdCommandReadWiFiSettings && data.Length > 61)
            {
                int ssidLength = 0;
                int passwordLength = 0;

                // Scanning stops at the first zero byte or after 28 bytes. A name that fills the
                // whole field is taken as 28 bytes with no terminator.
                for (int i = 0, j = 2; i < bufferForSsidAndPassword; i++, j++)
                {
                    if (data[j] == 0)
                        break;
                    ssidLength++;
                }
                for (int i = 0, j = 31; i < bufferForSsidAndPassword; i++, j++)
                {
                    if (data[j] == 0)
                        break;
                    passwordLength++;
                }

                byte[] ssidBytes = new byte[ssidLength];
                byte[] passwordBytes = new byte[passwordLength];
                Array.Copy(data, 2, ssidBytes, 0, ssidLength);
                Array.Copy(data, 31, passwordBytes, 0, passwordLength);
                string ssidString = Encoding.ASCII.GetString(ssidBytes);
                string password = Encoding.ASCII.GetString(passwordBytes);
                var wifiSettings = new WiFiSettings()
                {
                    APName = ssidString,
                    Password = password
                };

                // The strings are decoded before the CRC check, but result is set only on a match.
                // A mismatch returns false with a null result.
                ushort crc16Incoming = ProtocolHelper.GetUInt16(data, 60);
                ushort crc16Calc = Crc16Helper.ComputeCrc16(data, 60, 1);

                if (crc16Calc == crc16Incoming)
                {
                    result = wifiSettings;
                    return true;
                }
            }

            return false;
        }

        public override int Timeout
        {
            get;
            set;
        } = 1500;
        #endregion
        #endregion
    }
}
