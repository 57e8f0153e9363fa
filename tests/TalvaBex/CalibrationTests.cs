/*
 * Covers two parts of TalvaBex calibration. The state collection is checked for ordering,
 * renumbering, resizing, reference values, conversion to physical units and choice of value width.
 * The calibration commands are checked for the bytes they send and how they parse replies. Reply
 * imitates the command manager by putting a command into the waiting state, capturing the result
 * raised by CommandResponse and passing one packet to Parse. WithCrc builds packets with a
 * checksum the commands accept, and the table test feeds a written table back through the read
 * command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalvaBex.Calibration;
using TalvaBex.DataSource;
using TalvaBex.DataSource.Commands;
using TalvaBex.Helpers;
using Xunit;

namespace Tests.TalvaBex
{
    public class CalibrationStatesCollectionTests
    {
        [Fact]
        public void StatesAreNumberedByPositionAndShareTheMatrixSize()
        {
            var table = new CalibrationStatesCollection(2, 3);
            CalibrationState a = table.NewCalibrationState(), b = table.NewCalibrationState(), c = table.NewCalibrationState();
            // Adding null stores nothing: the list that follows holds only the three states.
            table.Add(a); table.Add(b); table.Add(c); table.Add(null);
            // MoveUp moves c from index 2 to 1, giving a, c, b; MoveDown then gives c, a, b, and
            // moving the last state, b, down leaves the order as it is.
            table.MoveUp(c);
            Assert.Equal(new[] { a, c, b }, table.ToList());
            table.MoveDown(a);
            table.MoveDown(b);
            Assert.Equal(new[] { c, a, b }, table.ToList());
            table.Remove(c);
            // After a removal the remaining states are numbered again from 0.
            Assert.Equal(new[] { 0, 1 }, table.ToList().Select(s => s.StateNumber));
            // An empty name is replaced by "State " followed by the state number.
            Assert.Equal("State 1", new CalibrationState(1, 1) { StateNumber = 1, StateName = "" }.StateName);

            // The constructor takes width 2 and height 3, so (2, 1) is row 2, column 1. After the
            // resize, every state takes the new 4×1 size, the old cell reads 0, and the new column
            // 3 keeps what is written to it.
            a[2, 1] = 9;
            table.MatrixWidth = 4;
            table.MatrixHeight = 1;
            Assert.Equal(4, b.Width);
            Assert.Equal(1, a.Heigth);
            Assert.Equal(0u, a[2, 1]);
            a[0, 3] = 5;
            Assert.Equal(5u, a[0, 3]);
        }

        [Fact]
        public void ReferenceValuesAndPhysicalUnits()
        {
            // Each reference value becomes one state with the table's width; physical values are
            // reference·0.5 + 2, so 100 → 52 and 300 → 152.
            var table = new CalibrationStatesCollection(2, 2) { MeasureOffset = 2, MeasureCoefficient = 0.5f };
            table.AdcReferenceValues = new List<uint> { 100, 300 };
            Assert.Equal(2, table.Count);
            Assert.Equal(1, table[1].StateNumber);
            Assert.Equal(2, table[1].Width);
            table.CalculatePhysicalUnitsValues();
            Assert.Equal(new[] { 52f, 152f }, table.ToList().Select(s => s.PhysicalValue));
            Assert.Equal(52.0, table.ConvertToMeasuringUnit(100));
            // Setting the references to null removes every state.
            table.AdcReferenceValues = null;
            Assert.Equal(0, table.Count);
            // Value mapping starts disabled, and setting it on the collection shows up in its
            // CalibrationStatus.
            Assert.False(table.EnableValueMapping);
            table.EnableValueMapping = true;
            Assert.True(table.CalibrationStatus.EnableValueMapping);
        }

        [Fact]
        public void BytesPerValue_WidensForAnyLargeCell()
        {
            var table = new CalibrationStatesCollection(2, 2);
            table.AdcReferenceValues = new List<uint> { 10, 20 };
            // References 10 and 20 fit in 2 bytes; a cell of 70000, above 65535, needs 4. With
            // that cell cleared, a reference of 0xFFFF also gives 4.
            Assert.Equal(2, table.DetectBytesPersValuesLength());
            table[1][1, 0] = 70000;
            Assert.Equal(4, table.DetectBytesPersValuesLength());
            Assert.Equal(4, table.BytesPerValue);
            table[1][1, 0] = 0;
            table[0].AdcReferenceValue = 0xFFFF;
            Assert.Equal(4, table.DetectBytesPersValuesLength());
        }
    }

    public class CalibrationCommandTests
    {
        /// <summary>Puts the command in the waiting state, as the command manager does, and parses one reply.</summary>
        private static (bool accepted, object result) Reply(ACommand command, params byte[] data)
        {
            object result = null;
            // Parse rejects replies unless the command is waiting (see Parse_OnlyWhileWaiting), so
            // the state is set first; result stays null if no response event fires.
            command.Timeout = 0;
            command.SetState(CommandState.WaitingResponse);
            command.CommandResponse += (sender, r) => result = r;
            bool accepted = command.Parse(data);
            return (accepted, result);
        }

        /// <summary>A packet with the CRC16 that the board appends (over a zero byte and the bytes before it).</summary>
        private static byte[] WithCrc(params byte[] body)
        {
            ushort crc = Crc16Helper.ComputeCrc16(body, body.Length, 1);
            // The two CRC bytes follow the body, which is why the packet lengths below count two
            // extra bytes.
            return body.Concat(ProtocolHelper.GetBytes(crc)).ToArray();
        }

        [Fact]
        public void ReadAndWriteCalibrationStatus()
        {
            Assert.Equal(new byte[] { 0x1d }, new ReadCalibrationStatusCommand().ToByteArray());
            // After opcode 0x1d, the first byte sets EnableInBoardCalibration and the second
            // EnableValueMapping; a reply that is too short or has another opcode is rejected.
            var (accepted, result) = Reply(new ReadCalibrationStatusCommand(), 0x1d, 1, 0);
            Assert.True(accepted);
            var status = Assert.IsType<CalibrationStatus>(result);
            Assert.True(status.EnableInBoardCalibration);
            Assert.False(status.EnableValueMapping);
            Assert.False(Reply(new ReadCalibrationStatusCommand(), 0x1d).accepted);
            Assert.False(Reply(new ReadCalibrationStatusCommand(), 0x1c, 1, 1).accepted);

            var write = new WriteCalibrationStatusCommand { CalibrationStatus = new CalibrationStatus { EnableValueMapping = true } };
            // Opcode 0x1c is followed by the in-board flag (0) and the mapping flag (1); the bare
            // opcode echoed back counts as success.
            Assert.Equal(new byte[] { 0x1c, 0, 1 }, write.ToByteArray());
            Assert.Equal((true, (object)true), Reply(write, 0x1c));
        }

        [Fact]
        public void ResetCalibrationTable()
        {
            Assert.Equal(new byte[] { 0x14 }, new ResetCalibrationTableCommand().ToByteArray());
            // The three bytes after the opcode yield the pair {160, 7}, and a reply one byte short
            // is rejected.
            var (accepted, result) = Reply(new ResetCalibrationTableCommand(), 0x14, 0, 5, 7);
            Assert.True(accepted);
            Assert.Equal(new[] { 160, 7 }, result);
            Assert.False(Reply(new ResetCalibrationTableCommand(), 0x14, 0, 5).accepted);
        }

        [Fact]
        public void WrittenTableReadsBack()
        {
            // Each cell encodes its position as 1000·state + 10·x + y, e.g. state 1, x 2, y 1 →
            // 1021, so a misplaced cell shows up on read-back.
            var table = new CalibrationStatesCollection(3, 2) { MeasureCoefficient = 0.5f, MeasureOffset = -1, MeasureUnitName = "kPa" };
            table.AdcReferenceValues = new List<uint> { 100, 70000 };
            for (int s = 0; s < 2; s++)
                for (int x = 0; x < 3; x++)
                    for (int y = 0; y < 2; y++) table[s][y, x] = (uint)(1000 * s + 10 * x + y);

            var write = new WriteCalibrationTableCommand { CalibrationTable = table };
            byte[] references = write.ToByteArray();
            // The first packet holds 42 header bytes, then 4 and 2, then two 4-byte references and
            // the CRC: 42 + 2 + 8 + 2 = 54. The 4 and 2 equal the value width that 70000 forces
            // and the number of states.
            Assert.Equal(42 + 2 + 2 * 4 + 2, references.Length);
            Assert.Equal(new byte[] { 0x15, 3, 2 }, references.Take(3));
            Assert.Equal(new byte[] { 4, 2 }, references.Skip(42).Take(2));
            Assert.Equal(references, WithCrc(references.Take(references.Length - 2).ToArray()));

            var pixels = new List<byte>();
            // Each later call returns one 0x16 fragment of at most 36 bytes until BytesLeft
            // reaches 0. Two header bytes and the two CRC bytes are stripped, leaving 2·3·2·4 = 48
            // bytes of cell data.
            while (write.BytesLeft > 0)
            {
                byte[] fragment = write.ToByteArray();
                Assert.Equal(0x16, fragment[0]);
                Assert.True(fragment.Length <= 36);
                Assert.Equal(fragment, WithCrc(fragment.Take(fragment.Length - 2).ToArray()));
                pixels.AddRange(fragment.Skip(2).Take(fragment.Length - 4));
            }
            Assert.Equal(2 * 3 * 2 * 4, pixels.Count);
            // The write is acknowledged with a bare 0x16.
            Assert.True(Reply(write, 0x16).accepted);

            var read = new ReadCalibrationTableCommand();
            Assert.Equal(new byte[] { 0x17 }, read.ToByteArray());
            // StartReading comes before the replies. The header reply reuses the written bytes
            // without their opcode and CRC, under opcode 0x17; 0x18 carries the width 4 and the
            // cells, and 0x19 completes the read with the table as its result.
            read.StartReading();
            byte[] refsReply = new byte[] { 0x17 }.Concat(references.Skip(1).Take(references.Length - 3)).ToArray();
            Assert.Equal((true, (object)true), Reply(read, WithCrc(refsReply)));
            Assert.Equal((true, (object)true), Reply(read, WithCrc(new byte[] { 0x18, 4 }.Concat(pixels).ToArray())));
            var (accepted, result) = Reply(read, 0x19);
            Assert.True(accepted);
            var back = Assert.IsType<CalibrationStatesCollection>(result);

            // Every header field, every reference value and every cell must come back unchanged.
            Assert.Equal(3, back.MatrixWidth);
            Assert.Equal(2, back.MatrixHeight);
            Assert.Equal(0.5f, back.MeasureCoefficient);
            Assert.Equal(-1f, back.MeasureOffset);
            Assert.Equal("kPa", back.MeasureUnitName);
            Assert.Equal(new List<uint> { 100, 70000 }, back.AdcReferenceValues);
            for (int s = 0; s < 2; s++)
                for (int x = 0; x < 3; x++)
                    for (int y = 0; y < 2; y++) Assert.Equal(table[s][y, x], back[s][y, x]);
        }

        [Fact]
        public void ReadCalibrationTable_BadCrcAndBadHeader()
        {
            var read = new ReadCalibrationTableCommand();
            byte[] packet = WithCrc(0x17, 1, 2, 3);
            // Flipping a byte breaks the CRC: the packet is still accepted, but the result is
            // false.
            packet[1] ^= 0xff;
            Assert.Equal((true, (object)false), Reply(read, packet));

            read.StartReading();
            // The separator after the coefficient is not zero.
            Reply(read, WithCrc(0x17, 1, 1, 0, 0, 0, 0, 9));
            // After a bad header, the closing 0x19 yields null, and an unknown opcode such as 0x20
            // is not accepted at all.
            Assert.Equal((true, (object)null), Reply(read, 0x19));
            Assert.False(Reply(read, 0x20).accepted);
        }

        [Fact]
        public void WriteCalibrationTable_NullTableAndDataResolution()
        {
            var write = new WriteCalibrationTableCommand();
            // With no table there is nothing to send, and any resolution, even 24 bits, counts as
            // compatible.
            Assert.Equal(0, write.BytesLeft);
            Assert.True(write.IsDataResolutionCompatible(24));
            Assert.Throws<ArgumentNullException>(() => write.CalibrationTable = null);
            var table = new CalibrationStatesCollection(1, 1) { AdcReferenceValues = new List<uint> { 1 } };
            write.CalibrationTable = table;
            // A reference of 1 needs only 2-byte values, so 16 bits fits while 20 and 24 do not.
            Assert.True(write.IsDataResolutionCompatible(16));
            Assert.False(write.IsDataResolutionCompatible(20));
            Assert.False(write.IsDataResolutionCompatible(24));
            // A requested fragment size of 8 is raised to 32.
            write.MaximumFragmentSize = 8;
            Assert.Equal(32, write.MaximumFragmentSize);
        }

        [Fact]
        public void UniversalStopSession()
        {
            Assert.Equal(new byte[] { 0x35 }, new UniversalMatrixStopSessionCommand().ToByteArray());
            // After 0x35, a status byte of 0x00 yields true and 0x02 yields false; a missing
            // status byte or another opcode is rejected.
            Assert.Equal((true, (object)true), Reply(new UniversalMatrixStopSessionCommand(), 0x35, 0x00));
            Assert.Equal((true, (object)false), Reply(new UniversalMatrixStopSessionCommand(), 0x35, 0x02));
            Assert.False(Reply(new UniversalMatrixStopSessionCommand(), 0x35).accepted);
            Assert.False(Reply(new UniversalMatrixStopSessionCommand(), 0x34, 0x00).accepted);
        }

        [Fact]
        public void UniversalWait_AcceptsStatusPacketWithValidCrc()
        {
            var wait = new UniversalMatrixWaitCommand();
            // The wait command has nothing to send, so ToByteArray throws exactly Exception.
            Assert.Throws<Exception>(() => wait.ToByteArray());
            byte[] packet = WithCrc(0x40, 0x10, 0x0e, 0x01);
            // Read low byte first, 0x10 and 0x0e form 0x0E10 = 3600. Changing byte 3 without
            // updating the CRC gets the packet rejected, and so does opcode 0x41.
            Assert.Equal((true, (object)3600), Reply(wait, packet));
            packet[3] = 0x02;
            Assert.False(Reply(new UniversalMatrixWaitCommand(), packet).accepted);
            Assert.False(Reply(new UniversalMatrixWaitCommand(), WithCrc(0x41, 0x10, 0x0e)).accepted);
        }

        [Fact]
        public void Parse_OnlyWhileWaiting()
        {
            var stop = new UniversalMatrixStopSessionCommand();
            // A new command is not yet waiting, and a finished one has stopped waiting, so both
            // reject a well-formed reply.
            Assert.False(stop.Parse(new byte[] { 0x35, 0x00 }));
            stop.SetState(CommandState.Finished);
            Assert.False(stop.Parse(new byte[] { 0x35, 0x00 }));
        }
    }
}
