/*
 * Holds one acquired frame with its stream metadata, raw buffers and per-pixel error flags.
 * IsSetErrorFlag reads the flat DataErrorFlags array as rows of FrameData's second dimension.
 * ToString writes the timestamp, package and Unix time, followed by every frame value, as one
 * comma-separated line.
 */
using System;
using System.Text;

namespace TalvaBex.FrameDataProcessing
{
    public class DataSample
    {
        public int AnalogModuleId { get; set; }
        public int StreamId { get; set; }
        public int ShiftX { get; set; }
        public int ShiftY { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int PackageId { get; set; }
        public byte[] Package { get; set; }
        public UInt32[] RawData { get; set; }
        public uint[,] FrameData { get; set; }
        public double TimestampMilliseconds { get; set; }
        public int UnixTime { get; set; }

        public bool[] DataErrorFlags { get; set; }
        public bool IsDataReady { get; set; } = false;

        public bool IsSetErrorFlag(int x, int y)
        {
            try
            {
                // A missing flag array or frame counts as no error.
                if (DataErrorFlags == null || FrameData == null) return false;
                var width = FrameData.GetLength(1);
                // Row-major index: in a 4x5 frame, (2,3) reads flag 13.
                return DataErrorFlags[x * width + y];
            }
            catch
            {
                // Any failed lookup, such as an out-of-range index, is reported as an error.
                return true;
            }
        }

        public override string ToString()
        {
            // With no frame, even the header fields are omitted.
            if (FrameData == null)
                return string.Empty;

            var sb = new StringBuilder();
            sb.Append(TimestampMilliseconds);
            sb.Append(',');
            sb.Append(PackageId);
            sb.Append(',');
            sb.Append(UnixTime);

            var width = FrameData.GetLength(0);
            var height = FrameData.GetLength(1);

            // Values are emitted with y varying fastest, which matches the flag indexing order.
            for (var x = 0; x < width; x++)
            {
                for (var y = 0; y < height; y++)
                {
                    sb.Append(',');
                    sb.Append(FrameData[x, y]);
                }
            }

            return sb.ToString();
        }
    }
}
