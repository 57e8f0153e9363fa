/// @file
/// @defgroup DataStorage
/// @ingroup DisplayModule
/// @brief Save data to log/file/database/etc.
/// @details @copydetails TalvaBex.DataStorage
/// @{
/// @}


namespace TalvaBex.DeviceSession
{
    using Enumerations;
    using System;
    using System.Linq;
    using System.Text;
    using TalvaBex.Settings;
    using TalvaBex.Calibration;

    /// <summary>
    /// RF exchange session.
    /// Stores parameters related to the session as well as to the data exchanged over RF (TalvaBex.SessionResults)
    /// See attributes (properties) description for more details.
    /// @ingroup DataStorage
    /// </summary>
    public class SessionInfo
    {
        /// <summary>
        /// AnalogModuleId and StreamId keep -1 until assigned, and ToString treats -1 in either as
        /// an uninitialized session.
        /// </summary>
        public SessionInfo()
        {
        }

        /// <summary>
        /// Represents Analog Module ID
        /// </summary>
        public int AnalogModuleId { get; set; } = -1;

        /// <summary>
        /// Represents Analog Module Stream ID
        /// </summary>
        public int StreamId { get; set; } = -1;

        /// <summary>
        /// Hardware type received from analogue module and stream
        /// </summary>
        public HardwareType ReceivedHardwareType { get; set; }

        /// <summary>
        /// true if sampling was success
        /// </summary>
        public bool StartResult { get; set; }

        /// <summary>
        /// Stores the return value if some error occurred while starting sampling.
        /// If no error occured -1.
        /// </summary>
        public int StartResultCode { get; set; }

        /// <summary>
        /// Some additional values. Should be the same as in RFBoardSettings.
        /// Can be used to sign session.
        /// @{
        /// </summary>
        public int ShiftX { get; set; }
        public int ShiftY { get; set; }
        public int MatrixWidth { get; set; }
        public int MatrixHeight { get; set; }
        public int NumberOfSamples { get; set; }
        public float SettingsFrequency { get; set; }
        /// <summary>
        /// ToString prints this as "CAN Timestamp" only for PassiveMatrix and only when it is later
        /// than 1970-01-01, so the default value is never printed.
        /// </summary>
        public DateTime UnixTime { get; set; }
        /// @}

        private DateTime startTime = new DateTime(1970, 1, 1);

        /// <summary>
        /// Start of the session in DateTime. Accuracy of 1 millisecond.
        /// Stop is calculated by summing with LastPackageTimestampMilliseconds.
        /// </summary>
        public DateTime StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }

        /// <summary>
        /// Stop time of the session in DateTime. Accuracy of 1 millisecond.
        /// Calculated by summing StartTime with LastPackageTimestampMilliseconds.
        /// Read-only.
        /// </summary>
        public DateTime StopTime
        {
            // Example: StartTime 12:00:00.000 and LastPackageTimestampMilliseconds 1500 give
            // 12:00:01.500. With no packages the stop time equals StartTime, which defaults to
            // 1970-01-01.
            get { return this.startTime.AddMilliseconds(LastPackageTimestampMilliseconds); }
        }

        /// <summary>
        /// Timestamp since session start of last data package received.
        /// Measured in milliseconds. Accuracy at least 1ms.
        /// Used for calculating session time and session frequency.
        /// For more accurate measurements precise sampling rate was used.
        /// Previously calculated using LastPackageId.
        /// @see LastPackageId
        /// </summary>
        public double LastPackageTimestampMilliseconds { get; set; }

        /// <summary>
        /// Not to be used for session frequency calculation.
        /// Id of the last received data package.
        /// Should be augmented on communication error.
        /// In combination with ReceivedSamplesNumber helps to determine lost samples number.
        /// @see ReceivedSamplesNumber
        /// </summary>
        public int LastPackageId { get; set; }

