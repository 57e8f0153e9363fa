/*
 * Callback with a source event type and a message flag, which defaults to false.
 */
using TalvaBex.Enumerations;

namespace TalvaBex.DataSource
{
    public delegate void SourceConnectionFinishedEventHandler(SourceEventType type, bool showMessage = false);
}
