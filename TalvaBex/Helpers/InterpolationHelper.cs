/*
 * Provides scalar interpolation between neighbouring samples and three resamplers that scale a 2-D
 * grid of unsigned values to a new size. Each resampler maps an output cell (column, row) back to
 * a fractional input position and takes neighbouring input cells, clamped at the borders. It
 * interpolates along the second index for each needed first-index column, then along the first
 * index. The data grid must be non-empty in both dimensions, or the indexing throws.
 */
using System;
using TalvaBex.Helpers;
using TalvaBex.Enumerations;

namespace TalvaBex.Helpers
{
    public class InterpolationHelper
    {
        /// <summary>
        /// x runs from 0 to 1: 0 gives a, 1 gives b, and 0.25 gives 0.75a + 0.25b.
        /// </summary>
        public static float InterpolateLinear(float a, float b, float x)
        {
            // Linear Interpolation
            return (a * (1 - x)) + (b * x);
        }

        /// <summary>
        /// Eases the weight with half a cosine wave: x 0.5 still gives the midpoint, but x 0.25
        /// gives a weight of about 0.146 rather than 0.25, flattening the curve near both ends.
        /// </summary>
        public static float InterpolateCosine(float a, float b, float x)
        {
            var ft = x * Math.PI;
            var f = (float)((1.0 - Math.Cos(ft)) * 0.5);
            return (a * (1f - f)) + (b * f);
        }

        /// <summary>
        /// Cubic over the segment from v1 to v2, shaped by the outer points v0 and v3; x 0 gives
        /// v1, and x 1 gives v2 because a0 + a1 + a2 + a3 reduces to v2; evaluated by Horner's
        /// rule.
        /// </summary>
        public static float InterpolateCubic(float v0, float v1, float v2, float v3, float x)
        {
            float a0 = v3 - v2 - (v0 - v1);
            float a1 = v0 - v1 - a0;
            float a2 = v2 - v0;
            float a3 = v1;
            return a3 + x * (a2 + x * (a1 + x * a0));
        }

        /// <summary>
        /// Catmull-Rom form: also v1 at x 0 and v2 at x 1, with end slopes (v2 - v0)/2 and (v3 -
        /// v1)/2; computed in double and narrowed to float.
        /// </summary>
        public static float InterpolateCubicPolynomial(float v0, float v1, float v2, float v3, float x)
        {
            return (float)(
                    v1 + 0.5 * x * (
                        v2 - v0 + x * (2.0 * v0 - 5.0 * v1 + 4.0 * v2 - v3 + x * (3.0 * (v1 - v2) + v3 - v0))
                    )
                );

        }

        public static float[,] BicubicInterpolation(uint[,] data, int outWidth, int outHeight)
        {
            if (outWidth < 1 || outHeight < 1)
            {
                throw new ArgumentException($@"BicubicInterpolation: Expected output size to be [1, 1] or greater, got [{outWidth}, {outHeight}].");
            }

            int maxY = data.GetLength(1);
            int maxX = data.GetLength(0);

            var result = new float[outWidth, outHeight];

            for (int outRow = 0; outRow < outHeight; outRow++)
            {
                // Trace: 21 input rows resampled to 42, output row 5 gives ay 2.5, so y1 is 2, the
                // weight is 0.5, and the neighbours are 1, 3 and 4; since outRow < outHeight, ay
                // stays below maxY and y1 is always a valid index.
                float fractionalY = (float)outRow / outHeight;
                float ay = maxY * fractionalY;
                int y1 = (int)ay;
                float interpolationY = ay - y1;

                // Neighbours past an edge repeat the edge index: at y1 0, y0 is also 0, and at the
                // last row y2 and y3 equal y1.
                var y0 = y1 > 0 ? y1 - 1 : y1;
                var y2 = y1 < maxY - 1 ? y1 + 1 : y1;
                var y3 = y2 < maxY - 1 ? y2 + 1 : y2;

                for (int outColumn = 0; outColumn < outWidth; outColumn++)
                {
                    float fractionalX = (float)outColumn / outWidth;

                    float ax = maxX * fractionalX;
                    int x1 = (int)ax;
                    float interpolationX = ax - x1;

                    var x0 = x1 > 0 ? x1 - 1 : x1;
                    var x2 = x1 < maxX - 1 ? x1 + 1 : x1;
                    var x3 = x2 < maxX - 1 ? x2 + 1 : x2;

                    var zInterpolatedX0 = InterpolateCubic(data[x0, y0], data[x0, y1], data[x0, y2], data[x0, y3], interpolationY);
                    var zInterpolatedX1 = InterpolateCubic(data[x1, y0], data[x1, y1], data[x1, y2], data[x1, y3], interpolationY);
                    var zInterpolatedX2 = InterpolateCubic(data[x2, y0], data[x2, y1], data[x2, y2], data[x2, y3], interpolationY);
                    var zInterpolatedX3 = InterpolateCubic(data[x3, y0], data[x3, y1], data[x3, y2], data[x3, y3], interpolationY);
                    var zInterpolated = InterpolateCubic(zInterpolatedX0, zInterpolatedX1, zInterpolatedX2, zInterpolatedX3, interpolationX);
                    // The cubic can undershoot between steep samples, so negatives are clamped to
                    // 0; values above the input range are kept.
                    result[outColumn, outRow] = zInterpolated < 0 ? 0 : zInterpolated;
                }
            }

            return result;
        }

