namespace NuCalc
{
    /// <summary>
    /// Class for Referring the size of a matrix;
    /// </summary>
    public class Size
    {
        /// <summary>
        /// Fields are public and mutable, so a Size shared between matrices changes for all of
        /// them.
        /// </summary>
        public int row_size;
        public int col_size;

        /// <summary>
        /// Constructor for creating size.
        /// </summary>
        /// <param name="RowSize">Number of rows</param>
        /// <param name="ColSize">Number of columns</param>
        public Size(int RowSize, int ColSize)
        {
            this.row_size = RowSize;
            this.col_size = ColSize;
        }

        public static bool operator ==(Size x, Size y)
        {
            // Rows are compared before columns. A null operand throws NullReferenceException, so
            // callers must pass non-null sizes.
            if(x.row_size != y.row_size)
            {
                return false;
            }
            if (x.col_size != y.col_size)
            {
                return false;
            }
            return true;
        }

        public static bool operator !=(Size x, Size y)
        {
            // Defined as the negation of ==, so both operators always agree.
            if (x == y)
            {
                return false;
            }
            return true;
        }

    }
}
