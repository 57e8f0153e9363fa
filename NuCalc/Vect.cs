/*
 * A fixed-length vector of complex numbers that can be built empty by dimension, copied from
 * another vector, or taken from a one-column matrix. It offers the Euclidean norm, an inner
 * product that conjugates its argument, scaling and division by a scalar, subtraction, and an
 * explicit conversion back to a matrix. Each operator builds and returns a new vect, so its
 * operands keep their values. Size mismatches in the constructor, inner and subtraction raise
 * materr with SizeUnmatch.
 */
using System;
using System.Numerics;

namespace NuCalc
{
    /// <summary>
    /// ベクトルクラス。行列は列をこのベクトルとして保持する。
    /// </summary>
    [Serializable]
    public class vect
    {
        /// <summary>
        /// The array's length is the vector's dimension; only the constructors assign the array, so
        /// the dimension is fixed.
        /// </summary>
        private Complex[] elem;

        public vect(int Dim)
        {
            // New entries start as Complex.Zero.
            elem = new Complex[Dim];
        }

        public vect(vect v)
        {
            // Cloning gives the copy its own array, so later writes to either vector do not reach
            // the other.
            elem = (Complex[])v.elem.Clone();
        }

        /// <summary>
        /// 1列の行列から作る。
        /// </summary>
        public vect(matrix mat)
        {
            // Only a single column is accepted, and its row count becomes the dimension.
            if (mat.col_size != 1) throw new materr(materr.SizeUnmatch);
            elem = new Complex[mat.row_size];
            for (int i = 0; i < elem.Length; i++) elem[i] = mat[i, 0];
        }

        public int dim
        {
            get { return elem.Length; }
        }

        public Complex this[int i]
        {
            get { return elem[i]; }
            set { elem[i] = value; }
        }

        /// <summary>
        /// ユークリッドノルム
        /// </summary>
        public double norm
        {
            get
            {
                double s = 0;
                // Sums the squared moduli, e.g. (3, 4i) gives 9 + 16 = 25 and a norm of 5.
                for (int i = 0; i < elem.Length; i++) s += Math.Pow(Complex.Abs(elem[i]), 2);
                return Math.Sqrt(s);
            }
        }

        /// <summary>
        /// 内積 Σ this[i]·conj(v[i])
        /// </summary>
        public Complex inner(vect v)
        {
            if (v.dim != dim) throw new materr(materr.SizeUnmatch);
            Complex s = Complex.Zero;
            // Conjugating v's entry makes x.inner(x) real and equal to the squared norm, e.g.
            // (1+i)(1−i) = 2.
            for (int i = 0; i < elem.Length; i++) s += elem[i] * Complex.Conjugate(v.elem[i]);
            return s;
        }

        public static vect operator *(Complex a, vect v)
        {
            vect r = new vect(v.dim);
            for (int i = 0; i < r.dim; i++) r.elem[i] = a * v.elem[i];
            return r;
        }

        public static vect operator /(vect v, Complex a)
        {
            vect r = new vect(v.dim);
            for (int i = 0; i < r.dim; i++) r.elem[i] = v.elem[i] / a;
            return r;
        }

        public static vect operator /(vect v, double a)
        {
            // The real divisor is promoted to a complex number and handled by the complex
            // overload.
            return v / new Complex(a, 0);
        }

        public static vect operator -(vect x, vect y)
        {
            if (x.dim != y.dim) throw new materr(materr.SizeUnmatch);
            vect r = new vect(x.dim);
            for (int i = 0; i < r.dim; i++) r.elem[i] = x.elem[i] - y.elem[i];
            return r;
        }

        public static explicit operator matrix(vect v)
        {
            return new matrix(v);
        }
    }
}
