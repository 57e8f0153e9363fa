/*
 * Checks NuCalc's matrix routines against results worked out by hand, building real matrices with
 * Of and R and comparing within a tolerance through Near. The shared fields A and Symmetric serve
 * the decomposition and eigenvalue tests. The eigenvalue helpers compare sorted real parts, so the
 * order in which a routine returns eigenvalues does not matter.
 */
using System;
using System.IO;
using System.Linq;
using System.Numerics;
using NuCalc;
using Xunit;
using static Tests.NuCalc.M;

namespace Tests.NuCalc
{
    /// <summary>NuCalc's public calculations, each checked against values worked out independently.</summary>
    public class CalculationTests
    {
        /// <summary>
        /// Symmetric, with leading minors 4, 11 and 43, so none of them is singular.
        /// </summary>
        private static readonly matrix A = Of(R(4, 1, 2), R(1, 3, 0), R(2, 0, 5));
        private static readonly matrix Symmetric = Of(R(2, 1, 0), R(1, 3, 1), R(0, 1, 4));

        [Fact]
        public void Determinant_SignOfRowAndColumnSwaps()
        {
            // Swapping the rows of the unit matrix gives −1, and 0·0 − 2·3 gives −6.
            Near(-1, Of(R(0, 1), R(1, 0)).Determinant());
            Near(-6, Of(R(0, 2), R(3, 0)).Determinant());
            // After balancing, the pivot search swaps column 0 with column 1 only.
            Near(-2, Of(R(1, 3), R(1, 1)).Determinant());
            // Worked by cofactors along the first row: 2(0·1−4·2) − 3(1·1−4·5) + 1(1·2−0·5) = 43.
            Near(43, Of(R(2, 3, 1), R(1, 0, 4), R(5, 2, 1)).Determinant());
        }

        [Fact]
        public void Inverse_TimesMatrixIsUnit()
        {
            matrix a = Of(R(0, 2, 1), R(1, 1, 0), R(3, 0, 1));
            // The product is checked in both orders; det a = 0·1 − 2·1 + 1·(0 − 3) = −5, and its
            // zero top-left entry forces a pivot exchange.
            Near(matrix.UnitMatrix(3), a * a.Inverse());
            Near(matrix.UnitMatrix(3), a.Inverse() * a);
        }

        [Fact]
        public void Inverse_OfSingularMatrixThrows()
        {
            // The second row is twice the first, so 1·4 − 2·2 = 0 and the inverse must fail with
            // NotRegular.
            var e = Assert.Throws<materr>(() => Of(R(1, 2), R(2, 4)).Inverse());
            Assert.Equal(materr.NotRegular, e.Message);
        }

        [Fact]
        public void SimultaneousEquations_SolvesAxEqualsB()
        {
            matrix a = Of(R(0, 2, 1), R(1, 1, 0), R(3, 0, 1));
            // Two right-hand sides are solved at once, and the second column is ten times the
            // first.
            matrix b = Of(R(1, 10), R(2, 20), R(3, 30));
            matrix x = Matlib.SimultaneousEquations(a, b);
            Near(b, a * x);
            // The caller's a and b are left as they were.
            Near(Of(R(0, 2, 1), R(1, 1, 0), R(3, 0, 1)), a);
            // A two-row right-hand side cannot match a three-row system.
            Assert.Throws<materr>(() => Matlib.SimultaneousEquations(a, Of(R(1), R(2))));
        }

        [Fact]
        public void Cofactors_GiveTheAdjugate()
        {
            matrix a = Of(R(1, 2), R(3, 4));
            // Cofactor (0,1) is (−1)^(0+1) times the minor left after removing row 0 and column 1,
            // that is −3.
            Near(-3, Matlib.Cofactor(a, 0, 1));
            // The expected matrix is the adjugate: entry (i,j) holds cofactor (j,i), so entry
            // (0,1) is −2, which is cofactor (1,0).
            Near(Of(R(4, -2), R(-3, 1)), Matlib.CofactorMatrix(a));
            // Row 2 is past the last row of a 2×2 matrix.
            Assert.Throws<materr>(() => Matlib.Submatrix(a, 2, 0));
        }

        [Fact]
        public void Clout_LTimesUIsMatrix()
        {
            Matlib.LU lu = Matlib.Clout(A);
            Near(A, lu.L * lu.U);
            // U must have a unit diagonal, L must be lower triangular and U upper triangular.
            for (int i = 0; i < 3; i++)
            {
                Near(1, lu.U[i, i]);
                for (int j = i + 1; j < 3; j++)
                {
                    Near(0, lu.L[i, j]);
                    Near(0, lu.U[j, i]);
                }
            }
            // The three cases are a zero leading entry, a singular matrix and a non-square matrix.
            Assert.Throws<materr>(() => Matlib.Clout(Of(R(0, 1), R(1, 0))));
            Assert.Throws<materr>(() => Matlib.Clout(Of(R(1, 2), R(2, 4))));
            Assert.Throws<materr>(() => Matlib.Clout(Of(R(1, 2))));
        }

