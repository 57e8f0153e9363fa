/*
 * Tests the NuCalc operations that MatrixCalculator relies on: determinants, a saving and loading
 * round trip under two cultures, how Load handles its header, transposition through the transposed
 * flag, and size checks in arithmetic. Files go to temporary paths that are deleted in finally
 * blocks.
 */
using System;
using System.IO;
using System.Numerics;
using NuCalc;
using Xunit;
using static Tests.NuCalc.M;

namespace Tests.NuCalc
{
    /// <summary>The NuCalc calls that MatrixCalculator's viewer and det plug-in make.</summary>
    public class ProgramJobsTests
    {
        [Fact]
        public void Determinant_AsTheDetPluginAsks()
        {
            // 1·4 − 2·3 = −2.
            Near(-2, Of(R(1, 2), R(3, 4)).Determinant());
        }

        [Fact]
        public void Determinant_SingularIsZero_NonSquareThrows()
        {
            // A singular matrix gives exactly zero, not merely a value near it; a 2×3 matrix has
            // no determinant and raises SizeUnmatch.
            Assert.Equal(Complex.Zero, Of(R(1, 2), R(2, 4)).Determinant());
            var e = Assert.Throws<materr>(() => Of(R(1, 2, 3), R(4, 5, 6)).Determinant());
            Assert.Equal(materr.SizeUnmatch, e.Message);
        }

        [Fact]
        public void SaveThenLoad_KeepsComplexEntries()
        {
            // Three of the six entries are set with mixed signs and fractions; the rest keep the
            // values they were created with.
            matrix m = new matrix(2, 3, false);
            m[0, 0] = new Complex(1.5, -2);
            m[0, 2] = new Complex(-3, 0.25);
            m[1, 1] = new Complex(7, 8);
            string file = Path.GetTempFileName();
            try
            {
                matrix.Save(m, file, "");
                Near(m, matrix.Load(file), 1e-12);
                // The round trip is repeated under de-DE, so a decimal comma must not break the
                // saved format.
                InCommaCulture(() =>
                {
                    matrix.Save(m, file, "");
                    Near(m, matrix.Load(file), 1e-12);
                });
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void Load_SkipsCommentsAndLinesBeforeHeader_FailsWithoutHeader()
        {
            string file = Path.GetTempFileName();
            try
            {
                // "(9, 9)" before the "matrix:" header and the "# note" line are both ignored,
                // leaving one row whose entry (0,1) is 3 + 4i.
                File.WriteAllText(file, "(9, 9)\n# note\nmatrix:\n(1, 2),(3, 4)\n");
                matrix m = matrix.Load(file);
                Assert.Equal(1, m.row_size);
                Near(new Complex(3, 4), m[0, 1]);

                File.WriteAllText(file, "(1, 2),(3, 4)\n");
                // Without a "matrix:" header, Load raises ArgumentOutOfRangeException.
                Assert.Throws<ArgumentOutOfRangeException>(() => matrix.Load(file));
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void Transposed_SwapsSizesAndIndices()
        {
            matrix m = Of(R(1, 2, 3), R(4, 5, 6));
            // Setting the flag reports 2×3 as 3×2 and reads m[i, j] from the original entry [j,
            // i].
            m.transposed = true;
            Assert.Equal(3, m.row_size);
            Assert.Equal(2, m.col_size);
            Near(Of(R(1, 4), R(2, 5), R(3, 6)), m);
        }

        [Fact]
        public void Arithmetic_SizeMismatchThrows()
        {
            // 1·5 + 2·7 = 19, 1·6 + 2·8 = 22, 3·5 + 4·7 = 43 and 3·6 + 4·8 = 50.
            Near(Of(R(19, 22), R(43, 50)), Of(R(1, 2), R(3, 4)) * Of(R(5, 6), R(7, 8)));
            // Adding needs equal shapes (1×2 against 2×1), and multiplying needs the inner sizes
            // to agree (2 against 1).
            Assert.Throws<materr>(() => Of(R(1, 2)) + Of(R(1), R(2)));
            Assert.Throws<materr>(() => Of(R(1, 2)) * Of(R(1, 2)));
        }
    }
}
