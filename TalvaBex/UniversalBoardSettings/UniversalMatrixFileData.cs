/*
 * Carries one file transfer request for a stream of an analog module: the content type, an
 * operation type that defaults to Read, the payload as an object or as raw bytes, and a transmit
 * buffer size. The other constructors chain to the first one, which zeroes both IDs, nulls both
 * payloads and sets the buffer size to 32. The caller's IDs and data are then applied on top.
 */
using TalvaBex.Enumerations;

namespace TalvaBex.UniversalBoardSettings;

public struct UniversalMatrixFileData
{
    public int AnalogModuleId;

    public int StreamId;

    public DataContentType FileType;

    public DataOperationType OperationType;

    public object FileData;

    public byte[] FileBinaryData;

    public int TransmitBufferSize;

    public UniversalMatrixFileData(DataContentType fileType, DataOperationType operationType = DataOperationType.Read)
    {
        this.FileType = fileType;
        this.AnalogModuleId = 0;
        this.StreamId = 0;
        this.OperationType = operationType;
        this.FileData = null;
        this.FileBinaryData = null;
        // Because this is a struct, default(UniversalMatrixFileData) skips this constructor and
        // leaves TransmitBufferSize at 0.
        this.TransmitBufferSize = 32;
    }

    public UniversalMatrixFileData(DataContentType fileType, int analogModuleId, int streamId, DataOperationType operationType = DataOperationType.Read) : 
        this(fileType, operationType)
    {
        this.AnalogModuleId = analogModuleId;
        this.StreamId = streamId;
    }

    public UniversalMatrixFileData(DataContentType fileType, int analogModuleId, int streamId, object fileData, DataOperationType operationType = DataOperationType.Read) :
        this(fileType, operationType)
    {
        this.AnalogModuleId = analogModuleId;
        this.StreamId = streamId;
        this.FileData = fileData;
    }
}
