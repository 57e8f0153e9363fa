using TalvaBex.Settings;
using TalvaBex.Enumerations;
using TalvaBex.DeviceSession;

namespace TalvaBex.Models;

/// <summary>
/// Database-friendly version of <see cref="TalvaBex.DeviceSession.SessionInfo"/>
/// </summary>
public class SessionInfoModel
{
    /// <summary>
    /// Database primary key.
    /// </summary>
    public int Id { get; set; }
    /// <summary>
    /// Id of the analog module that produced these measurements.
    /// </summary>
    public int AnalogModuleId { get; set; }
    /// <summary>
    /// Id of this session. To separate simultaneous recordings.
    /// </summary>
    public int StreamId { get; set; }
    /// <summary>
    /// Type of hardware that was used to make measurements in this session.
    /// </summary>
    public HardwareType ReceivedHardwareType { get; set; }
    /// <summary>
    /// Type of the filter that was used in this session.
    /// </summary>
    public FilterType FilterType { get; set; }
    /// <summary>
    /// Date and time of when did this session start.
    /// </summary>
    public DateTime StartTime { get; set; }
    /// <summary>
    /// Date and time of when did this session end.
    /// </summary>
    public DateTime StopTime { get; set; }
    /// <summary>
    /// Id of last received package.
    /// </summary>
    public int LastPackageId { get; set; }
    /// <summary>
    /// Timestamp of last received package.
    /// </summary>
    public double LastPackageTimestampMilliseconds { get; set; }
    /// <summary>
    /// Measruement frequency with data losses.
    /// </summary>
    public double SessionFrequencyWithDataLosses { get; set; }
    /// <summary>
    /// Measurement frequency.
    /// </summary>
    public double SessionFrequency { get; set; }
    /// <summary>
    /// How much samples were humanly sensed.
    /// </summary>
    public int ReceivedSamplesNumber { get; set; }
    /// <summary>
    /// How much samples were lost during this session.
    /// </summary>
    public int LostSamplesNumber { get; set; }
    /// <summary>
    /// Amount to shift X coordinates of the sensor in Matrix branding.
    /// </summary>
    public int ShiftX { get; set; }
    /// <summary>
    /// Amount to shift Y coordinates of the sensor in Matrix branding.
    /// </summary>
    public int ShiftY { get; set; }
    /// <summary>
    /// Number of sensors in width.
    /// </summary>
    public int MatrixWidth { get; set; }
    /// <summary>
    /// Number of sensors in height.
    /// </summary>
    public int MatrixHeight { get; set; }
    /// <summary>
    /// Predefined frequency of measurment (The cycle speed of firmware settled to hardware).
    /// </summary>
    public float SettingsFrequency { get; set; }
    /// <summary>
    /// Predefined number of samples to be taken to calculate an average for one data frame.
    /// </summary>
    public int SettingsNumberOfSamples { get; set; }
    /// <summary>
    /// UTC in secconds.
    /// </summary>
    public DateTime UnixTime { get; set; }
    /// <summary>
    /// Version of firmware that was used to made this measurements.
    /// </summary>
    public string FirmwareVersion { get; set; }
    /// <summary>
    /// Version of GUI that was used to make this measruements.
    /// </summary>
    public string GUIVersion { get; set; }
    /// <summary>
    /// How much bits do not reflect any kind of human activity.
    /// </summary>
    public int UnsensibleBits { get; set; }
    /// <summary>
    /// Some additional information about this session.
    /// </summary>
    public string Commentary { get; set; }
    /// <summary>
    /// Positive reference voltage of the analog module.
    /// DC voltage.
    /// </summary>
    public float ReferenceVoltage { get; set; }
    /// <summary>
    /// Resolution of the analog module (Number of bits).
    /// </summary>
    public int AdcResolutionBits { get; set; }
    /// <summary>
    /// Describes how the value of ADC measruement is represented.
    /// <see cref="AdcValuesSignType"/>.
    /// </summary>
    public AdcValuesSignType AdcValuesSign { get; set; }
    /// <summary>
    /// If true, means that <see cref="TalvaBex.Processing.MatrixHandlerBase"/>
    /// will work as even if it gets data from 2020 hardware.
    /// </summary>
    public bool DisablePcSideFrameProcessing { get; set; }
    /// <summary>
    /// Used only when handling sessions from 2020 hardware.
    /// <see cref="DisablePcSideFrameProcessing"/>
    /// </summary>
    public bool DisableBoardSideFrameProcessing { get; set; }
    /// <summary>
    /// Settings that were used when handling and filtering measurement frames on the pc side.
    /// Can be set to null if <see cref="DisablePcSideFrameProcessing"/> is true.
    /// </summary>
    public FrameConfiguration FrameConfig { get; set; }
    /// <summary>
    /// Name of the frame configuration used to filter/handle measurements.
    /// </summary>
    public string FrameConfigurationName
    {
        // Checked in this order: the disable flag takes priority over a missing configuration, so
        // FrameConfig is ignored when disabled.
        get => DisablePcSideFrameProcessing ? "No PC side frame processing has been used" :
               FrameConfig == null ? "PC side frame processing not used" :
               FrameConfig.Name;
    }
    /// <summary>
    /// Any kind of additional information.
    /// Could be set to null.
    /// </summary>
    public object ExtraData { get; set; }

