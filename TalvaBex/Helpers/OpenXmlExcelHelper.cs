/*
 * Converts 1-based spreadsheet column numbers to letter names and back.
 */
using System;

namespace TalvaBex.Helpers
{
    public class OpenXmlExcelHelper
    {
        public static string GetCellReference(int columnIndex, int rowIndex)
        {
            return GetColumnName(columnIndex) + rowIndex.ToString();
        }

        /// <summary>
        /// 28: DivRem(27, 26) gives 1 rem 1, letter B; then 1 gives A, so AB.
        /// </summary>
        public static string GetColumnName(int columnIndex)
        {
            string columnName = string.Empty;

            if (columnIndex == 0)
                return columnName;

            columnIndex = Math.DivRem(columnIndex - 1, 26, out int remainder);

            char letter = (char)(remainder + 65);
            columnName = GetColumnName(columnIndex) + letter;
            return columnName;
        }

        /// <summary>
        /// Reads leading letters only: AB12 gives 1, then 1*26+2 = 28.
        /// </summary>
        public static int GetColumnIndex(string reference)
        {
            int number = 0;
            reference = reference.ToUpper();

            for (int i = 0; i < reference.Length && reference[i] >= 'A'; i++)
                number = (number * 26) + (reference[i] - 64);

            return number;
        }
    }
}
