/*
 * Turns one captured frame package into a 16-bit grayscale image, PNG bytes or UTF-8 JSON. GetPng
 * builds on GetBitmap. GetJson either serializes the bare frame array or, when the hub setting
 * asks for timestamps, wraps it with the start time of the session found in the global session
 * collection. A null package gives null from GetBitmap and an empty array from the other two.
 */
using Newtonsoft.Json;
using TalvaBex.DeviceSession;
using TalvaBex.FrameDataProcessing;
using TalvaBex.Models;
using TalvaBex.Settings;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.PixelFormats;
using System;
using System.IO;
using System.Text;

namespace TalvaBex.Helpers
{
    public class HubHelper
    {
        public Image GetBitmap(DataSamplePackage currentPackage)
        {
            if (currentPackage == null)
            {
                return null;
            }

            // The frame's first dimension becomes the image width and its second the height.
            var frame = currentPackage.ToDataSample().FrameData;
            int width = frame.GetLength(0);
            int height = frame.GetLength(1);
            var bitmap = new Image<L16>(width, height);

            int bits = currentPackage.AdcResolutionBits;

            // 16 - bits, for 10 it is 6; above 16 bits the shift is bits - 16, for 20 it is 4
            int shift;
            if (bits <= 16)
            {
                shift = 16 - bits;
            }
            else
                shift = bits - 16;

            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    if (bits <= 16)
                    {
                        // Rows are flipped so frame row 0 lands on the bottom image row; with 12
                        // bits the shift is 4, so the top value 4095 becomes 65520.
                        bitmap[i, height - 1 - j] = new L16((ushort)(frame[i, j] << shift));
                    }
                    else
                    {
                        // Above 16 bits the low bits are dropped to fit 16: with 20 bits, 1048575
                        // >> 4 gives 65535.
                        bitmap[i, height - 1 - j] = new L16((ushort)(frame[i, j] >> shift));
                    }
                }
            }

            return bitmap;
        }

        public byte[] GetPng(DataSamplePackage currentPackage)
        {
            if (currentPackage == null)
            {
                return new byte[0];
            }

            // The image holds pooled pixel memory, so it is disposed once encoded.
            using var bitmap = GetBitmap(currentPackage);
            if (bitmap == null)
            {
                return null;
            }
            var memStream = new MemoryStream();

            // Writes each pixel as a raw 16-bit gray sample with no compression, filtering or
            // interlacing.
            var encoder = new PngEncoder()
            {
                ColorType = PngColorType.Grayscale,
                BitDepth = PngBitDepth.Bit16,
                CompressionLevel = PngCompressionLevel.NoCompression,
                FilterMethod = PngFilterMethod.None,
                InterlaceMethod = PngInterlaceMode.None
            };

            bitmap.SaveAsPng(memStream, encoder);

            return memStream.ToArray();
        }

        public byte[] GetJson(DataSamplePackage currentPackage)
        {
            if (currentPackage == null)
            {
                return new byte[0];
            }

            var data = currentPackage.ToDataSample().FrameData;
            string json;

            if (AppSettings.Default.Hub.SendTimestamp)
            {
                int analogId = currentPackage.AnalogModuleId;
                int streamId = currentPackage.StreamId;

                // The session is found by analog module id and stream id; without one there is no
                // start time, and an empty array is returned.
                var session = GlobalVariables.SessionsCollection[analogId, streamId];
                if (session == null)
                {
                    return new byte[0];
                }
                DateTime startTime = session.StartTime;

                var sample = currentPackage.ToDataSample();

                // The start time is formatted as day-month-year with 24-hour time, and the frame
                // timestamp is narrowed to float.
                var frameModel = new JsonHubFrameModel
                {
                    StartTime = startTime.ToString("dd-MM-yyyy HH:mm:ss"),
                    CurrentFrameTimestamp = (float)sample.TimestampMilliseconds,
                    FrameData = currentPackage.ToDataSample().FrameData,
                };

                json = JsonConvert.SerializeObject(frameModel);
            }
            else
            {
                json = JsonConvert.SerializeObject(data);
            }

            return Encoding.UTF8.GetBytes(json);
        }
    }
}
