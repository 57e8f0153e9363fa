/*
 * Callback signatures for a command's response with its data, and for its timeout.
 */
namespace TalvaBex.DataSource
{
    public delegate void CommandResponseEventHandler(ACommand sender, object data);
    public delegate void CommandTimeoutEventHandler(ACommand sender);
}
