/*
 * Numbered command codes. Members carry explicit numbers, not positional ones, so the order of
 * lines does not matter but changing a number changes the code.
 */
namespace TalvaBex.DataSource
{
    public enum CommandType
    {
        None = 0,
        Start = 1,
        Stop = 2,
        DataSample = 4,
        /// <summary>
        /// CanStart (3) is declared after DataSample (4). The codes 22, 24–27, 30–48 and 58–63 have
        /// no member, so casting one of these numbers gives an unnamed value.
        /// </summary>
        CanStart = 3,
        CanStop = 5,
        ReadCanId = 6,
        WriteCanId = 7,
        WriteDeviceSettings = 8,
        ReadDeviceSettings = 9,
        ReadFirmwareVersion = 10,
        StartWithoutParameters = 11,
        ResetJsonSettings = 12,
        WriteJsonSettings = 13,
        ApplyJsonSettings = 14,
        GetJsonConfigurationName = 15,
        WriteWiFiSettings = 16,
        ReadWiFiSettings = 17,
        WriteFilterSettings = 18,
        ReadFilterSettings = 19,
        ResetCalibrationTable = 20,
        WriteCalibrationTable = 21,
        ReadCalibrationTable = 23,
        WriteCalibrationStatus = 28,
        ReadCalibrationStatus = 29,
        UniversalMatrixWriteGlobalConfiguration = 49,
        UniversalMatrixReadGlobalConfiguration = 50,
        UniversalMatrixStartSessionCommand = 51,
        UniversalMatrixDataSampleCommand = 52,
        UniversalMatrixStopSessionCommand = 53,
        UniversalMatrixWriteFileCommand = 54,
        UniversalMatrixReadFileCommand = 55,
        UniversalMatrixDeleteFileCommand = 56,
        UniversalMatrixBoardPingCommand = 57,
        UniversalMatrixWaitCommand = 64,
        UniversalMatrixInfoMessageCommand = 65
    }
}
