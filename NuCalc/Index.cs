using System;

namespace NuCalc
{
    /// <summary>
    /// Class for an index of a matrix or a vector.
    /// </summary>
    public struct Index
    {
        /// <summary>
        /// As a struct, default(Index) is row 0, col 0, and assignment copies both fields.
        /// </summary>
        public int row;
        public int col;

        /// <summary>
        /// Constructor for creating an index.
        /// </summary>
        /// <param name="Row">Row index</param>
        /// <param name="Column">Column index</param>
        public Index(int Row, int Column)
        {
            this.row = Row;
            this.col = Column;
        }
    }
}
