/*
 * Helpers shared by the NuCalc tests: compact builders for real matrices, approximate comparisons
 * of complex numbers and of whole matrices, and a wrapper that runs code under a culture that
 * writes decimal commas. Test classes import M statically so that they can write Of(R(..), R(..)).
 */
using System;
using System.Globalization;
using System.Numerics;
using System.Threading;
using NuCalc;
using Xunit;

namespace Tests.NuCalc
{
    internal static class M
    {
        /// <summary>Builds a matrix from rows of real numbers.</summary>
        public static matrix Of(params double[][] rows)
        {
            // The column count comes from the first row, so all rows should have that length; with
            // no rows at all, rows[0] throws.
            matrix m = new matrix(rows.Length, rows[0].Length, false);
            for (int i = 0; i < rows.Length; i++)
                for (int j = 0; j < rows[i].Length; j++) m[i, j] = rows[i][j];
            return m;
        }

        /// <summary>
        /// Returns its params array unchanged, so a row can be written R(1, 2).
        /// </summary>
        public static double[] R(params double[] row) => row;

        /// <summary>Runs an action under a culture that writes a decimal comma, then restores the culture.</summary>
        public static void InCommaCulture(Action action)
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes a decimal comma, and the finally block restores the old culture even
            // when an assertion inside fails, so other tests keep their culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try { action(); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }

        public static void Near(Complex expected, Complex actual, double tol = 1e-9)
        {
            // The modulus of the difference bounds the real and imaginary parts together; the
            // default tolerance is 1e-9.
            Assert.True(Complex.Abs(expected - actual) < tol, $"expected {expected}, got {actual}");
        }

        public static void Near(matrix expected, matrix actual, double tol = 1e-9)
        {
            // Sizes are compared first, so the entry loop cannot index past either matrix.
            Assert.Equal(expected.row_size, actual.row_size);
            Assert.Equal(expected.col_size, actual.col_size);
            for (int i = 0; i < expected.row_size; i++)
                for (int j = 0; j < expected.col_size; j++) Near(expected[i, j], actual[i, j], tol);
        }
    }
}
