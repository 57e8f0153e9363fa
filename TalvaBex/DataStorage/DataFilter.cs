/*
 * Compares two uint arrays element by element and treats them as equal when every pair differs by
 * no more than a tolerance set by a count of ignored low bits.
 */
using System;

namespace TalvaBex.DataStorage
{
    public class DataFilter
    {
        private int UnsensibleBits { get; set; }
        private uint Mask { get; set; }

        public DataFilter(int unsensibleBits)
        {
            UnsensibleBits = unsensibleBits;
            if (UnsensibleBits > 0)
            {
                Mask = 1;
                // The tolerance is one bit at the top of the ignored range, so 3 bits gives Mask =
                // 1 << 2 = 4; zero or a negative count leaves Mask at 0, so only exact matches
                // pass.
                Mask <<= unsensibleBits - 1;
            }
        }

        public bool Equal(uint[] array1, uint[] array2)
        {
            // Even two null arrays compare as unequal.
            if (array1 == null || array2 == null)
                return false;
            if (array1.Length != array2.Length)
                return false;

            for (int i = 0; i < array1.Length; i++)
            {
                // Widening to long keeps the difference signed; in uint, 2 - 5 would wrap to a
                // huge value and fail every comparison.
                if (Math.Abs((long)array1[i] - array2[i]) > Mask)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