        [Fact]
        public void GramSchmidt_QIsOrthonormalAndQRIsMatrix()
        {
            Matlib.GramSchmidt gs = Matlib.GramSchmidtLaw(A);
            matrix q = gs.Q;
            matrix qt = new matrix(q) { transposed = true };
            Near(matrix.UnitMatrix(3), qt * q);
            Near(A, q * gs.R);
        }

        [Fact]
        public void GramSchmidt_DependentVectorGivesZeroColumn()
        {
            // The second column (2, 0) is parallel to the first (1, 0), so nothing remains of it
            // after orthogonalisation.
            Matlib.GramSchmidt gs = Matlib.GramSchmidtLaw(Of(R(1, 2), R(0, 0)));
            Near(0, gs.R[1, 1]);
            Near(0, gs.qs[1].norm);
            // A zero first column yields a zero q0, and the second column (1, 0) becomes the first
            // unit vector.
            gs = Matlib.GramSchmidtLaw(Of(R(0, 1), R(0, 0)));
            Near(0, gs.qs[0].norm);
            Near(Of(R(1), R(0)), (matrix)gs.qs[1]);
        }

        [Fact]
        public void Householder_ReflectsTailOntoAxis()
        {
            vect x = new vect(3);
            x[0] = 7; x[1] = 3; x[2] = 4;
            // The tail of x from index 1 is (3, 4) with norm 5; it is reflected onto axis 1 as −5,
            // entry 0 stays 7, and applying the reflection twice gives the unit matrix.
            matrix h = Matlib.Householder(1, x);
            Near(Of(R(7), R(-5), R(0)), h * (matrix)x);
            Near(matrix.UnitMatrix(3), h * h);
            // Index 3 is past the last index of a 3-vector.
            Assert.Throws<materr>(() => Matlib.Householder(3, x));
            // A zero entry on the axis, and a tail that is zero throughout.
            vect z = new vect(2);
            z[1] = 3;
            // z = (0, 3) reflected onto axis 0 becomes −3, even though the entry on that axis is
            // zero.
            Near(Of(R(-3), R(0)), Matlib.Householder(0, z) * (matrix)z);
            // A zero vector gives the unit matrix.
            Near(matrix.UnitMatrix(2), Matlib.Householder(0, new vect(2)));
        }

        [Fact]
        public void QRDecomposition_QTimesRIsMatrix()
        {
            Matlib.GramSchmidt qr = Matlib.QRDecomposition(A, true);
            for (int i = 0; i < 3; i++)
            {
                // R must be upper triangular with a positive diagonal; with the flag false, no qs
                // list is kept.
                Assert.True(qr.R[i, i].Real > 0);
                for (int j = 0; j < i; j++) Near(0, qr.R[i, j]);
            }
            matrix q = qr.Q;
            Near(A, q * qr.R);
            Near(matrix.UnitMatrix(3), new matrix(q) { transposed = true } * q);
            Assert.Null(Matlib.QRDecomposition(A, false).qs);
        }

        /// <summary>Eigenvalues of Symmetric: 3 and 3 ± √3; their sum is the trace, 9.</summary>
        private static void AreSymmetricEigenvalues(Complex[] eigen)
        {
            AreEigenvalues(new[] { 3 - Math.Sqrt(3), 3, 3 + Math.Sqrt(3) }, eigen);
            Near(9, eigen.Aggregate(Complex.Zero, (s, c) => s + c), 1e-6);
        }

        /// <summary>Compares the real parts, sorted, with the expected eigenvalues in ascending order.</summary>
        private static void AreEigenvalues(double[] want, Complex[] eigen)
        {
            // Only real parts are compared, so imaginary parts must be handled elsewhere, as in
            // the complex eigenvalue test.
            double[] got = eigen.Select(c => c.Real).OrderBy(d => d).ToArray();
            Assert.Equal(want.Length, got.Length);
            for (int i = 0; i < want.Length; i++) Near(want[i], got[i], 1e-6);
        }

        [Fact]
        public void QRAlgorithm_FindsEigenvalues()
        {
            AreSymmetricEigenvalues(Matlib.QRAlgorithm(Symmetric, 50));
            // Triangular: each corner already is an eigenvalue.
            AreEigenvalues(new double[] { 1, 3 }, Matlib.QRAlgorithm(Of(R(1, 2), R(0, 3)), 50));
            AreEigenvalues(new double[] { 1, 2, 3 }, Matlib.QRAlgorithm(Of(R(1, 0, 0), R(2, 2, 0), R(4, 5, 3)), 50));
            // Shifting by the corner, 3, leaves a zero in the first pivot. The eigenvalues are
            // 3 + 2cos(2πk/7), k = 1, 2, 3.
            double[] want = new[] { 3, 2, 1 }.Select(k => 3 + 2 * Math.Cos(2 * Math.PI * k / 7)).ToArray();
            AreEigenvalues(want, Matlib.QRAlgorithm(Of(R(3, 1, 0), R(1, 2, 1), R(1, 1, 3)), 100));
        }