        /// <summary>
        /// Number of data packages received.
        /// In particular doesn't include first -1 package used for communications start indication.
        /// Should not be augmented on communication error.
        /// In combination with LastPackageId helps to determine lost samples number.
        /// @see LastPackageId
        /// </summary>
        public int ReceivedSamplesNumber { get; set; }

        /// <summary>
        /// Calculated number of lost samples using LastPackageId and ReceivedSamplesNumber.
        /// Actual values depend on data handling and communication error handling.
        /// </summary>
        public int LostSamplesNumber
        {
            get
            {
                // Package ids count from 0, so LastPackageId 99 means 100 expected samples. With
                // 95 received, 5 are lost.
                int lost = LastPackageId + 1 - ReceivedSamplesNumber;
                // The count is clamped at 0 because ReceivedSamplesNumber can exceed LastPackageId
                // + 1.
                if (lost < 0)
                {
                    lost = 0;
                }
                return lost;
            }
        }

        /// <summary>
        /// Uses LastPackageTimestampMilliseconds.
        /// Positive finite for 2 or more data packages received.
        /// Positive infinity for 1 package.
        /// NaN for no packages received.
        /// </summary>
        public double SessionFrequency
        {
            get
            {
                double freq = double.NaN;
                // Returns NaN whenever the timestamp is exactly 0, which also avoids dividing by
                // zero.
                if (LastPackageTimestampMilliseconds != 0)
                {
                    // Example: LastPackageId 99 over 2000 ms gives 100 / 2000 * 1000 = 50 Hz. Lost
                    // packages still count here, because the id is used.
                    freq = (LastPackageId + 1) / LastPackageTimestampMilliseconds * 1000;
                }
                return freq;
            }
        }

        /// <summary>
        /// Uses ReceivedSamplesNumber and LastPackageTimestampMilliseconds.
        /// Positive finite for 2 or more package received.
        /// Positive infinity for 1 package.
        /// NaN for no packages received.
        /// </summary>
        public double SessionFrequencyWithDataLosses
        {
            get
            {
                double freq = double.NaN;
                if (LastPackageTimestampMilliseconds != 0)
                {
                    // Counts only packages that arrived. Example: 95 received over 2000 ms gives
                    // 47.5 Hz, against 50 Hz from SessionFrequency.
                    freq = ReceivedSamplesNumber / LastPackageTimestampMilliseconds * 1000;
                }
                return freq;
            }
        }

        /// <summary>
        /// Some additional values. Should be the same as in RFBoardSettings.
        /// Can be used to sign session.
        /// @{
        /// </summary>
        public int AdcResolutionBits { get; set; }
        public AdcValuesSignType AdcValuesSign { get; set; }
        public float ReferenceVoltage { get; set; }
        public string FirmwareVersion { get; set; }
        public HardwareVersionType HardwareVersion { get; set; }
        public FilterType FilterType { get; set; }
        public object ExtraData { get; set; }
        public string GUIVersion { get; set; }
        public int UnsensibleBits { get; set; }
        public string Commentary { get; set; }
        public bool DisablePcSideFrameProcessing { get; set; }
        public bool DisableBoardSideFrameProcessing { get; set; }
        /// <summary>
        /// Must be set whenever DisablePcSideFrameProcessing is false, because ToString reads its
        /// Name in that case.
        /// </summary>
        public FrameConfiguration FrameConfig { get; set; }
        public CalibrationStatesCollection CalibrationData { get; set; }
        /// @}


