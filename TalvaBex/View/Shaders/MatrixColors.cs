/*
 * Precomputes a color for every sample value a frame can hold, so Get is a plain array read.
 */
using LiteDB;
using Newtonsoft.Json.Linq;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using TalvaBex.Settings;
using System;
using System.Windows.Media;

namespace TalvaBex.View.Shaders
{
    public class MatrixColors
    {
        Color[] Colors { get; set; }

        public MatrixColors(AppSettings settings, FrameConfiguration frameConfig)
        {
            // With FrameBits 12 the table has 4097 entries. Entry i is colored for position i /
            // 4097 from each pair of consecutive stops that brackets it. On a shared boundary the
            // later pair wins because the inner loop does not stop at a match. Entries outside
            // every pair keep the default transparent black.
            var maxValue =(uint) Math.Pow(2, frameConfig.FrameBits);
            Colors = new Color[maxValue + 1];
            var items = settings.View.Items;

            for (int i = 0; i < maxValue; i++)
            {
                var val = (1.0 * i) / (maxValue + 1);
                for (int j = 0; j < items.Count - 1; j++)
                {
                    if (items[j].Value <= val && val <= items[j + 1].Value)
                    {
                        LinearInterpolation interp = new LinearInterpolation(items[j].Color, items[j + 1].Color, items[j].Value, items[j + 1].Value);
                        Colors[i] = interp.Get(val);
                    }

                }
            }
        }
        public Color Get(uint value)
        {
            // Values past the table, and uint.MaxValue, get the application's
            // WindowBackgroundColor resource, or a fixed color if that lookup throws.
            if (value >= Colors.Length || value == uint.MaxValue)
            {
                try
                {
                    return (Color)System.Windows.Application.Current.Resources["WindowBackgroundColor"];

                }
                catch
                {
                    return Color.FromRgb(255, 0, 102);

                }
            }

            return Colors[value];
        }
    }
}
