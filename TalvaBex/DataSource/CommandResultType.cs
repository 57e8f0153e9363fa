/*
 * Tells whether a command ended with a response or a timeout.
 */
namespace TalvaBex.DataSource
{
    public enum CommandResultType
    {
        Response,
        Timeout
    }
}
