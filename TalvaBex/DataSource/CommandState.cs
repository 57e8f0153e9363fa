/*
 * Command lifecycle stages: created, waiting for a response, and finished.
 */
namespace TalvaBex.DataSource
{
    public enum CommandState
    {
        Created,
        WaitingResponse,
        Finished
    }
}
