using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

/// @file
/// @defgroup DataStorage
/// @ingroup DisplayModule
/// @brief Save data to log/file/database/etc.
/// @details @copydetails TalvaBex.DataStorage
/// @{
/// @}


namespace TalvaBex.DeviceSession
{
    using DataStorage;
    using Enumerations;
    using Messages;
    using CommunityToolkit.Mvvm.Messaging;
    using TalvaBex.Settings;
    using TalvaBex.UniversalBoardSettings;
    using System;

    /// <summary>
    /// Class for storing RF exchange session information.
    /// Stores parameters related to the session as well as to the data exchanged over RF (TalvaBex.SessionResults)
    /// @ingroup DataStorage
    /// </summary>
    public class GeneralSessionsInfo
    {
        /// <summary>
        /// Contains firmware version of analog module
        /// </summary>
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// Represent GUI version in which data was received
        /// </summary>
        public string GUIVersion { get; set; }

        /// <summary>
        /// Hardware type
        /// </summary>
        public HardwareType SelectedHardwareType { get; set; }

        /// <summary>
        /// Temp data storage for Universal Matrix
        /// </summary>
        public List<UniversalMatrixFileData> ExtraData { get; set; }

        /// <summary>
        /// Some session information
        /// </summary>
        public string DatabaseWriterVersion { get; set; }

        /// <summary>
        /// Some session information
        /// </summary>
        public string CsvFileWriterVersion { get; set; }

        /// <summary>
        /// Local time when this object is built. It is not updated later unless the setter is
        /// called.
        /// </summary>
        public DateTime FileDate { get; set; }

        /// <summary>
        /// Constructor. Sets the file date to the current time and initializes an empty extra data list.
        /// </summary>
        public GeneralSessionsInfo()
        {
            // Local clock, not UTC, so the stamp follows the machine's time zone.
            this.FileDate = DateTime.Now;
            // Starts as an empty list, so readers need no null check unless a caller sets it to
            // null.
            this.ExtraData = new List<UniversalMatrixFileData>();
        }
    }
}
