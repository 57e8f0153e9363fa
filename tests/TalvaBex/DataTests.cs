/*
 * Round-trip and edge-case tests for the TalvaBex helpers: the Deflate, GZip and LZ77/RLE codecs,
 * transport framing and CRC, little-endian number conversion, the cycle buffer, ADC value
 * conversion, frame filtering and CSV output, spreadsheet column naming, and 1-D and 2-D
 * interpolation. Each test builds its own objects and shares nothing, except the static Text
 * sample read by the compression tests.
 */
using System;
using System.Linq;
using System.Text;
using TalvaBex.DataBuffer;
using TalvaBex.DataCompression;
using TalvaBex.DataStorage;
using TalvaBex.Enumerations;
using TalvaBex.FrameDataProcessing;
using TalvaBex.Helpers;
using Xunit;

namespace Tests.TalvaBex
{
    public class CompressionTests
    {
        /// <summary>
        /// Forty copies of one 32-character phrase plus a 3-byte tail gives 1283 bytes with long
        /// repeats, so every codec has something to shrink.
        /// </summary>
        private static readonly byte[] Text = Encoding.ASCII.GetBytes(
            string.Concat(Enumerable.Repeat("MZ Data id 0123456789 abcabcabc ", 40)) + "end");

        [Fact]
        public void Deflate_RoundTrip()
        {
            byte[] packed = DeflateCompression.CompressData(Text);
            Assert.True(packed.Length < Text.Length);
            Assert.Equal(Text, DeflateCompression.DecompressData(packed));
            // A null input decompresses to an empty array, while bytes that are not deflate data
            // give null; callers have to handle both results.
            Assert.Empty(DeflateCompression.DecompressData(null));
            // A block of the reserved type is not deflate data.
            Assert.Null(DeflateCompression.DecompressData(new byte[] { 0x07, 0x00 }));
        }

        [Fact]
        public void GZip_RoundTrip()
        {
            byte[] packed = GZipCompression.CompressData(Text);
            // These first two bytes are the GZip magic number.
            Assert.Equal(new byte[] { 0x1f, 0x8b }, packed.Take(2));
            Assert.Equal(Text, GZipCompression.DecompressData(packed));
            // Three arbitrary bytes carry no GZip header, so decoding fails and returns null.
            Assert.Null(GZipCompression.DecompressData(new byte[] { 1, 2, 3 }));
        }

        [Fact]
        public void Lz77Rle_RoundTrip()
        {
            var lz = new Lz77RLECompression();
            // 300 equal bytes followed by three distinct ones exercise the run-length path; the
            // one-byte array covers the smallest input.
            byte[] runs = Enumerable.Repeat((byte)7, 300).Concat(new byte[] { 1, 2, 3 }).ToArray();
            foreach (byte[] data in new[] { Text, runs, new byte[] { 42 } })
            {
                byte[] packed = lz.CompressData(data);
                // The packed stream begins with the uncompressed length as a little-endian Int32,
                // which is why GetInt32 at offset 0 reads it back.
                Assert.Equal(data.Length, ProtocolHelper.GetInt32(packed, 0));
                Assert.Equal(data, lz.DecompressData(packed));
            }
            // The 303-byte run input must pack to fewer than 75 bytes.
            Assert.True(lz.CompressData(runs).Length < runs.Length / 4);
        }

        [Fact]
        public void Lz77Rle_TruncatedStreamGivesEmpty()
        {
            var lz = new Lz77RLECompression();
            byte[] packed = lz.CompressData(Text);
            // Half a stream decodes to an empty array, not null, unlike the Deflate and GZip
            // decoders on bad input.
            Assert.Empty(lz.DecompressData(packed.Take(packed.Length / 2).ToArray()));
            Assert.Empty(lz.DecompressData(null));
        }
    }

    public class ProtocolTests
    {
        [Fact]
        public void Crc16_OfKnownBytes()
        {
            byte[] check = Encoding.ASCII.GetBytes("123456789");
            // Over the nine ASCII digits with the third argument 0 the checksum is 0x4B37. Any
            // other third argument, here 1, changes the result.
            Assert.Equal(0x4B37, Crc16Helper.ComputeCrc16(check, check.Length, 0));
            Assert.NotEqual(0x4B37, Crc16Helper.ComputeCrc16(check, check.Length, 1));
            // A length of 10, one more than the array holds, yields 0xFFFF rather than throwing.
            Assert.Equal(0xFFFF, Crc16Helper.ComputeCrc16(check, 10, 0));
        }

