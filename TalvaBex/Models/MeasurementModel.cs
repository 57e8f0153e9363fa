namespace TalvaBex.Models;

/// <summary>
/// Database-friendly version of <see cref="TalvaBex.DeviceSession.Measurement"/>
/// </summary>
public class MeasurementModel
{
    /// <summary>
    /// Database primary key.
    /// </summary>
    public int Id { get; set; }
    /// <summary>
    /// Foregin key to <see cref="SessionInfoModel.Id"/>.
    /// Id of the analog module that produced this measurement.
    /// </summary>
    public int AnalogModuleId { get; set; }
    /// <summary>
    /// Foregin key to <see cref="SessionInfoModel.Id"/>.
    /// Id of the session to indetify where to draw measurement.
    /// </summary>
    public int StreamId { get; set; }
    /// <summary>
    /// Timestamp of this measurement.
    /// </summary>
    public double TimestampMiliseconds { get; set; }
    /// <summary>
    /// Id of the measurement.
    /// If set to -1 then it means that packages between
    /// this and last known package were destroyed and interpolated package was created.
    /// </summary>
    public int MeasurementId { get; set; }
    /// <summary>
    /// Id of the frame.
    /// 2 bytes on the Matrix firmware side (max value 65535)
    /// 4 bytes on the GUI side, to not spin around at 65535
    /// </summary>
    public int UnixTime { get; set; }
    /// <summary>
    /// Foregin key to <see cref="MatrixStateModel.Id"/>.
    /// Measurements in this measurement.
    /// </summary>
    public int MatrixStateId { get; set; }
}
