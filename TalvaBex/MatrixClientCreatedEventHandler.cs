/*
 * Callback signatures for matrix client events: a stored matrix JSON name, a firmware version, a
 * created client, a titled message with output level, and a received board configuration.
 */
using TalvaBex;

namespace TalvaBex
{
    public delegate void StoredMatrixJsonNameReceivedEventHandler(string matrixName);
    public delegate void FirmwareVersionReceivedEventHandler(string firmwareVersion);
    public delegate void MatrixClientCreatedEventHandler(MatrixClient client);
    public delegate void MatrixClientMessageEventHandler(string message, string title, Enumerations.MessageOutputLevel messagesOutput);
    public delegate void UniversalMatrixBoardSettingsReceivedEventHandler(UniversalBoardSettings.UniversalBoardConfiguration boardConfiguration);
}
