namespace TalvaBex.Models;

/// <summary>
/// Database-friendly version of <see cref="TalvaBex.DeviceSession.MatrixState"/>.
/// </summary>
public class MatrixStateModel
{
    /// <summary>
    /// Database primary key.
    /// </summary>
    public int Id { get; set; }
    /// <summary>
    /// Serialized and compressed array of one dimensional arrays of <see cref="uint"/>.
    /// How to serialize and compress:
    /// json = JsonConvert.SerializeObject(RawData)
    /// str = Encoding.UTF8.GetString(json)
    /// bytes = CompressHelper.CompressData(str)
    /// </summary>
    public byte[] Data { get; set; }
}
