/*
 * Marks ADC values as Unsigned (0) or Signed (1).
 */
namespace TalvaBex.Enumerations
{
    public enum AdcValuesSignType
    {
        Unsigned = 0,
        Signed = 1,
    }
}