        [Fact]
        public void TransportFraming_RoundTrip()
        {
            byte[] data = { 0x35, 0x00, 0x12 };
            byte[] transport = ProtocolHelper.PackageToTransport(data);
            // The frame is four 0xff bytes, the four header bytes 00 04 00 00, then the payload
            // unchanged.
            Assert.Equal(new byte[] { 0xff, 0xff, 0xff, 0xff, 0x00, 0x04, 0x00, 0x00, 0x35, 0x00, 0x12 }, transport);

            // Noise before the packet, including a run of 0xff, is skipped.
            byte[] buffer = new byte[] { 0x01, 0xff, 0xff }.Concat(transport).ToArray();
            int read = 0;
            // The leading 0xff 0xff run belongs to the noise, so the preamble search has to settle
            // on the last four 0xff bytes before the header. It passes the index back through
            // read, here 3.
            Assert.True(ProtocolHelper.GetPreambleStartIndex(buffer, ref read, buffer.Length));
            Assert.Equal(3, read);
            Assert.Equal(data, ProtocolHelper.GetPackage(buffer, read, buffer.Length));
            // Not all bytes have arrived yet.
            Assert.Null(ProtocolHelper.GetPackage(buffer, read, buffer.Length - 1));
        }

        [Fact]
        public void Preamble_RejectsZeroLengthAndZeroCommand()
        {
            byte[] zeroLength = { 0xff, 0xff, 0xff, 0xff, 0x00, 0x00, 0x00, 0x00, 0x35 };
            byte[] zeroCommand = { 0xff, 0xff, 0xff, 0xff, 0x00, 0x02, 0x00, 0x00, 0x00 };
            int read = 0;
            // Here the four bytes after the preamble are all zero, and the search reports no
            // packet.
            Assert.False(ProtocolHelper.GetPreambleStartIndex(zeroLength, ref read, zeroLength.Length));
            read = 0;
            // Here the header bytes are non-zero but the first payload byte is zero; this is
            // rejected as well.
            Assert.False(ProtocolHelper.GetPreambleStartIndex(zeroCommand, ref read, zeroCommand.Length));
        }

        [Fact]
        public void NumberReadersAndWriters_AreLittleEndian()
        {
            Assert.Equal(new byte[] { 0x34, 0x12 }, ProtocolHelper.GetBytes((ushort)0x1234));
            Assert.Equal(-2, ProtocolHelper.GetInt16(ProtocolHelper.GetBytes((short)-2)));
            // Offset 1 skips the 9, so the bytes FE FF are read as 0xFFFE.
            Assert.Equal(0xFFFEu, ProtocolHelper.GetUInt16(new byte[] { 9, 0xFE, 0xFF }, 1));
            Assert.Equal(new byte[] { 0x78, 0x56, 0x34, 0x12 }, ProtocolHelper.GetBytes(0x12345678));
            Assert.Equal(-5, ProtocolHelper.GetInt32(ProtocolHelper.GetBytes(-5)));
            Assert.Equal(0xDEADBEEFu, ProtocolHelper.GetUInt32(ProtocolHelper.GetBytes(0xDEADBEEFu)));
            Assert.Equal(-1.25f, ProtocolHelper.GetFloat(ProtocolHelper.GetBytes(-1.25f)));
            Assert.Equal(new DateTime(2001, 9, 9, 1, 46, 40), ProtocolHelper.GetUnixTime(ProtocolHelper.GetBytes(1000000000)));
            // An array shorter than four bytes throws ArgumentException instead of reading past
            // its end.
            Assert.Throws<ArgumentException>(() => ProtocolHelper.GetInt32(new byte[2]));
        }
    }

