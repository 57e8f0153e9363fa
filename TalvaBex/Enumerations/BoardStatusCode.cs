/*
 * Board status values numbered 0, 1 and 2 in declaration order.
 */
namespace TalvaBex.Enumerations
{
    public enum BoardStatusCode
    {
        BoardReady,
        BoardError,
        BoardInit
    }
}
