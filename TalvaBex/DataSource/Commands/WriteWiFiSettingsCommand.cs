/*
 * Writes the Wi-Fi access point name and password to the device. The WiFiSettings setter must be
 * called first, or ToByteArray throws. The request is a fixed 62-byte frame: command ID at 0,
 * ASCII name from offset 2 and ASCII password from offset 31. Zero padding fills the rest, and a
 * CRC-16 sits at bytes 60 and 61; this is the layout ReadWiFiSettingsCommand parses.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Text;

using TalvaBex.Enumerations;
using TalvaBex.Helpers;
using TalvaBex.Settings;

namespace TalvaBex.DataSource.Commands
{
    class WriteWiFiSettingsCommand : ACommand
    {
        #region ACommand impl
        public override CommandType Type
        {
            get { return CommandType.WriteWiFiSettings; }
        }
        #endregion

        #region Private fields
        private WiFiSettings wifiSettings = null;
        #endregion

        #region Public properties
        public WiFiSettings WiFiSettings
        {
            set { this.wifiSettings = value; }
        }
        #endregion

        #region Methods
        public override byte[] ToByteArray()
        {
            if (this.wifiSettings == null)
                throw new ArgumentNullException("WiFiSettings");

            byte[] ssidBytes = Encoding.ASCII.GetBytes(this.wifiSettings.APName);
            byte[] passwordBytes = Encoding.ASCII.GetBytes(this.wifiSettings.Password);
            // Bytes that are not written stay zero. Those zeros end each string for the reader,
            // which stops at the first zero.
            byte[] data = new byte[62];
            data[0] = IdCommandWriteWiFiSettings;
            ssidBytes.CopyTo(data, 2);
            passwordBytes.CopyTo(data, 31);
            // The CRC covers all bytes before the last two and is then stored in them.
            ushort crcValue = Crc16Helper.ComputeCrc16(data, data.Length - 2, 1);
            var crcBytes = ProtocolHelper.GetBytes(crcValue);
            data[60] = crcBytes[0];
            data[61] = crcBytes[1];
            return data;
        }

        #region Response
        protected override bool ParseResponse(byte[] data, out object result)
        {
            result = null;

            // A reply is accepted when its first byte echoes the command ID.
            if (data[0] == IdCommandWriteWiFiSettings)
            {
                result = true;
                return true;
            }

            return false;
        }

        public override int Timeout
        {
            get;
            set;
        } = 1000;
        #endregion
        #endregion
    }
}
