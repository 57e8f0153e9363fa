/*
 * Normalizes raw ADC readings to unsigned values of a fixed bit width. Unsigned readings are only
 * masked to the low Bits bits. For any other sign type, the top bit is flipped before masking,
 * which moves two's-complement values into offset order. For example, with 12 bits, 0x800 becomes
 * 0 and 0xFFF becomes 0x7FF.
 */
using TalvaBex.Enumerations;
using System;

namespace TalvaBex.FrameDataProcessing
{
    public class ADConverter
    {
        public uint MaxValue { get; }
        public int Bits { get; }
        public AdcValuesSignType AdcValuesType { get; } = AdcValuesSignType.Unsigned;

        public ADConverter(int bits, AdcValuesSignType adcValuesSignType = AdcValuesSignType.Unsigned)
        {
            Bits = bits;
            AdcValuesType = adcValuesSignType;
            // Example: 12 bits gives 4096, so MaxValue is 4095.
            var v = 1UL << bits;
            MaxValue = (uint)(v - 1);
        }

        public uint Convert(uint adcValue)
        {
            ulong v;
            if (AdcValuesType == AdcValuesSignType.Unsigned)
                v = adcValue & MaxValue;
            else
            {
                // Flipping the sign bit moves the most negative reading to 0 and zero to
                // mid-scale.
                v = (adcValue ^ (1ul << (Bits - 1)));
                v &= MaxValue;
            }
            return (uint)v;
        }

        /// <summary>
        /// Same mapping, but the result is cast to ushort, so only the low 16 bits survive.
        /// </summary>
        public ushort Convert(ushort adcValue)
        {
            long v;
            if (AdcValuesType == AdcValuesSignType.Unsigned)
                v = adcValue & MaxValue;
            else
            {
                v = (adcValue ^ (1 << (Bits - 1)));
                v &= MaxValue;
            }
            return (ushort)v;
        }
    }
}