        public static float[,] BilinearInterpolation(uint[,] data, int outWidth, int outHeight)
        {
            if (outWidth < 1 || outHeight < 1)
            {
                throw new ArgumentException($@"BilinearInterpolation: Expected output size to be [1, 1] or greater, got [{outWidth}, {outHeight}].");
            }

            int maxY = data.GetLength(1);
            int maxX = data.GetLength(0);

            var result = new float[outWidth, outHeight];

            for (int outRow = 0; outRow < outHeight; outRow++)
            {
                float fractionalY = (float)outRow / outHeight;
                float ay = maxY * fractionalY;
                int y1 = (int)ay;
                float interpolationY = ay - y1;
                // Only one neighbour per axis is needed; at the last row it repeats the edge, so
                // the weight has no effect there.
                var y2 = y1 < maxY - 1 ? y1 + 1 : y1;

                for (int outColumn = 0; outColumn < outWidth; outColumn++)
                {
                    float fractionalX = (float)outColumn / outWidth;

                    float ax = maxX * fractionalX;
                    int x1 = (int)ax;
                    float interpolationX = ax - x1;
                    var x2 = x1 < maxX - 1 ? x1 + 1 : x1;

                    // Blends along the second index at x1 and at x2, then blends those two results
                    // along the first index.
                    var zInterpolatedX0 = InterpolateLinear(data[x1, y1], data[x1, y2], interpolationY);
                    var zInterpolatedX1 = InterpolateLinear(data[x2, y1], data[x2, y2], interpolationY);
                    var zInterpolated = InterpolateLinear(zInterpolatedX0, zInterpolatedX1, interpolationX);
                    result[outColumn, outRow] = zInterpolated;
                }
            }

            return result;
        }

        public static float[,] BiCosineInterpolation(uint[,] data, int outWidth, int outHeight)
        {
            if (outWidth < 1 || outHeight < 1)
            {
                throw new ArgumentException($@"CosineInterpolation: Expected output size to be [1, 1] or greater, got [{outWidth}, {outHeight}].");
            }

            int maxY = data.GetLength(1);
            int maxX = data.GetLength(0);

            var result = new float[outWidth, outHeight];

            for (int outRow = 0; outRow < outHeight; outRow++)
            {
                float fractionalY = (float)outRow / outHeight;
                float ay = maxY * fractionalY;
                int y1 = (int)ay;
                float interpolationY = ay - y1;
                var y2 = y1 < maxY - 1 ? y1 + 1 : y1;

                for (int outColumn = 0; outColumn < outWidth; outColumn++)
                {
                    float fractionalX = (float)outColumn / outWidth;

                    float ax = maxX * fractionalX;
                    int x1 = (int)ax;
                    float interpolationX = ax - x1;
                    var x2 = x1 < maxX - 1 ? x1 + 1 : x1;

                    // Cosine weights stay between 0 and 1, so each result stays within its four
                    // input values and needs no clamping.
                    var zInterpolatedX0 = InterpolateCosine(data[x1, y1], data[x1, y2], interpolationY);
                    var zInterpolatedX1 = InterpolateCosine(data[x2, y1], data[x2, y2], interpolationY);
                    var zInterpolated = InterpolateCosine(zInterpolatedX0, zInterpolatedX1, interpolationX);
                    result[outColumn, outRow] = zInterpolated;
                }
            }

            return result;
        }
    }
}
