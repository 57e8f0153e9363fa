/*
 * Blends two WPF colors channel by channel, according to where a value falls between Min and Max,
 * after clamping the value into that range.
 */
using System;
using System.Windows.Media;

namespace TalvaBex.View.Shaders
{
    public class LinearInterpolation
    {
        Color Start { get; set; }
        Color Stop { get; set; }
        double Min { get; set; }
        double Max { get; set; }

        public LinearInterpolation(Color start, Color stop, double min = 0, double max = 1)
        {
            Start = start;
            Stop = stop;
            Min = min;
            Max = max;
        }

        public Color Get(double value)
        {
            byte r, g, b, a;

            // Equal bounds would divide by zero below, so each channel becomes the integer average
            // of the two ends; red 100 and 201 give 150.
            if (Min == Max)
            {
                r = Convert.ToByte((Stop.R + Start.R) / 2);
                g = Convert.ToByte((Stop.G + Start.G) / 2);
                b = Convert.ToByte((Stop.B + Start.B) / 2);
                a = Convert.ToByte((Stop.A + Start.A) / 2);

                return new Color { R = r, G = g, B = b, A = a };
            }

            var val = Math.Max(Min, Math.Min(value, Max));
                
            var pos = (val - Min) / (Max - Min);

            // Convert.ToByte rounds to the nearest value, ties to even. Red 0 to 255 at pos 0.5
            // gives 127.5, which becomes 128.
            r = Convert.ToByte(Start.R + (Stop.R - Start.R) * pos);
            g = Convert.ToByte(Start.G + (Stop.G - Start.G) * pos);
            b = Convert.ToByte(Start.B + (Stop.B - Start.B) * pos);
            a = Convert.ToByte(Start.A + (Stop.A - Start.A) * pos);

            return new Color { R = r, G = g, B = b, A = a };
        }
    }
}