    public class FrameTests
    {
        [Fact]
        public void CycleBuffer_WrapsAround()
        {
            var buffer = new CycleBuffer<int>(3);
            // Without overwriting, a three-slot buffer keeps 1, 2, 3 and drops the 99.
            buffer.PutDataArrayToBuffer(new[] { 1, 2, 3, 99 });
            Assert.True(buffer.IsBufferFull);
            // Copying leaves the contents in place; the two reads after it take values in FIFO
            // order.
            Assert.Equal(new[] { 1, 2, 3 }, buffer.GetDataCopyFromBuffer());
            Assert.Equal(1, buffer.GetValueFromBuffer());
            Assert.Equal(2, buffer.GetValueFromBuffer());
            buffer.PutDataArrayToBuffer(new[] { 4, 5 });
            // After two reads, 4 and 5 go into the freed slots by wrapping past the end, and the
            // logical order stays 3, 4, 5.
            Assert.Equal(new[] { 3, 4, 5 }, buffer.ToArray());
            Assert.Equal(new[] { 3, 4, 5 }, buffer.ExtractDataFromBuffer());
            Assert.Equal(0, buffer.DataLenghtInBuffer);
            // Reading from an empty buffer returns default(T), here 0, and does not throw.
            Assert.Equal(0, buffer.GetValueFromBuffer());

            var ring = new CycleBuffer<int>(3, enableOverwriting: true);
            ring.PutDataArrayToBuffer(new[] { 1, 2, 3, 4, 5 });
            // With overwriting on, the oldest values are pushed out, so only the newest three
            // remain.
            Assert.Equal(new[] { 3, 4, 5 }, ring.GetDataCopyFromBuffer());
            ring.PutDataToBuffer(6);
            Assert.Equal(new[] { 4, 5, 6 }, ring.ExtractDataFromBuffer());
        }

        [Fact]
        public void ADConverter_MasksAndOffsetsSignedValues()
        {
            var unsigned = new ADConverter(12);
            Assert.Equal(4095u, unsigned.MaxValue);
            // Bits above the 12-bit width are masked off: 0x1FFF becomes 0xFFF.
            Assert.Equal(0xFFFu, unsigned.Convert(0x1FFFu));
            var signed = new ADConverter(12, AdcValuesSignType.Signed);
            // In signed mode a 12-bit value is offset by 2048 modulo 4096: 0x800 maps to 0, 0x7FF
            // to 4095, and 0 to 2048, in both the uint and ushort overloads.
            Assert.Equal(0u, signed.Convert(0x800u));
            Assert.Equal(4095u, signed.Convert(0x7FFu));
            Assert.Equal((ushort)2048, signed.Convert((ushort)0));
            // At 32 bits the maximum is uint.MaxValue, which checks that computing the width does
            // not overflow.
            Assert.Equal(uint.MaxValue, new ADConverter(32).MaxValue);
        }

        [Fact]
        public void DataFilter_DetectsChangesAboveItsMask()
        {
            var filter = new DataFilter(3);
            // With 3, element-wise differences of 4 still count as equal, but the 5 between 10 and
            // 15 does not.
            Assert.True(filter.Equal(new uint[] { 10, 20 }, new uint[] { 14, 16 }));
            Assert.False(filter.Equal(new uint[] { 10, 20 }, new uint[] { 15, 20 }));
            // Arrays of different lengths, or a null array, are never equal.
            Assert.False(filter.Equal(new uint[] { 10 }, new uint[] { 10, 20 }));
            Assert.False(filter.Equal(null, new uint[] { 10 }));
            // With 0, a difference of 1 already counts as a change.
            Assert.False(new DataFilter(0).Equal(new uint[] { 10 }, new uint[] { 11 }));
        }

        [Fact]
        public void DataSample_CsvLineAndErrorFlags()
        {
            var sample = new DataSample
            {
                TimestampMilliseconds = 12,
                PackageId = 7,
                UnixTime = 100,
                FrameData = new uint[,] { { 1, 2, 3 }, { 4, 5, 6 } },
                DataErrorFlags = new[] { false, false, false, false, true, false },
            };
            // The CSV line is timestamp, package id and Unix time, then the frame values in
            // row-major order.
            Assert.Equal("12,7,100,1,2,3,4,5,6", sample.ToString());
            // Only flag index 4 is set; the pairs (1,1) and (2,0) both report it, and (0,1) does
            // not.
            Assert.True(sample.IsSetErrorFlag(1, 1));
            Assert.False(sample.IsSetErrorFlag(0, 1));
            Assert.True(sample.IsSetErrorFlag(2, 0));
            // A sample with no frame data gives an empty string, not a header-only line.
            Assert.Equal(string.Empty, new DataSample().ToString());
        }

        [Fact]
        public void ExcelHelper_ColumnNamesAndCellReferences()
        {
            // Column numbers start at 1, so 0 has no name; 702 (26 + 26 * 26) is the last
            // two-letter name.
            Assert.Equal("", OpenXmlExcelHelper.GetColumnName(0));
            Assert.Equal("Z", OpenXmlExcelHelper.GetColumnName(26));
            Assert.Equal("AA", OpenXmlExcelHelper.GetColumnName(27));
            Assert.Equal("ZZ", OpenXmlExcelHelper.GetColumnName(702));
            Assert.Equal("AAA", OpenXmlExcelHelper.GetColumnName(703));
            Assert.Equal("AB12", OpenXmlExcelHelper.GetCellReference(28, 12));
            // Parsing ignores letter case and the row digits, and returns the 1-based column
            // number.
            Assert.Equal(28, OpenXmlExcelHelper.GetColumnIndex("ab12"));
            Assert.Equal(703, OpenXmlExcelHelper.GetColumnIndex("AAA"));
        }
    }