    /// <summary>
    /// Computed values StopTime, LostSamplesNumber, SessionFrequency and
    /// SessionFrequencyWithDataLosses are not copied to the runtime object, so they take the
    /// SessionInfo defaults there; Id is dropped too.
    /// </summary>
    public static explicit operator SessionInfo(SessionInfoModel sessionInfoModel)
    {
        return new SessionInfo
        {
            AnalogModuleId = sessionInfoModel.AnalogModuleId,
            StreamId = sessionInfoModel.StreamId,
            ReceivedHardwareType = sessionInfoModel.ReceivedHardwareType,
            StartTime = sessionInfoModel.StartTime,
            LastPackageTimestampMilliseconds = sessionInfoModel.LastPackageTimestampMilliseconds,
            LastPackageId = sessionInfoModel.LastPackageId,
            ReceivedSamplesNumber = sessionInfoModel.ReceivedSamplesNumber,
            ShiftX = sessionInfoModel.ShiftX,
            ShiftY = sessionInfoModel.ShiftY,
            MatrixWidth = sessionInfoModel.MatrixWidth,
            MatrixHeight = sessionInfoModel.MatrixHeight,
            SettingsFrequency = sessionInfoModel.SettingsFrequency,
            NumberOfSamples = sessionInfoModel.SettingsNumberOfSamples,
            UnixTime = sessionInfoModel.UnixTime,
            ReferenceVoltage = sessionInfoModel.ReferenceVoltage,
            AdcResolutionBits = sessionInfoModel.AdcResolutionBits,
            AdcValuesSign = sessionInfoModel.AdcValuesSign,
            FilterType = sessionInfoModel.FilterType,
            DisablePcSideFrameProcessing = sessionInfoModel.DisablePcSideFrameProcessing,
            DisableBoardSideFrameProcessing = sessionInfoModel.DisableBoardSideFrameProcessing,
            FrameConfig = sessionInfoModel.FrameConfig,
            ExtraData = sessionInfoModel.ExtraData,
            FirmwareVersion = sessionInfoModel.FirmwareVersion,
            GUIVersion = sessionInfoModel.GUIVersion,
            UnsensibleBits = sessionInfoModel.UnsensibleBits,
            Commentary = sessionInfoModel.Commentary
        };
    }

    /// <summary>
    /// Id stays 0, so the database assigns the key when this record is inserted as new.
    /// </summary>
    public static explicit operator SessionInfoModel(SessionInfo sessionInfo)
    {
        return new SessionInfoModel
        {
            AnalogModuleId = sessionInfo.AnalogModuleId,
            StreamId = sessionInfo.StreamId,
            ReceivedHardwareType = sessionInfo.ReceivedHardwareType,
            StartTime = new DateTime(sessionInfo.StartTime.Ticks),
            StopTime = new DateTime(sessionInfo.StopTime.Ticks),
            LastPackageTimestampMilliseconds = sessionInfo.LastPackageTimestampMilliseconds,
            LastPackageId = sessionInfo.LastPackageId,
            LostSamplesNumber = sessionInfo.LostSamplesNumber,
            ReceivedSamplesNumber = sessionInfo.ReceivedSamplesNumber,
            SessionFrequency = sessionInfo.SessionFrequency,
            SessionFrequencyWithDataLosses = sessionInfo.SessionFrequencyWithDataLosses,
            ShiftX = sessionInfo.ShiftX,
            ShiftY = sessionInfo.ShiftY,
            MatrixWidth = sessionInfo.MatrixWidth,
            MatrixHeight = sessionInfo.MatrixHeight,
            SettingsFrequency = sessionInfo.SettingsFrequency,
            SettingsNumberOfSamples = sessionInfo.NumberOfSamples,
            UnixTime = sessionInfo.UnixTime,
            FilterType = sessionInfo.FilterType,
            ReferenceVoltage = sessionInfo.ReferenceVoltage,
            AdcResolutionBits = sessionInfo.AdcResolutionBits,
            AdcValuesSign = sessionInfo.AdcValuesSign,
            DisablePcSideFrameProcessing = sessionInfo.DisablePcSideFrameProcessing,
            DisableBoardSideFrameProcessing = sessionInfo.DisableBoardSideFrameProcessing,
            FrameConfig = sessionInfo.FrameConfig,
            ExtraData = sessionInfo.ExtraData,
            FirmwareVersion = sessionInfo.FirmwareVersion,
            GUIVersion = sessionInfo.GUIVersion,
            UnsensibleBits = sessionInfo.UnsensibleBits,
            Commentary = sessionInfo.Commentary
        };
    }
}