        /// <summary>
        /// Used for debug purposes. Returns formatted info.
        /// </summary>
        public override string ToString()
        {
            const string maskTime = "yyyy-MM-dd HH:mm:ss";

            // Epoch reference used only to decide whether UnixTime was set.
            DateTime start = new DateTime(1970,1,1);
            HardwareType type = this.ReceivedHardwareType;

            var str = new StringBuilder("SESSION" + Environment.NewLine);
            // Stops before any timing or settings lines when either id is still at its -1 default.
            if (AnalogModuleId == -1 || StreamId == -1)
            {
                str.AppendLine("Session wasn't initialized or some error occured");
                return str.ToString();
            }

            if (type != this.ReceivedHardwareType)
            {
                str.AppendLine("Software hardware type isn't corresponding to received hardware type");
                return str.ToString();
            }

            str.AppendLine($"Start Time:\t\t{StartTime.ToString(maskTime)}");
            str.AppendLine($"Stop Time:\t\t{StopTime.ToString(maskTime)}");
            // Milliseconds shown as seconds with two decimals, for example 2000 gives 2.00.
            str.AppendLine($"Session Time:\t\t{LastPackageTimestampMilliseconds/1000:F2} seconds");
            str.AppendLine($"Received Samples:\t{ReceivedSamplesNumber}");
            str.AppendLine($"Lost Samples:\t\t{LostSamplesNumber}");
            // A frequency of NaN prints as NaN, not as a number.
            str.AppendLine($"Session Frequency:\t{SessionFrequency:F2} Hz");
            str.AppendLine($"Data framerate:\t\t{SessionFrequencyWithDataLosses:F2} Hz");
            str.AppendLine($"Data resolution bits:\t{AdcResolutionBits}");

            str.AppendLine($"{Environment.NewLine}");

            str.AppendLine("SESSION SETTINGS");
            str.AppendLine($"Hardware type:\t\t{type}");
            if (DisablePcSideFrameProcessing)
            {
                str.AppendLine("Frame processing disabled on PC side");
            }
            else
            {
                str.AppendLine($"PC side frame configuration: {FrameConfig.Name}");
            }
            str.AppendLine($"Frame width:\t\t{this.MatrixWidth}");
            str.AppendLine($"Frame height:\t\t{this.MatrixHeight}");
            // A settings frequency of 0 is printed as unlimited, not as 0 Hz.
            if (this.SettingsFrequency != 0)
            {
                str.AppendLine($"Frequency:\t\t{this.SettingsFrequency} Hz");
            }
            else
            {
                str.AppendLine($"Frequency:\t\tunlimited");
            }
            str.AppendLine($"Reference Voltage:\t{ReferenceVoltage:F2} V");
            // As with the frequency, 0 samples means unlimited.
            if (this.NumberOfSamples != 0)
            {
                str.AppendLine($"Number of Samples:\t{this.NumberOfSamples}");
            }
            else
            {
                str.AppendLine($"Number of Samples:\tunlimited");
            }

            if (type == HardwareType.PassiveMatrix)
            {
                if (UnixTime > start)
                {
                    str.AppendLine($"CAN Timestamp:\t\t{UnixTime.ToString(maskTime)}");
                }
            }

            str.AppendLine($"{Environment.NewLine}");

            str.AppendLine($"Firmware version:\t{FirmwareVersion}");
            str.AppendLine($"GUI version:\t\t{GUIVersion}");
            str.AppendLine($"Unsensible Bits:\t{UnsensibleBits}");
            if (!string.IsNullOrEmpty(Commentary))
            {
                // Continuation lines of a multi-line comment get tabs so they line up under the
                // first line. Only "\r\n" breaks are indented.
                str.AppendLine($"Commentary:\t{(Commentary ?? "").Replace("\r\n", "\r\n\t\t\t\t")}");
            }
            str.AppendLine($"Used filter:\t\t{FilterType}");

            str.AppendLine($"{Environment.NewLine}");

            str.AppendLine("ADDITIONAL PARAMETERS");
            if (type == HardwareType.DevKit || type == HardwareType.PassiveMatrix)
            {
                // The extra data line is printed only when ExtraData actually holds a
                // PassiveMatrixSessionExtraData. Other object types print nothing.
                if (ExtraData is PassiveMatrixSessionExtraData data)
                {
                    str.AppendLine($"Switch-read Delay:\t{data.ADCDelay} us");
                }
            }
            else if (type == HardwareType.UniversalMatrix)
            {
                str.AppendLine("See other board settings in external saved files.");
            }

            return str.ToString();
        }
    }
}
