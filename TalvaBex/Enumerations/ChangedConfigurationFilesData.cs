using System;

namespace TalvaBex.Enumerations
{
    /// <summary>
    /// Changed configuration files data flags 
    /// </summary>
    [Flags]
    public enum ChangedConfigurationFilesData
    {
        /// <summary>
        /// Bit flags to be combined. There is no member for value 1.
        /// </summary>
        None = 0,
        FrameProcessingSettings = 2,
        CalibrationTable = 4,
        OtherStreamSettings = 8,
        BoardConfiguration = 16

    }
}
