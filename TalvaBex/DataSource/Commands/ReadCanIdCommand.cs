/*
 * Reads and writes the five 16-bit CAN identifiers held in a CANID object. Both commands use the
 * same 11-byte layout: the command id byte followed by CanID and CanID1 through CanID4, two bytes
 * each, encoded and decoded by ProtocolHelper.
 */
using TalvaBex.Helpers;
using TalvaBex.Settings;
using System;

namespace TalvaBex.DataSource.Commands
{
    public class ReadCanIdCommand : ACommand
    {
        public override CommandType Type => CommandType.ReadCanId;

        public override byte[] ToByteArray()
        {
            return new byte[] { IdCommandReadCanId };
        }

        protected override bool ParseResponse(byte[] data, out object result)
        {
            result = null;

            // Requiring more than 10 bytes guarantees that the last value, at offsets 9 and 10, is
            // present.
            if (data[0] == IdCommandReadCanId && data.Length > 10)
            {
                result = new CANID()
                {
                    CanID = ProtocolHelper.GetUInt16(data, 1),
                    CanID1 = ProtocolHelper.GetUInt16(data, 3),
                    CanID2 = ProtocolHelper.GetUInt16(data, 5),
                    CanID3 = ProtocolHelper.GetUInt16(data, 7),
                    CanID4 = ProtocolHelper.GetUInt16(data, 9)
                };
                return true;
            }
            return false;
        }

        public override int Timeout { get; set; } = 1000;
    }

    /// <summary>
    /// 设置CAN ID
    /// </summary>
    public class WriteCanIdCommand : ACommand
    {
        private CANID id;

        public override CommandType Type => CommandType.WriteCanId;

        /// <summary>
        /// CAN ID
        /// </summary>
        public CANID ID
        {
            // The property is write-only, so the command keeps the only reference to the ID it was
            // given.
            set { id = value; }
        }

        /// <summary>
        /// The ID must be assigned before building the packet; if it was not, ArgumentNullException
        /// is thrown.
        /// </summary>
        public override byte[] ToByteArray()
        {
            if (id == null) throw new ArgumentNullException("CAN ID");

            var canIdBytes = ProtocolHelper.GetBytes(id.CanID);
            var canId1Bytes = ProtocolHelper.GetBytes(id.CanID1);
            var canId2Bytes = ProtocolHelper.GetBytes(id.CanID2);
            var canId3Bytes = ProtocolHelper.GetBytes(id.CanID3);
            var canId4Bytes = ProtocolHelper.GetBytes(id.CanID4);
            return new byte[] { IdCommandWriteCanId, canIdBytes[0], canIdBytes[1], canId1Bytes[0], canId1Bytes[1], canId2Bytes[0], canId2Bytes[1], canId3Bytes[0], canId3Bytes[1], canId4Bytes[0], canId4Bytes[1] };
        }

        protected override bool ParseResponse(byte[] data, out object result)
        {
            result = null;

            // Any reply carrying the write id counts as success; no payload is checked.
            if (data[0] == IdCommandWriteCanId)
            {
                result = true;
                return true;
            }
            return false;
        }

        public override int Timeout { get; set; } = 2000;
    }
}
