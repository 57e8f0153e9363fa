/*
 * Provides a dense complex-valued matrix type and a library of numerical routines built on it:
 * determinants, inverses and linear solves by balancing plus fully pivoted Gaussian elimination,
 * cofactors, Crout LU, Gram–Schmidt and Householder QR, shifted QR eigenvalue iterations with
 * deflation, and a power method. Linear solves run in a fixed order: ForwardElimination balances
 * copies of the inputs, GaussianElimination reduces them to unit upper triangular form,
 * BackwardSubstitution finishes the solve and undoes the column pivoting, and
 * SimultaneousEquations undoes the column scaling. The PivotRet and BalancingRet records from
 * these steps carry the scale factors and swaps that the later steps and Determinant depend on.
 * Failures are reported as materr, whose message is one of three shared strings that callers
 * compare against. The matrix class stores entries column by column and can read them as
 * transposed; it also saves and loads a simple text format.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Numerics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace NuCalc
{
    /// <summary>
    /// 行列に関する例外機能。
    /// 非正則とか。
    /// </summary>
    public class materr : Exception
    {
        /// <summary>
        /// Holds the message passed to the constructor, so the list has one entry per constructed
        /// exception.
        /// </summary>
        public List<string> msg = new List<string>();
        public materr(string message) : base(message)
        {
            msg.Add(message);
        }
        /// <summary>
        /// Determinant tells singular input apart from other failures by comparing
        /// Exception.Message with these strings by value.
        /// </summary>
        public static string SizeUnmatch = "size unmatch";
        public static string ArgumentErr = "argument err";
        public static string NotRegular = "not regular";
    }

    public class Matlib
    {
        #region balancing
        /// <summary>
        /// A行列を行列変形
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static BalancingRet Balancing(matrix x)
        {
            // Object initializers run in written order, so every row is scaled before the columns
            // are measured. ColumnBalancing therefore sees the row-scaled matrix, and the saved
            // factors only match in that order.
            return new BalancingRet
            {
                row_bret = RowBalancing(x),
                col_bret = ColumnBalancing(x)
            };
        }

        public static PivotRet[] RowBalancing(matrix x)
        {
            // Divides each row by its largest-magnitude entry, so that entry becomes exactly 1.
            // For example, row (2, 4) gets coef 4 and becomes (0.5, 1). An all-zero row gets coef
            // 0 and is left as it is.
            PivotRet[] balancing_ret = new PivotRet[x.row_size];
            for (int i = 0; i < x.row_size; i++)
            {
                // The search rectangle is the whole row i, from column 0 to the last column.
                balancing_ret[i] = Pivot(x, new Index(i, 0), new Index(i, x.col_size - 1));
                if (balancing_ret[i].coef != 0) x.RowTimes(i, 1.0 / balancing_ret[i].coef);
            }
            return balancing_ret;
        }

        public static PivotRet[] ColumnBalancing(matrix x)
        {
            // Runs the same scaling as RowBalancing, but down each column of the matrix as it now
            // stands, and records each column's divisor.
            PivotRet[] balancing_ret = new PivotRet[x.col_size];
            for (int i = 0; i < x.col_size; i++)
            {
                balancing_ret[i] = Pivot(x, new Index(0, i), new Index(x.row_size - 1, i));
                if (balancing_ret[i].coef != 0) x.ColTimes(i, 1.0 / balancing_ret[i].coef);
            }
            return balancing_ret;
        }

        public struct BalancingRet
        {
            public PivotRet[] row_bret;
            public PivotRet[] col_bret;
        }
        #endregion

        #region cofactor
        /// <summary>
        /// 指定した行と列を除いた小行列を返却します。
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static matrix Submatrix(matrix x, int row, int col)
        {
            // Requires a valid row and column and at least a 2×2 input, so the minor always has at
            // least one entry.
            if (row < 0 || x.row_size <= row) throw new materr(materr.SizeUnmatch);
            if (col < 0 || x.col_size <= col) throw new materr(materr.SizeUnmatch);
            if (x.row_size < 2 || x.col_size < 2) throw new materr(materr.SizeUnmatch);

            matrix y = new matrix(x.row_size - 1, x.col_size - 1, false);

            // y_row and y_col move forward only for kept rows and columns, which packs the
            // remaining entries without gaps.
            int y_row = 0;
            for (int i = 0; i < x.row_size; i++)
            {
                if (i == row) continue;
                int y_col = 0;
                for (int j = 0; j < x.col_size; j++)
                {
                    if (j == col) continue;
                    y[y_row, y_col] = x[i, j];
                    y_col++;
                }
                y_row++;
            }

            return y;
        }


        /// <summary>
        /// 余因子を返却する
        /// </summary>
        /// <param name="x"></param>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <returns></returns>
        public static Complex Cofactor(matrix x, int row, int col)
        {
            matrix y = Submatrix(x, row, col);

            // Applies the checkerboard sign (−1)^(row+col) to the minor's determinant. For
            // example, (0,1) gives the negated minor.
            if ((row + col) % 2 == 0) return Determinant(y);
            else return -Determinant(y);
        }

        /// <summary>
        /// 与えられた行列の余因子行列を返却する
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static matrix CofactorMatrix(matrix x)
        {
            // Stores cofactor (i, j) at [j, i], which produces the transpose of the cofactor
            // matrix (the adjugate). That is why the result has col_size rows and row_size
            // columns.
            matrix adjugate = new matrix(x.col_size, x.row_size, false);
            for (int i = 0; i < x.row_size; i++)
            {
                for (int j = 0; j < x.col_size; j++)
                {
                    adjugate[j, i] = Cofactor(x, i, j);
                }
            }
            return adjugate;
        }
        #endregion

        #region simultaneous equations
        /// <summary>
        /// ガウスの消去法。
        /// 行列Aに消去計算を加える
        /// 行列Aは、操作前に平衡化しておくと良い
        /// Balancing()を参考にせよ。
        /// </summary>
        /// <param name="A"></param>
        /// <param name="b"></param>
        public static PivotRet[]
            GaussianElimination(matrix a, matrix b)
        {
            // チェック
            if (a.IsSquare == false) throw new materr(materr.SizeUnmatch);
            // b may be null, in which case only a is reduced. Otherwise b needs one row per
            // equation and may have several right-hand-side columns.
            if (b != null && a.row_size != b.row_size) throw new materr(materr.SizeUnmatch);

            // 戻し計算のための記録
            PivotRet[] pret = new PivotRet[a.row_size];

            // 行列a の消去計算
            for (int r = 0; r < a.row_size; r++)
            {
                // pivot_retが係数で、
                // (pivot_ret.index.row, pivot_ret.index.col) のところに係数がある
                pret[r] = Pivot(a, new Index(r, r), new Index(a.row_size - 1, a.col_size - 1));
                // A zero pivot means the whole remaining lower-right block is zero, so the matrix
                // has no full rank.
                if (pret[r].coef == 0) throw new materr(materr.NotRegular);

                // pivotを選択したので、消去計算を始めるrow,colにもってきて消去計算しやすくする
                // nrow=r ncol=r に係数を持ってくる
                a.RowSwap(r, pret[r].index.row);
                // The row swap reorders equations, which does not change the solution. The column
                // swap reorders unknowns, and BackwardSubstitution must undo it using
                // pret[r].index.col.
                a.ColSwap(r, pret[r].index.col);
                // b receives only the row swap, because its rows follow the equations. It is
                // scaled before a's row so that a[r, r] still holds the pivot value.
                if (b != null)
                {
                    b.RowSwap(r, pret[r].index.row);
                    // 対角化した結果の行列を、U行列（単位行列）に近似するため
                    b.RowTimes(r, 1.0 / a[r, r]);
                }

                // 対角を仮定し、消去を始めることができるように、対角項を1にする
                a.RowTimes(r, 1.0 / a[r, r]);
                // Sets the diagonal to exactly 1, removing any rounding left by the division
                // above.
                a[r, r] = 1;

                // The normalized pivot row is read once and reused for every row beneath it.
                // Adding −a[s, r] times it makes a[s, r] zero. For example, if a[s, r] = 3, row s
                // gets −3·row_r added.
                vect row_r = a.GetRow(r);
                vect brow_r = null;
                if (b != null) brow_r = b.GetRow(r);


                for (int s = r + 1; s < a.row_size; s++)
                {
                    Complex coef = -a[s, r];
                    a.AddRow(s, coef * row_r);
                    if (b != null) b.AddRow(s, coef * brow_r);
                }
            }
            // retは、nrowとncolを交換してあげてね。
            return pret;
        }

        public struct ForwardEliminationRet
        {
            /// <summary>
            /// Holds the balanced and eliminated copies a and b, the pivot record per step and the
            /// balancing factors. Determinant and SimultaneousEquations both read these fields.
            /// </summary>
            public matrix a;
            public matrix b;
            public PivotRet[] pret;
            public BalancingRet bret;
        }


        /// <summary>
        /// 前進消去まで行う。
        /// 現時点では、出発点を探す機能がない。
        /// 
        /// 前進消去の結果と、後退代入に必要な情報を詰め込んだRetを返却する
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static ForwardEliminationRet ForwardElimination(matrix a, matrix b)
        {
            // Works on a2 and b2, built from a and b through the matrix(matrix) constructor, and
            // returns them in place of the inputs.
            matrix a2 = new matrix(a);
            matrix b2 = null;
            if (b != null) b2 = new matrix(b);

            // 対角化行列A-1L-1を得る
            BalancingRet balancing_ret = Balancing(a2);

            if (b2 != null)
            {
                // Divides each equation's right-hand side by the same factor its row of a was
                // divided by, which keeps each equation equivalent. Column scaling only renames
                // the unknowns, so b needs no change for it.
                for (int i = 0; i < b2.row_size; i++) b2.RowTimes(i, 1.0 / balancing_ret.row_bret[i].coef);
            }

            // On success a2 is unit upper triangular. A singular matrix makes this throw
            // NotRegular, which passes straight to the caller.
            PivotRet[] pivot_ret = GaussianElimination(a2, b2);

            return new ForwardEliminationRet
            {
                a = a2,
                b = b2,
                pret = pivot_ret,
                bret = balancing_ret
            };
        }

        /// <summary>
        /// GaussianEliminationによる前進消去で、係数aLが左辺行列の単位行列になるとき、
        /// そして
        /// ForwardEliminationの時点で対角化を行っていたとき、
        /// 
        /// GaussianEliminationの返却値、ForwardEliminationの返却値、ForwardEliminationに使わせた元データを受け取り、
        /// 後退代入を行う。
        /// 
        /// 後退代入の結果、解ベクトルが、与えられた右辺行列に残される。
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="pret"></param>
        public static void BackwardSubstitution(matrix a, matrix b, PivotRet[] pret)
        {
            // チェック
            if (a.IsSquare == false) throw new materr(materr.SizeUnmatch);
            // Expects a unit upper triangular a, as GaussianElimination leaves it. b must be
            // non-null, because its rows are read below.
            if (b != null && a.row_size != b.row_size) throw new materr(materr.SizeUnmatch);

            // ベクトルを後退代入する
            // このとき、左辺行列はU行列になっている
            for (int i = a.row_size - 1; i >= 0; i--)
            {
                // Works upward from the last row. Each pass clears column i above the diagonal in
                // a and applies the same row operations to b, so that a ends as the identity.
                vect row_i = a.GetRow(i);
                vect brow_r = b.GetRow(i);


                for (int j = i - 1; j >= 0; j--)
                {
                    // a[j, i] is the entry to cancel. Adding −a[j, i] times row i, whose diagonal
                    // is 1, makes it zero.
                    Complex coef = -a[j, i];
                    a.AddRow(j, coef * row_i);
                    b.AddRow(j, coef * brow_r);
                }
            }

            // GaussianEliminationの時点でpivotのあったところに係数があるので、
            // b行列の行をpivotを開始した行の位置に滑り込ませる
            for (int i = pret.Length - 1; i >= 0; i--)
            {
                // Column swaps were made in step order, so they are undone in reverse order; swaps
                // do not commute. For example, if step 0 swapped columns 0 and 1, row 0 of b holds
                // the unknown for original column 1, and RowSwap(0, 1) returns it to its place.
                b.RowSwap(i, pret[i].index.col);
            }
        }

        public static matrix SimultaneousEquations(matrix a, matrix b)
        {
            // The result is taken from forward.b, a matrix built inside ForwardElimination, and is
            // not the b argument.
            var forward = ForwardElimination(a, b);

            // 後退代入
            BackwardSubstitution(forward.a, forward.b, forward.pret);

            // 代入し終えたb行列は、対角化される前の行列に近似されるようになっている。
            for (int i = 0; i < forward.bret.col_bret.Length; i++)
            {
                // Column balancing replaced A by A·diag(1/c), so the reduced system solved for
                // c_i·x_i. Dividing row i by c_i gives x_i. For example, if column 0 was divided
                // by 4, the solved row 0 holds 4·x_0.
                forward.b.RowTimes(i, 1 / forward.bret.col_bret[i].coef);
            }
            return forward.b;
        }

        /// <summary>
        /// For a nonsingular matrix, the determinant equals the product of all row-balancing,
        /// column-balancing and pivot factors, with the sign flipped once for each row or column
        /// swap that the pivot search made.
        /// </summary>
        public static Complex Determinant(matrix x)
        {
            ForwardEliminationRet r;
            try
            {
                // ForwardElimination throws SizeUnmatch for a non-square x before any arithmetic
                // is done.
                r = ForwardElimination(x, null);
            }
            catch (materr e)
            {
                // determinantの計算がなされたあと、行列が非正則となっているとき
                if (e.Message == materr.NotRegular) return 0;
                else throw e;
            }

            // 前進消去が正しく行われた時点で、行列式はpivotの検索で見つけた値の積になる。
            Complex p = new Complex(1, 0);
            // Indexing the balancing arrays by i up to pret.Length works because x is square, so
            // all three arrays have the same length. For example, diag(2, 3) has row factors 2 and
            // 3, then column factors 1 and 1, then pivots 1 and 1, giving p = 6.
            for (int i = 0; i < r.pret.Length; i++)
            {
                p *= r.bret.row_bret[i].coef;
                p *= r.bret.col_bret[i].coef;
                p *= r.pret[i].coef;
                // RowSwap and ColSwap do nothing when the index equals i, so only a real exchange
                // flips the sign.
                if (r.pret[i].index.row != i) p = -p;
                if (r.pret[i].index.col != i) p = -p;
            }
            return p;
        }

        /// <summary>
        /// 単位行列を右辺とする連立方程式を解き、逆行列を返却する。
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static matrix Inverse(matrix x)
        {
            // 解にしたい単位行列を用意する
            matrix soln = matrix.UnitMatrix(x.row_size);
            soln = SimultaneousEquations(x, soln);
            return soln;
        }
        #endregion

        #region gram-schmidt
        public struct GramSchmidt
        {
            /// <summary>
            /// qs holds the basis vectors and R the upper triangular coefficients with A = Q·R.
            /// </summary>
            public vect[] qs;
            public matrix R;
            public matrix Q
            {
                get
                {
                    // Builds Q with one column per vector in qs. AddCol adds into the freshly
                    // built zero-valued matrix, so each column ends as qs[i]. qs must be
                    // non-empty.
                    matrix q = new matrix(qs[0].dim, qs.Length, false);
                    for (int i = 0; i < qs.Length; i++) q.AddCol(i, qs[i]);
                    return q;
                }
            }
        }
        /// <summary>
        /// N次元のベクトル
        /// x_1,...xm
        /// のグラムシュミットの法則での結合ベクトルを返却する
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        public static GramSchmidt GramSchmidtLaw(vect[] a)
        {
            GramSchmidt gs = new GramSchmidt();
            gs.qs = new vect[a.Length];
            // R is a.Length square. Its entries below the diagonal are never written.
            gs.R = new matrix(a.Length, a.Length, false);

            // A zero a[0] has norm zero and is kept as a zero q, as later vectors are.
            gs.R[0, 0] = a[0].norm;
            gs.qs[0] = new vect(a[0]);
            if (gs.R[0, 0] != 0) gs.qs[0] /= gs.R[0, 0];

            for (int i = 1; i < a.Length; i++)
            {
                // qを求める
                for (int j = 0; j < i; j++) gs.R[j, i] = a[i].inner(gs.qs[j]);
                gs.qs[i] = new vect(a[i]);
                for (int j = 0; j < i; j++) gs.qs[i] -= gs.R[j, i] * gs.qs[j];

                gs.R[i, i] = gs.qs[i].norm;
                // A zero residual means a[i] lies in the span of the earlier vectors. Its q stays
                // a zero vector and R[i, i] is 0.
                if (gs.R[i, i] != 0) gs.qs[i] /= gs.R[i, i];                 // 正規化記録
            }

            return gs;
        }

        public static GramSchmidt GramSchmidtLaw(matrix a)
        {
            vect[] vectors = new vect[a.col_size];
            // Each column of a becomes one input vector, so Q·R rebuilds a column by column.
            for (int i = 0; i < vectors.Length; i++) vectors[i] = a.GetColumn(i);
            return GramSchmidtLaw(vectors);
        }
        #endregion

        #region householder
        /// <summary>
        /// x ベクトルを与え、ハウスホルダー法に基づく、
        /// 単位行列 と householder行列の右または左乗の積を返却する。
        /// 
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static matrix Householder(int unit_size, vect x)
        {
            // 単位行列サイズが大きすぎる
            if (unit_size >= x.dim) throw new materr(materr.ArgumentErr);

            double a = 0;
            // a is the squared norm of the tail of x from unit_size onward.
            for (int i = unit_size; i < x.dim; i++) a += Math.Pow(Complex.Abs(x[i]), 2);
            // A zero part needs no reflection.
            if (a == 0) return matrix.UnitMatrix(x.dim);
            // l = |x_k|·√a. The denominator a + l then equals half of c's squared norm. In the
            // example, (64 + 16) / 2 = 40.
            double l = Math.Sqrt(Math.Pow(Complex.Abs(x[unit_size]), 2) * a);

            matrix c = new matrix(x.dim, 1, false);
            // ct holds the same entries as c laid out as a row, not their conjugates. Entries
            // before unit_size stay zero, so those rows and columns of the result are identity.
            matrix ct = new matrix(1, c.row_size, false);
            for (int i = unit_size; i < x.dim; i++)
            {
                if (i == unit_size)
                {
                    // Adding the norm along x_k's own phase avoids cancellation. With the example
                    // above, c_k = (1 + 25/15)·3 = 8. A zero x_k takes phase 1, so c_k = √a.
                    c[i, 0] = l == 0 ? Math.Sqrt(a) : (1.0 + a / l) * x[i];
                    ct[0, i] = c[i, 0];
                }
                else
                {
                    c[i, 0] = x[i];
                    ct[0, i] = c[i, 0];
                }
            }

            return matrix.UnitMatrix(x.dim) - (c * ct) / (a + l);


        }
        #endregion

        #region LU
        /// <summary>
        /// L is lower triangular and U is upper triangular with a unit diagonal, and x = L·U.
        /// </summary>
        public struct LU
        {
            public matrix L;
            public matrix U;
        }

        /// <summary>
        /// 与えられた正方行列xをCrout法でL,U=identityに分解する。
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static LU Clout(matrix x)
        {
            if (!x.IsSquare) throw new materr(materr.SizeUnmatch);

            LU lu = new LU();
            lu.L = new matrix(x.row_size, x.col_size, false);
            lu.U = new matrix(x.row_size, x.col_size, false);

            // There is no pivoting, so a zero leading entry stops the decomposition immediately.
            if (x[0, 0] == 0.0) throw new materr(materr.NotRegular);
            for (int i = 0; i < x.row_size; i++)
            {
                // Crout's first step copies column 0 of x into L and divides row 0 of x by L[0, 0]
                // to form U. L[0, 0] is assigned when i = 0, before it is first used. Every
                // diagonal of U is set to 1.
                lu.L[i, 0] = x[i, 0];
                lu.U[0, i] = x[0, i] / lu.L[0, 0];
                lu.U[i, i] = 1.0;
            }

            // For each i, column i of L is filled from row i down, then row i of U right of the
            // diagonal. Each uses only earlier columns of L and earlier rows of U. For example,
            // [[2, 4], [1, 5]] gives L = [[2, 0], [1, 3]] and U = [[1, 2], [0, 1]].
            for (int i = 1; i < x.row_size; i++)
            {
                for (int j = i; j < x.row_size; j++)
                {
                    Complex sum = 0.0; for (int k = 0; k < i; k++) sum += lu.L[j, k] * lu.U[k, i];
                    lu.L[j, i] = x[j, i] - sum;
                }

                // A zero L[i, i] would be a divisor for row i of U, so it is reported as singular.
                if (lu.L[i, i] == 0.0) throw new materr(materr.NotRegular);

                for (int j = i + 1; j < x.row_size; j++)
                {
                    Complex sum = 0.0; for (int k = 0; k < i; k++) sum += lu.L[i, k] * lu.U[k, j];
                    lu.U[i, j] = (x[i, j] - sum) / lu.L[i, i];
                }
            }
            return lu;
        }
        #endregion

        #region pivot 
        public struct PivotRet
        {
            /// <summary>
            /// index is where the largest entry was found, and coef is that entry's value.
            /// </summary>
            public Index index;
            public Complex coef;
        }

        /// <summary>
        /// 起点位置と終端位置を指定して、
        /// 行列中の最大成分となっている座標とその成分を返却します。
        /// 行列中の最大成分とは、複素数平面上対で最も離れている複素数です。
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static PivotRet Pivot(matrix x, Index start_pos, Index end_pos)
        {
            // Both corners are inclusive and must lie inside x, with start not past end in either
            // direction.
            if (start_pos.row < 0 || start_pos.col < 0) throw new materr(materr.ArgumentErr);
            if (start_pos.row > end_pos.row || start_pos.col > end_pos.col) throw new materr(materr.ArgumentErr);
            if (end_pos.row >= x.row_size || end_pos.col >= x.col_size) throw new materr(materr.ArgumentErr);



            PivotRet p = new PivotRet();
            p.index.row = start_pos.row;
            p.index.col = start_pos.col;
            // Starting coef at 0 with a strict < test means the first maximum in row-major order
            // wins ties. An all-zero block returns coef 0 at start_pos, which callers treat as "no
            // pivot".
            p.coef = 0;
            for (int i = start_pos.row; i <= end_pos.row; i++)
            {
                for (int j = start_pos.col; j <= end_pos.col; j++)
                {
                    if (Complex.Abs(p.coef) < Complex.Abs(x[i, j]))
                    {
                        p.coef = x[i, j];
                        p.index.row = i;
                        p.index.col = j;
                    }
                }
            }
            return p;
        }
        #endregion

        /// <summary>
        /// x列ベクトルが線形独立でないとき、qに０ベクトルを返却。
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static GramSchmidt QRDecomposition(matrix a, bool needQ)
        {
            matrix x = new matrix(a);

            // Rのうえ三角行列を返却する
            for (int i = 0; i < x.col_size - 1; i++) { x = Householder(i, x.GetColumn(i)) * x; }

            // 符号調整用の対角行列R0を与える
            matrix R0 = new matrix(x.row_size, x.col_size, false);
            // 対角成分が正になるように符号調整を行う
            for (int i = 0; i < R0.row_size; i++)
            {
                // Uses the sign of the real part, or of the imaginary part when the real part is
                // 0. Left-multiplying by R0 flips those rows, giving R a diagonal with positive
                // real or imaginary part.
                if (x[i, i].Real > 0 || (x[i, i].Real == 0 && x[i, i].Imaginary > 0)) R0[i, i] = 1; // x[i][i] > 0
                else if ((x[i, i].Real < 0)
                    || (x[i, i].Real == 0 && x[i, i].Imaginary < 0)) R0[i, i] = -1;
            }

            // R0 * x needs R0's column count to equal x's row count, so this path expects a square
            // a.
            R0 = R0 * x;

            GramSchmidt r = new GramSchmidt();
            r.R = R0;

            if (needQ)
            {
                // Because a = Q·R, Q is recovered as a·R⁻¹ rather than by multiplying the
                // reflections together. It is built only on request because the inverse is costly.
                matrix q = a * R0.Inverse();
                r.qs = new vect[q.col_size];
                for (int i = 0; i < r.qs.Length; i++) r.qs[i] = q.GetColumn(i);
            }

            return r;
        }


        #region qralgorithm
        /// <summary>
        /// matrix検証用関数
        /// 固有値を返却する　直交行列get
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static Complex[] QRAlgorithm(matrix a, int max_iteration)
        {
            // Finds one eigenvalue per pass at the bottom-right corner, then deflates by dropping
            // the last row and column. An n×n input therefore needs n − 1 passes and ends with a
            // 1×1 block holding the last eigenvalue.
            Complex[] ans = new Complex[a.row_size];

            // 行列Aを入力に伴って書き換えないため
            matrix A = new matrix(a);

            for (int i = 0; i < a.col_size - 1; i++)
            {
                ans[i] = QRAlgorithmCore(ref A, max_iteration);
                // Each pass shrinks A by one, so every call to QRAlgorithmCore receives at least a
                // 2×2 matrix.
                A = Submatrix(A, A.row_size - 1, A.col_size - 1);
            }
            ans[ans.Length - 1] = A[0, 0];

            return ans;
        }

        /// <summary>
        /// 固有値を１つだけ返却する
        /// 
        /// </summary>
        /// <param name="A"></param>
        /// <param name="max_iteration"></param>
        /// <returns></returns>
        private static Complex QRAlgorithmCore(ref matrix A, int max_iteration)
        {
            // Each iteration shifts by the corner value μ. Since A − μI = Q·R, the product R(A −
            // μI)R⁻¹ equals R·Q, and adding μI back gives a matrix similar to A, so its
            // eigenvalues are kept. A is passed by ref so the caller can deflate the converged
            // matrix.
            for (int i = 0; i < max_iteration; i++)
            {
                // A corner whose row or column is already zero off the diagonal, as in a
                // triangular matrix, is an eigenvalue; shifting by it would leave R singular.
                bool rowDone = true, colDone = true;
                for (int j = 0; j < A.col_size - 1; j++) { rowDone &= A[A.row_size - 1, j] == 0; colDone &= A[j, A.col_size - 1] == 0; }
                if (rowDone || colDone) break;

                matrix I = A[A.row_size - 1, A.col_size - 1] * matrix.UnitMatrix(A.row_size);
                A = A - I;

                GramSchmidt r = QRDecomposition(A, false);
                A = r.R * A * r.R.Inverse() + I;

                // Stops early once the entry directly above the corner is exactly zero. Otherwise
                // it runs max_iteration steps and returns whatever the corner holds.
                if (A[A.row_size - 2, A.col_size - 1] == new Complex(0, 0)) break;
            }

            return A[A.row_size - 1, A.col_size - 1];
        }
        #endregion

        #region exqralgorithm
        /// <summary>
        /// 行列を直接書き換える
        /// </summary>
        /// <param name="a"></param>
        /// <param name="max_iteration"></param>
        /// <returns></returns>
        public static Complex ExQRAlgorithmCore(ref matrix a, int max_iteration)
        {
            // Unlike QRAlgorithmCore, this checks its arguments and overwrites the caller's matrix
            // through ref.
            if (a.row_size <= 1 || a.col_size <= 1) throw new materr(materr.SizeUnmatch);
            if (max_iteration <= 0) throw new materr(materr.ArgumentErr);

            for (int i = 0; i < max_iteration; i++)
            {
                matrix I = a[a.row_size - 1, a.col_size - 1] * matrix.UnitMatrix(a.row_size);
                a = a - I;

                GramSchmidt r = GramSchmidtLaw(a);
                // Gram–Schmidt gives A − μI = Q·R, so R·Q + μI is the next similar iterate, with
                // no inverse needed.
                a = r.R * r.Q + I;

                if (a[a.row_size - 2, a.col_size - 1] == 0) break;
            }

            return a[a.row_size - 1, a.col_size - 1];
        }
        #endregion

        public static Complex TwoStageQRAlgorithm(ref matrix a, int max_iteration)
        {
            if (a.row_size <= 1 || a.col_size <= 1) throw new materr(materr.SizeUnmatch);
            if (max_iteration <= 0) throw new materr(materr.ArgumentErr);

            for (int i = 0; i < max_iteration; i++)
            {
                matrix I;
                // Only the first step uses the corner's real part with a fixed imaginary part of
                // −0.1 as its shift. Later steps shift by the corner itself.
                if (i == 0) I = new Complex(a[a.row_size - 1, a.col_size - 1].Real, -0.1) * matrix.UnitMatrix(a.row_size);
                else I = a[a.row_size - 1, a.col_size - 1] * matrix.UnitMatrix(a.row_size);
                a = a - I;

                GramSchmidt r = GramSchmidtLaw(a);
                a = r.R * r.Q + I;

                // This convergence test reads the entry left of the corner in the last row,
                // whereas the other cores read the entry above it.
                if (a[a.row_size - 1, a.col_size - 2] == 0) break;
            }

            return a[a.row_size - 1, a.col_size - 1];
        }


        /// <summary>
        /// 固有値を返却する
        /// </summary>
        /// <param name="a"></param>
        /// <param name="max_iteration"></param>
        /// <returns></returns>
        public static Complex[] ExQRAlgorithm(matrix a, int max_iteration)
        {
            Complex[] ans = new Complex[a.row_size];

            // 行列Aを入力に伴って書き換えないため
            matrix A = new matrix(a);

            // Uses the same deflation scheme as QRAlgorithm, with ExQRAlgorithmCore doing each
            // pass. A is a separate matrix from a, so a is left as passed.
            for (int i = 0; i < a.col_size - 1; i++)
            {
                ans[i] = ExQRAlgorithmCore(ref A, max_iteration);
                A = Submatrix(A, A.row_size - 1, A.col_size - 1);
            }
            ans[ans.Length - 1] = A[0, 0];

            return ans;
        }

        /// <summary>
        /// べき乗法。引数は２つ。行列Aとepsilon epsilonは１ベクトルを更新させる最大値を与える。
        /// 更新させたうえで誤差が出たらここから抜ける。
        /// </summary>
        /// <param name="a"></param>
        /// <param name="epsilon"></param>
        /// <param name="max_iteration"></param>
        public static PowerMethodRet PowerMethod(matrix a, double epsilon, int max_iteration)
        {
            PowerMethodRet ret = new PowerMethodRet();

            // Starts from the all-ones vector.
            var k = new vect(a.col_size);
            for (int i = 0; i < k.dim; i++) k[i] = 1;

            Complex d1 = new Complex();
            Complex d2 = new Complex();

            for (int i = 0; i < max_iteration; i++)
            {
                // d1 keeps the previous estimate so that the relative change between iterations
                // can be measured.
                d1 = d2;
                // y = A·k; the Rayleigh quotient k·y / k·k is the eigenvalue estimate, so a zero
                // component of k does no harm.
                vect y = (a * (matrix)k).GetColumn(0);
                d2 = y.inner(k) / k.inner(k);

                // 誤差範囲のとき、固有ベクトル、固有値を返却する
                if (Complex.Abs((d2 - d1) / d1) < epsilon)
                {
                    ret.eigen_vector = k;
                    // Only the real part of the estimate is returned. If no step meets epsilon
                    // within max_iteration, ret keeps its default fields: a null vector and 0.
                    ret.eigen_value = d2.Real;

                    return ret;
                }


                Complex dmax = new Complex();
                for (int j = 0; j < y.dim; j++)
                {
                    // dmax becomes the largest component magnitude as a real value. Dividing by it
                    // scales k so its biggest component has magnitude 1. For example, y = (2, −6)
                    // gives k = (1/3, −1).
                    dmax = Math.Max(dmax.Magnitude, y[j].Magnitude);
                }
                k = y / dmax;
            }

            return ret;
        }

        public struct PowerMethodRet
        {
            /// <summary>
            /// eigen_vector is the last scaled iterate k, not the vector y multiplied from it.
            /// </summary>
            public vect eigen_vector;
            public double eigen_value;
        }
    }

    /// <summary>
    /// 行列クラス
    /// </summary>
    [Serializable]
    public class matrix
    {
        /// <summary>
        /// 要素
        /// </summary>
        private vect[] elem;
        private Size size
        {
            get
            {
                // Entries are stored as an array of column vectors. The transposed flag swaps how
                // rows and columns are read without moving any data, so every size and index
                // member checks it.
                if (transposed == false) return new Size(elem[0].dim, elem.Length);
                else return new Size(elem.Length, elem[0].dim);
            }
        }
        public int row_size
        {
            get
            {
                if (transposed == false) return elem[0].dim;
                return elem.Length;
            }
        }
        /// <summary>
        /// These two size events are declared but never raised here. Only TransposedChanged is
        /// raised.
        /// </summary>
        public event EventHandler RowSizeChanged;
        public int col_size
        {
            get
            {
                if (transposed == false) return elem.Length;
                return elem[0].dim;
            }
        }
        public event EventHandler ColumnSizeChanged;

        public event EventHandler TransposedChanged;
        private bool _transposed;
        public bool transposed
        {
            get { return _transposed; }
            set
            {
                // Setting the same value raises no event.
                if (value == _transposed) return;
                _transposed = value;

                if (TransposedChanged != null) TransposedChanged(this, new EventArgs());
            }
        }

        public Complex this[Index index]
        {
            get
            {
                return this[index.row, index.col];
            }
            set
            {
                this[index.row, index.col] = value;
            }
        }
        public Complex this[int row, int col]
        {
            get
            {
                // Untransposed storage is column-major, so elem[col][row] is entry (row, col).
                if (transposed == false) return elem[col][row];
                else return elem[row][col];
            }
            set
            {
                if (transposed == false) elem[col][row] = value;
                else elem[row][col] = value;
            }
        }

        public matrix()
        {
            // The default matrix is 1×1.
            elem = new vect[1];
            elem[0] = new vect(1);
            transposed = false;
        }

        public matrix(int RowSize, int ColSize, bool Transposed)
        {
            // Allocates ColSize vectors of RowSize entries each. When Transposed is true, the
            // reported sizes are swapped, so row_size returns ColSize.
            elem = new vect[ColSize];
            for (int i = 0; i < ColSize; i++) elem[i] = new vect(RowSize);
            transposed = Transposed;
        }

        public matrix(matrix source)
        {
            // Takes the source's layout flag and builds one new vect from each stored vector, so
            // the same indices give the same entries.
            this.transposed = source.transposed;
            elem = new vect[source.elem.Length];
            for (int i = 0; i < source.elem.Length; i++)
            {
                elem[i] = new vect(source.elem[i]);
            }
        }

        public matrix(vect v)
        {
            // Produces a single-column matrix whose row count equals v's dimension.
            elem = new vect[1];
            this.elem[0] = new vect(v);
        }

        /// <summary>
        /// 行列の単項演算子。
        /// nop
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static matrix operator +(matrix x)
        {
            // Returns a new, untransposed matrix holding the same entries, whatever x's layout.
            matrix y = new matrix(x.size.row_size, x.size.col_size, false);
            for (int i = 0; i < x.size.col_size; i++)
            {
                for (int j = 0; j < x.size.row_size; j++)
                {
                    y[j, i] = x[j, i];
                }
            }
            return y;
        }

        /// <summary>
        /// 行列の単項演算子
        /// minus
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static matrix operator -(matrix x)
        {
            matrix y = new matrix(x.size.row_size, x.size.col_size, false);
            for (int i = 0; i < x.size.col_size; i++)
            {
                for (int j = 0; j < x.size.row_size; j++)
                {
                    y[j, i] = -x[j, i];
                }
            }
            return y;
        }

        /// <summary>
        /// 行列の加算
        /// </summary>
        /// <param name="x">
        ///         1,1,1,1 : a
        ///         1,2,3,4 : at
        /// </param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static matrix operator +(matrix x, matrix y)
        {
            // Size is compared as a whole, so both row and column counts must match. The result is
            // always untransposed.
            if (x.size != y.size) throw new materr(materr.SizeUnmatch);
            matrix r = new matrix(x.size.row_size, x.size.col_size, false);
            for (int i = 0; i < x.size.col_size; i++)
            {
                for (int j = 0; j < x.size.row_size; j++)
                {
                    r[j, i] = x[j, i] + y[j, i];
                }
            }
            return r;
        }

        /// <summary>
        /// 行列の減算
        /// </summary>
        /// <param name="x">
        ///         1,1,1,1 : a
        ///         1,2,3,4 : at
        /// </param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static matrix operator -(matrix x, matrix y)
        {
            if (x.size != y.size) throw new materr(materr.SizeUnmatch);
            matrix r = new matrix(x.size.row_size, x.size.col_size, false);
            for (int i = 0; i < x.size.col_size; i++)
            {
                for (int j = 0; j < x.size.row_size; j++)
                {
                    r[j, i] = x[j, i] - y[j, i];
                }
            }
            return r;
        }

        /// <summary>
        /// 左乗
        /// </summary>
        /// <param name="a"></param>
        /// <param name="x"></param>
        /// <returns></returns>
        public static matrix operator *(double a, matrix x)
        {
            // Multiplies every entry by the scalar into a new matrix and leaves x unchanged.
            matrix y = new matrix(x.size.row_size, x.size.col_size, false);
            for (int i = 0; i < x.size.col_size; i++)
            {
                for (int j = 0; j < x.size.row_size; j++)
                {
                    y[j, i] = a * x[j, i];
                }
            }
            return y;
        }

        /// <summary>
        /// 左乗
        /// </summary>
        /// <param name="a"></param>
        /// <param name="x"></param>
        /// <returns></returns>
        public static matrix operator *(Complex a, matrix x)
        {
            matrix y = new matrix(x.size.row_size, x.size.col_size, false);
            for (int i = 0; i < x.size.col_size; i++)
            {
                for (int j = 0; j < x.size.row_size; j++)
                {
                    y[j, i] = a * x[j,i];
                }
            }
            return y;
        }

        /// <summary>
        /// 右乗
        /// </summary>
        /// <param name="x"></param>
        /// <param name="a"></param>
        /// <returns></returns>
        public static matrix operator *(matrix x, double a)
        {
            return a * x;
        }

        /// <summary>
        /// 右乗
        /// </summary>
        /// <param name="x"></param>
        /// <param name="a"></param>
        /// <returns></returns>
        public static matrix operator *(matrix x, Complex a)
        {
            return a * x;
        }



        /// <summary>
        /// 右除
        /// </summary>
        /// <param name="x"></param>
        /// <param name="a"></param>
        /// <returns></returns>
        public static matrix operator /(matrix x, double a)
        {
            // Divides every entry by the scalar into a new matrix. Division by zero follows
            // Complex arithmetic and throws nothing here.
            matrix y = new matrix(x.size.row_size, x.size.col_size, false);
            for (int i = 0; i < x.size.col_size; i++)
            {
                for (int j = 0; j < x.size.row_size; j++)
                {
                    y[j, i] = x[j, i] / a;
                }
            }
            return y;
        }

        /// <summary>
        /// 右除
        /// </summary>
        /// <param name="x"></param>
        /// <param name="a"></param>
        /// <returns></returns>
        public static matrix operator /(matrix x, Complex a)
        {
            matrix y = new matrix(x.size.row_size, x.size.col_size, false);
            for (int i = 0; i < x.size.col_size; i++)
            {
                for (int j = 0; j < x.size.row_size; j++)
                {
                    y[j, i] = x[j, i] / a;
                }
            }
            return y;
        }

        /// <summary>
        /// 行列の乗算
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static matrix operator *(matrix x, matrix y)
        {
            // Needs x's column count to equal y's row count. The result is x rows by y columns.
            if (x.size.col_size != y.size.row_size) throw new materr(materr.SizeUnmatch);
            matrix r = new matrix(x.size.row_size, y.size.col_size, false);

            // Runs one task per result row. Each task writes only to its own row of r, and every
            // task is waited on before r is returned.
            Task[] tasks = new Task[x.row_size];

            // 逐次的に答えを求める
            for (int i = 0; i < x.size.row_size; i++)
            {
                // Building a new arg on each pass gives each lambda its own copy of the row index.
                ProductArg arg = new ProductArg
                {
                    x = x,
                    y = y,
                    row = i,
                    z = r
                };

                // i行目について計算を逐次的に実行する
                tasks[i] = Task.Run(() => { Product(arg); });
            }

            for (int i = 0; i < tasks.Length; i++) tasks[i].Wait();

            return r;
        }

        /// <summary>
        /// 行列の積
        /// </summary>
        /// <param name="arg"></param>
        private static void Product(ProductArg arg)
        {
            int row = arg.row;
            matrix x = arg.x;
            matrix y = arg.y;
            matrix r = arg.z;

            vect xv = x.GetRow(row);
            for (int j = 0; j < y.col_size; j++)
            {
                vect yv = y.GetColumn(j);
                for (int k = 0; k < xv.dim; k++)
                {
                    // Accumulates the dot product of row `row` of x and column j of y into the
                    // newly created result matrix.
                    r[row, j] += xv[k] * yv[k];
                }
            }
        }

        private struct ProductArg
        {
            public matrix x;
            public matrix y;
            public int row;
            public matrix z;
        }

        public static vect operator *(matrix mat, vect v)
        {
            if (mat.col_size != v.dim) throw new materr(materr.SizeUnmatch);
            // Wraps v as a one-column matrix, multiplies, and converts the single-column result
            // back to a vect.
            matrix y = new matrix(v);
            return new vect(mat * y);
        }

        public vect GetRow(int row)
        {
            // Reads through the indexer, so the row is correct for either layout, and fills a new
            // vect.
            vect ret = new vect(size.col_size);
            for (int j = 0; j < ret.dim; j++)
            {
                ret[j] = this[row, j];
            }
            return ret;
        }

        public vect GetColumn(int col)
        {
            vect ret = new vect(size.row_size);
            for (int i = 0; i < ret.dim; i++)
            {
                ret[i] = this[i, col];
            }
            return ret;
        }
        public void RowTimes(int row, double c)
        {
            // Scales every entry of the row in place. Loops use the logical sizes, so transposed
            // matrices work too.
            for (int i = 0; i < col_size; i++) this[row, i] *= c;
        }

        public void RowTimes(int row, Complex c)
        {
            for (int i = 0; i < col_size; i++) this[row, i] *= c;
        }

        public void ColTimes(int col, double c)
        {
            for (int i = 0; i < row_size; i++) this[i, col] *= c;
        }

        public void ColTimes(int col, Complex c)
        {
            for (int i = 0; i < row_size; i++) this[i, col] *= c;
        }

        public void AddRow(int row, vect x)
        {
            // Requires the vector's length to match the row length. The values are added, not
            // assigned.
            if (x.dim != col_size) throw new materr(materr.ArgumentErr);
            for (int i = 0; i < col_size; i++) this[row, i] += x[i];
        }
        public void AddCol(int col, vect x)
        {
            if (x.dim != row_size) throw new materr(materr.ArgumentErr);
            for (int i = 0; i < row_size; i++) this[i, col] += x[i];
        }

        public void RowSwap(int i, int j)
        {
            // Both rows are read in full before either is written, so no entry is overwritten
            // before it is copied.
            if (i == j) return;
            vect vi = GetRow(i);
            vect vj = GetRow(j);

            for (int k = 0; k < col_size; k++)
            {
                this[j, k] = vi[k];
                this[i, k] = vj[k];
            }
        }

        public void ColSwap(int i, int j)
        {
            if (i == j) return;
            vect vi = GetColumn(i);
            vect vj = GetColumn(j);

            for (int k = 0; k < row_size; k++)
            {
                this[k, j] = vi[k];
                this[k, i] = vj[k];
            }
        }

        public bool IsZero
        {
            get
            {
                for (int i = 0; i < col_size; i++)
                {
                    for (int j = 0; j < row_size; j++)
                    {
                        // Uses an exact comparison, so tiny rounding residue counts as non-zero.
                        if (this[j, i] != Complex.Zero) return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// 正方行列か判定する。
        /// </summary>
        public bool IsSquare
        {
            get
            {
                if (row_size == col_size) return true;
                else return false;
            }
        }

        /// <summary>
        /// 正方単位行列であるというのを返却します。
        /// </summary>
        public bool IsUnit
        {
            get
            {
                if (IsSquare == false) return false;

                // 対角成分のみ1になっていることをチェック
                for (int col = 0; col < col_size; col++)
                {
                    for (int row = 0; row < row_size; row++)
                    {
                        if (row == col)
                        {
                            // Checks that the diagonal is exactly 1 and every other entry exactly
                            // 0, with no tolerance.
                            if (this[row, col] != 1.0) return false;
                        }
                        // 対角成分以外の成分のチェック
                        else if (this[row, col] != 0.0) return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// 行列の行列式を返却します。
        /// </summary>
        /// <returns></returns>
        public Complex Determinant()
        {
            return Matlib.Determinant(this);
        }

        /// <summary>
        /// 逆行列を返却します。
        /// </summary>
        /// <returns></returns>
        public matrix Inverse()
        {
            return Matlib.Inverse(this);
        }

        public matrix Diagonal()
        {
            // Throws a plain Exception carrying materr's message rather than a materr, so catch
            // (materr) blocks do not see it.
            if (IsSquare == false) throw new Exception(materr.SizeUnmatch);

            matrix d = new matrix(this.row_size, this.col_size, false);
            for (int i = 0; i < this.row_size; i++)
            {
                d[i, i] = this[i, i];
            }

            return d;
        }

        /// <summary>
        /// 正則行列を返却します
        /// </summary>
        public bool IsRegular
        {
            get
            {
                // Regularity is an exact test of the determinant against zero. A NotRegular
                // failure during elimination already yields 0 here.
                if (Matlib.Determinant(this) != 0) return true;
                return false;
            }
        }

        public static matrix UnitMatrix(int rank)
        {
            // The matrix starts zero-valued, and only the diagonal is written.
            matrix r = new matrix(rank, rank, false);
            for (int i = 0; i < rank; i++)
            {
                r[i, i] = 1;
            }
            return r;
        }

        public static void Save(matrix x, string filename, string string_format)
        {
            using StreamWriter writer = new StreamWriter(filename, false);
            // Writes the header line that Load searches for, then one text line per row.
            writer.WriteLine("matrix:");
            for (int row = 0; row < x.row_size; row++)
            {
                for (int col = 0; col < x.col_size; col++)
                {
                    // Each Complex is written as "(re, im)" with the format given and a decimal
                    // point, whatever the culture; a row is these joined by commas.
                    if (col == x.col_size - 1) writer.WriteLine(x[row,col].ToString(string_format, CultureInfo.InvariantCulture));
                    else writer.Write(x[row, col].ToString(string_format, CultureInfo.InvariantCulture) + ",");
                }
            }
            writer.Close();
        }

        /// <summary>
        /// AutoGenerator.matrix.datファイルオブジェクトを読み込む。
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static matrix Load(string filename)
        {
            StreamReader sr = new StreamReader(filename);

            bool headerFound = false;
            List<string[]> rows = new List<string[]>();
            // Lines starting with '#' are skipped anywhere. Every non-comment line before the
            // exact "matrix:" header is ignored.
            while (sr.EndOfStream == false)
            {
                string buffer = sr.ReadLine();
                if (buffer.StartsWith("#") == true) continue;

                if (buffer.Length == "matrix:".Length && buffer.StartsWith("matrix:") == true)
                {
                    headerFound = true;
                    continue;
                }
                if (headerFound == false) continue;

                // Each entry contains its own comma, so the pieces are rejoined in pairs. For
                // example, "(1, 2),(3, 4)" splits into four pieces and rejoins as "(1, 2)" and
                // "(3, 4)". A blank line after the header becomes a row with no entries.
                string[] pieces = buffer.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                string[] entries = new string[pieces.Length / 2];
                for (int i = 0; i < entries.Length; i++)
                {
                    entries[i] = pieces[2 * i] + "," + pieces[2 * i + 1];
                }

                rows.Add(entries);
            }
            sr.Close();

            // The size comes from the number of rows and the first row's entry count. With no
            // header, rows is empty and rows[0] throws.
            matrix ret = new matrix(rows.Count, rows[0].Length, false);
            for (int i = 0; i < ret.row_size; i++)
            {
                for (int j = 0; j < ret.col_size; j++)
                {
                    // Removing the parentheses leaves "re, im". double.Parse allows the leading
                    // space before the imaginary part.
                    string[] coef = rows[i][j].Replace("(", "").Replace(")", "").Split(
                        new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                    // Read with a decimal point, whatever the culture, as Save writes them.
                    double re = double.Parse(coef[0], CultureInfo.InvariantCulture);
                    double im = double.Parse(coef[1], CultureInfo.InvariantCulture);
                    ret[i, j] = new Complex(re, im);
                }
            }

            return ret;
        }

        public static string DebugString(matrix mat, string string_format)
        {
            string ans = "";

            for (int i = 0; i < mat.row_size; i++)
            {
                for (int j = 0; j < mat.col_size; j++)
                {
                    // Uses the current culture, unlike Save, and is meant for display only.
                    ans += mat[i,j].ToString(string_format);

                    if (j == mat.col_size - 1) ans += System.Environment.NewLine;
                    else ans += ",";
                }
            }

            return ans;
        }

        /// <summary>
        /// The first value is 1, followed by the primes in order, 41 values in all.
        /// </summary>
        public static double[] prime = new double[]
        {
            1,2,3,5,7,
            11,13,17,19,23,
            29,31,37,
            41,43,47,53,59,
            61,67,71,
            73,79,
            83,
            89,97,101,
            103,107,
            109,113,
            127,131,137,139,
            149,151,
            157,
            163,
            167,
            173,
        };

        public static matrix DebugPrimeMatrix(int row_size, int col_size)
        {
            matrix m = new matrix(row_size, col_size, false);
            for (int i = 0; i < col_size; i++)
            {
                for (int j = 0; j < row_size; j++)
                {
                    // Fills the matrix column by column from the table, so each column gets
                    // consecutive values. For example, a 2×2 matrix becomes [[1, 3], [2, 5]].
                    // row_size × col_size must not exceed the table's 41 entries.
                    int id = i * row_size + j;
                    m[j, i] = prime[id];
                }
            }

            return m;
        }
    }
}