    public class InterpolationTests
    {
        [Fact]
        public void OneDimensionalInterpolations()
        {
            Assert.Equal(2f, InterpolationHelper.InterpolateLinear(0, 8, 0.25f));
            Assert.Equal(4f, InterpolationHelper.InterpolateCosine(0, 8, 0.5f), 5);
            // The cosine curve rises slowly at first: at t = 0.25 it gives about 1.17 of the 8,
            // below the linear value of 2.
            Assert.True(InterpolationHelper.InterpolateCosine(0, 8, 0.25f) < 2f);
            // Of the four points, t = 0 returns the second (3) and t = 1 the third (5); the outer
            // two only shape the curve between them.
            Assert.Equal(3f, InterpolationHelper.InterpolateCubic(9, 3, 5, 1, 0));
            Assert.Equal(5f, InterpolationHelper.InterpolateCubic(9, 3, 5, 1, 1));
            Assert.Equal(3f, InterpolationHelper.InterpolateCubicPolynomial(9, 3, 5, 1, 0));
            Assert.Equal(5f, InterpolationHelper.InterpolateCubicPolynomial(9, 3, 5, 1, 1));
            // On a straight line both cubics stay on it.
            Assert.Equal(2.5f, InterpolationHelper.InterpolateCubic(1, 2, 3, 4, 0.5f), 5);
            Assert.Equal(2.5f, InterpolationHelper.InterpolateCubicPolynomial(1, 2, 3, 4, 0.5f), 5);
        }

        [Fact]
        public void BilinearAndBiCosine_ScaleAFrame()
        {
            uint[,] data = { { 0 }, { 10 } };
            float[,] linear = InterpolationHelper.BilinearInterpolation(data, 4, 2);
            // Two source samples stretched to four outputs step by half a sample: 0, midpoint 5,
            // 10, and the last output past the end repeats 10.
            Assert.Equal(new[] { 0f, 5f, 10f, 10f }, Enumerable.Range(0, 4).Select(x => linear[x, 1]));
            float[,] cosine = InterpolationHelper.BiCosineInterpolation(data, 4, 1);
            // At the halfway point cosine and linear weighting agree, so the values match the
            // bilinear case after rounding.
            Assert.Equal(new[] { 0f, 5f, 10f, 10f }, Enumerable.Range(0, 4).Select(x => (float)Math.Round(cosine[x, 0], 4)));
        }

        [Fact]
        public void Bicubic_TreatsColumnsAndRowsAlike()
        {
            // The input is symmetric, data[r, c] == data[c, r], so equal handling of both axes
            // must give a symmetric result.
            uint[,] data = { { 1, 5, 2, 8 }, { 5, 3, 9, 4 }, { 2, 9, 6, 7 }, { 8, 4, 7, 2 } };
            float[,] result = InterpolationHelper.BicubicInterpolation(data, 8, 8);
            for (int c = 0; c < 8; c++)
                for (int r = 0; r < 8; r++)
                    Assert.Equal(result[r, c], result[c, r], 4);
            // Scaling by 2 puts output [4, 4] exactly on source [2, 2], whose value is 6.
            Assert.Equal(6f, result[4, 4], 4);
        }

        [Fact]
        public void InterpolationTypeModel_NamesEveryMember()
        {
            foreach (InterpolationType type in Enum.GetValues(typeof(InterpolationType)))
                Assert.NotEqual("Wrong value", new InterpolationTypeModel(type).Name);
            // An undefined enum value falls through to the "Wrong value" name.
            Assert.Equal("Wrong value", new InterpolationTypeModel((InterpolationType)99).Name);
        }

        [Fact]
        public void Interpolations_RejectEmptyOutput()
        {
            var data = new uint[2, 2];
            // A zero output width or height throws ArgumentException in all three 2-D
            // interpolations.
            Assert.Throws<ArgumentException>(() => InterpolationHelper.BicubicInterpolation(data, 0, 1));
            Assert.Throws<ArgumentException>(() => InterpolationHelper.BilinearInterpolation(data, 1, 0));
            Assert.Throws<ArgumentException>(() => InterpolationHelper.BiCosineInterpolation(data, 0, 0));
        }
    }
}
