/*
 * Callback reporting a command, how it ended, and optional extra data.
 */
namespace TalvaBex.DataSource
{
    public delegate void CommmandResultObtainedEventHandler (CommandType command, CommandResultType result, object args = null);
}