        [Fact]
        public void ExQRAlgorithm_FindsEigenvalues()
        {
            AreSymmetricEigenvalues(Matlib.ExQRAlgorithm(Symmetric, 50));
            // Shifted by its corner, the unit matrix is zero, first column included.
            AreEigenvalues(new double[] { 1, 1 }, Matlib.ExQRAlgorithm(matrix.UnitMatrix(2), 50));
        }

        [Fact]
        public void TwoStageQRAlgorithm_FindsComplexEigenvalue()
        {
            // A rotation by 90° has eigenvalues ±i.
            matrix a = Of(R(0, -1), R(1, 0));
            // The characteristic polynomial is λ² + 1, so either root is accepted by checking
            // modulus 1 and real part 0.
            Complex l = Matlib.TwoStageQRAlgorithm(ref a, 100);
            Near(1, Complex.Abs(l), 1e-6);
            Near(0, l.Real, 1e-6);
        }

        [Fact]
        public void QRAlgorithmCores_RejectBadArguments()
        {
            matrix one = Of(R(1));
            matrix two = Of(R(1, 0), R(0, 2));
            // A 1×1 matrix is rejected with SizeUnmatch, and an iteration count of zero with
            // ArgumentErr.
            Assert.Equal(materr.SizeUnmatch, Assert.Throws<materr>(() => Matlib.ExQRAlgorithmCore(ref one, 5)).Message);
            Assert.Equal(materr.ArgumentErr, Assert.Throws<materr>(() => Matlib.ExQRAlgorithmCore(ref two, 0)).Message);
            Assert.Equal(materr.SizeUnmatch, Assert.Throws<materr>(() => Matlib.TwoStageQRAlgorithm(ref one, 5)).Message);
            Assert.Equal(materr.ArgumentErr, Assert.Throws<materr>(() => Matlib.TwoStageQRAlgorithm(ref two, 0)).Message);
        }

        [Fact]
        public void PowerMethod_FindsDominantEigenpair()
        {
            // [[2,1],[1,2]] has eigenvalues 3 and 1, and the dominant eigenvector (1, 1) has equal
            // components.
            Matlib.PowerMethodRet r = Matlib.PowerMethod(Of(R(2, 1), R(1, 2)), 1e-12, 200);
            Near(3, r.eigen_value, 1e-9);
            Near(r.eigen_vector[0], r.eigen_vector[1], 1e-6);
            // With a single iteration, the result carries no eigenvector.
            Assert.Null(Matlib.PowerMethod(Of(R(2, 1), R(1, 2)), 1e-12, 1).eigen_vector);
            // The dominant eigenvector (0, 1) has a zero first component.
            Near(2, Matlib.PowerMethod(Of(R(0, 0), R(1, 2)), 1e-12, 50).eigen_value);
        }

        [Fact]
        public void ReadCSV_SkipsCommentsAndBlankLines()
        {
            string file = Path.GetTempFileName();
            try
            {
                // Of the five lines, the comment, the blank line and the indented comment are
                // skipped; "1, 2.5,3" gives three values, and "4,,5" drops its empty field to give
                // two.
                File.WriteAllText(file, "# header\n1, 2.5,3\n\n  # note\n4,,5\n");
                vect[] vs = Tool.ReadCSV(file);
                Assert.Equal(2, vs.Length);
                Assert.Equal(3, vs[0].dim);
                Near(2.5, vs[0][1]);
                Assert.Equal(2, vs[1].dim);
                Near(5, vs[1][1]);
                File.WriteAllText(file, "1,x\n");
                // A non-numeric field raises FormatException.
                Assert.Throws<FormatException>(() => Tool.ReadCSV(file));
                File.WriteAllText(file, "2.5\n");
                // Under de-DE, "2.5" must still read as 2.5, so parsing does not follow the
                // thread's culture.
                InCommaCulture(() => Near(2.5, Tool.ReadCSV(file)[0][0]));
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void DebugString_WritesRowsOfComplex()
        {
            string nl = Environment.NewLine;
            // Only entry (0,1) changes, to 2 − i; each entry prints as "(re, im)", with commas
            // between entries and a newline after each row.
            Assert.Equal("(1, 0),(2, -1)" + nl + "(3, 0),(4, 0)" + nl,
                matrix.DebugString(Of(R(1, 2), R(3, 4)) + Of(R(0, 0), R(0, 0)) - new Complex(0, 1) * Of(R(0, 1), R(0, 0)), ""));
        }
    }
}
