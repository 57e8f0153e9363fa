/*
 * Declares a static extension method on System.Numerics.Complex values.
 */
namespace NuCalc
{
    public static class ComplexEx
    {
        /// <summary>
        /// Complex's own ToString(string) wins over this for c.ToString(s) calls.
        /// </summary>
        public static string ToString(this System.Numerics.Complex c, string str)
        {
            return "hoge";
        }
    }
}
