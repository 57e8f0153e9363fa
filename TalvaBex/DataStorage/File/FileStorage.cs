/*
 * Storage back end that writes a session as CSV files into a new timestamped folder through a
 * FileManager, and on Close also saves the configuration belonging to the recording. For each
 * UniversalMatrix session, Close rebuilds the board configuration from the general session's extra
 * data. It writes a text summary of that stream's filter settings and copies every configuration
 * and calibration file into a FrameSettings tree. Afterwards it writes universal.json describing
 * all sessions. Every settings file here is written only if it does not exist yet, so repeated
 * sessions or repeated Close calls keep the earlier output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using TalvaBex.DataStorage;
using TalvaBex.DeviceSession;
using TalvaBex.Enumerations;
using TalvaBex.FrameDataProcessing;
using TalvaBex.Helpers;
using TalvaBex.Interfaces;
using TalvaBex.Process;
using TalvaBex.Settings;
using TalvaBex.UniversalBoardSettings;

namespace TalvaBex.DataStorage.File
{
    public class FileStorage : AStorage
    {
        private FileManager FileManager { get; set; }

        public FileStorage() : base()
        {

        }

        /// <summary>
        /// Uses the given folder as the parent, or the storage directory setting when folder is
        /// null. The child name is the local time to the second plus _csv. Open must be called
        /// before ProcessPackage, which dereferences the FileManager created here.
        /// </summary>
        public override void Open(string folder = null)
        {
            this.FolderName = Path.Combine(folder ?? Settings.Storage.Directory, DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_csv");
            if (!Directory.Exists(this.FolderName)) Directory.CreateDirectory(this.FolderName);

            this.FileManager = new FileManager(this.FolderName, Settings.Storage.RowsPerFile);
            this.FileManager.ProgressStarted += Event__ProgressStarted__FileStorage;
        }

        public override void Close()
        {
            // The CSV side is closed first; the loop below only reads session metadata from
            // GlobalVariables.
            this.FileManager?.Close();
            foreach (SessionInfo sessionInfo in GlobalVariables.SessionsCollection)
            {
                // This break leaves the whole foreach, so no per-session files are written without
                // general session info, but universal.json below is still written.
                if (GlobalVariables.GeneralSessionsInfo is null) break;
                // Inside this switch, break leaves only the switch, so each break in the
                // UniversalMatrix case skips the rest of that session and moves on to the next
                // one.
                switch (sessionInfo.ReceivedHardwareType)
                {
                    case HardwareType.PassiveMatrix:
                    case HardwareType.DevKit:
                        break;
                    case HardwareType.UniversalMatrix:
                        //Copy all universal files (ini, json, coef_tables) from extra data to folder - only if not copied before in GlobalVariables.CreateNewSessionInfo() mehtod (possible if not recording from Realtime mode)
                        List<UniversalMatrixFileData> extraData = GlobalVariables.GeneralSessionsInfo.ExtraData;
                        if (extraData != null)
                        {
                            var analogModuleId = sessionInfo.AnalogModuleId;
                            var streamId = sessionInfo.StreamId;
                            UniversalBoardConfiguration globalConfiguration = null;
                            try
                            {
                                // List.Find returns null when there is no GlobalSettings entry.
                                // The dereference on the next line then throws into the catch,
                                // which skips this session.
                                var found = extraData.Find(f => f.FileType == DataContentType.GlobalSettings);
                                // A configuration already attached as FileData is used directly;
                                // otherwise the global file and every stream file are parsed from
                                // their UTF-8 bytes.
                                if (found.FileData is UniversalBoardConfiguration foundConfiguration)
                                {
                                    globalConfiguration = foundConfiguration;
                                }
                                else
                                {
                                    // The parsed global configuration is not stored back into its
                                    // entry, so each UniversalMatrix session repeats this parse.
                                    globalConfiguration = BoardConfigurationsHelper.ParseGlobalBoardConfiguration(System.Text.Encoding.UTF8.GetString(found.FileBinaryData));
                                    for (int i = 0; i < extraData.Count; i++)
                                    {
                                        var data = extraData[i];
                                        if (data.FileType == DataContentType.StreamSettings)
                                        {
                                            var configurationString = System.Text.Encoding.UTF8.GetString(data.FileBinaryData);
                                            var streamConfig = BoardConfigurationsHelper.ParseStreamConfiguration(configurationString);
                                            // The entry's module and stream ids overwrite whatever
                                            // ids the parser set.
                                            streamConfig.AnalogModuleId = data.AnalogModuleId;
                                            streamConfig.StreamId = data.StreamId;
                                            // Caches the parsed stream configuration on the shared
                                            // extra-data entry, so a later pass finds it already
                                            // parsed.
                                            data.FileData = streamConfig;
                                            // Adds the stream to the global configuration that the
                                            // lookup below reads.
                                            globalConfiguration.SetStreamConfiguration(streamConfig);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A parse failure is logged and skips this session's filter
                                // summary and file copies.
                                System.Console.WriteLine(ex.Message);
                                break;
                            }

                            // Selects the stream that matches this session; a null result skips
                            // the session.
                            var streamConfiguration = globalConfiguration[analogModuleId, streamId];

                            if (streamConfiguration is null) break;
                            // Any failure in this block, such as a missing key or a value that
                            // does not convert, is ignored silently, and the file copies below
                            // still run.
                            try
                            {
                                // The filter type is stored as a number. A value with no matching
                                // case leaves only the header and a blank line in the summary.
                                var filterType = (FilterType)Convert.ToInt32(streamConfiguration[BoardConfigurationsHelper.ConfigKeyFilterType].ParameterValue);
                                var sb = new System.Text.StringBuilder();

                                // Example for a median filter with window 5: the header, a blank
                                // line, Filter type: Median, and Filter window size: 5.
                                sb.AppendLine("FILTER SETTINGS:");
                                sb.AppendLine();

                                switch (filterType)
                                {
                                    case FilterType.NoFiltration:
                                        sb.AppendLine("Filter type: None");
                                        break;
                                    case FilterType.MedianFilter:
                                        sb.AppendLine("Filter type: Median");
                                        var medWindSize = Convert.ToByte(streamConfiguration[BoardConfigurationsHelper.ConfigKeyMedianFilterWindowSize].GetValue());
                                        sb.AppendLine($"Filter window size: {medWindSize}");
                                        break;
                                    case FilterType.MovingAverageWeightedFilter:
                                        sb.AppendLine("Filter type: Moving average weighted filter");
                                        var movAvgWindSize = Convert.ToByte(streamConfiguration[BoardConfigurationsHelper.ConfigKeyMovingAverageWeightedWindow].GetValue());
                                        sb.AppendLine($"Filter window size: {movAvgWindSize}");
                                        break;
                                    case FilterType.MovingAverageCumulativeFilter:
                                        sb.AppendLine("Filter type: Moving average cummulative filter");
                                        // This branch reads a float coefficient and prints it
                                        // under the window size label.
                                        var movAvgCumulWindSize = Convert.ToSingle(streamConfiguration[BoardConfigurationsHelper.ConfigKeyMovingAverageCumulativeCoefficent].GetValue());
                                        sb.AppendLine($"Filter window size: {movAvgCumulWindSize}");
                                        break;
                                    case FilterType.MovingAverageFilter:
                                        sb.AppendLine("Filter type: Moving average filter");
                                        var movAvgWindSizeOld = Convert.ToByte(streamConfiguration[BoardConfigurationsHelper.ConfigKeyMovingAverageFilterWindowSize].GetValue());
                                        sb.AppendLine($"Filter window size: {movAvgWindSizeOld}");
                                        break;
                                    case FilterType.KalmanFilter:
                                        sb.AppendLine("Filter type: Kalman filter");
                                        // Speed is printed before error, the reverse of the order
                                        // in which they are read.
                                        var kalmanError = Convert.ToSingle(streamConfiguration[BoardConfigurationsHelper.ConfigKeyKalmanFilterError].GetValue());
                                        var kalmanSpeed = Convert.ToSingle(streamConfiguration[BoardConfigurationsHelper.ConfigKeyKalmanFilterSpeed].GetValue());
                                        sb.AppendLine($"Filter speed: {kalmanSpeed}");
                                        sb.AppendLine($"Filter error: {kalmanError}");
                                        break;
                                    default:
                                        break;
                                }

                                var filterSettingFilename = "filterSettings.txt";
                                // The prefix is added only when both ids are nonzero. Module 1,
                                // stream 2 gives 01.02-filterSettings.txt, while module 1, stream
                                // 0 uses the plain name shared with the 0,0 case.
                                if (streamConfiguration.AnalogModuleId != 0 && streamConfiguration.StreamId != 0)
                                {
                                    filterSettingFilename = $"{streamConfiguration.AnalogModuleId:00}.{streamConfiguration.StreamId:00}-{filterSettingFilename}";
                                }
                                filterSettingFilename = Path.Combine(this.FolderName, filterSettingFilename);
                                // Save filter settings file
                                if (!System.IO.File.Exists(filterSettingFilename))
                                {
                                    // If the file already exists, such as from an earlier session
                                    // with the same name, that summary is kept.
                                    System.IO.File.WriteAllText(filterSettingFilename, sb.ToString());
                                }
                            }
                            catch { }

                            // Save all configiration files
                            foreach (var item in extraData)
                            {
                                // Every extra-data entry is copied, not only the current
                                // session's. With several UniversalMatrix sessions this loop
                                // repeats, and the existence checks make the repeats do nothing.
                                string filename;
                                switch (item.FileType)
                                {
                                    case DataContentType.GlobalSettings:
                                        if (!Directory.Exists(this.FolderName))
                                        {
                                            Directory.CreateDirectory(this.FolderName);
                                        }
                                        // The global settings file is placed directly in the
                                        // session folder.
                                        filename = Path.Combine(this.FolderName, "settings.ini");
                                        if (!System.IO.File.Exists(filename))
                                        {
                                            try
                                            {
                                                System.IO.File.WriteAllBytes(filename, item.FileBinaryData);
                                            }
                                            catch { }
                                        }
                                        break;
                                    case DataContentType.StreamSettings:
                                        if (!Directory.Exists(this.FolderName))
                                        {
                                            Directory.CreateDirectory(this.FolderName);
                                        }
                                        // Per-stream files go under
                                        // FrameSettings/Analog_{module}/Area_{stream}, creating
                                        // each level if it is missing. For example, module 1,
                                        // stream 2 gives
                                        // FrameSettings/Analog_1/Area_2/streamSettings.ini.
                                        filename = Path.Combine(this.FolderName, @"FrameSettings");
                                        if (!Directory.Exists(filename))
                                        {
                                            Directory.CreateDirectory(filename);
                                        }
                                        filename = Path.Combine(filename, $"Analog_{item.AnalogModuleId}");
                                        if (!Directory.Exists(filename))
                                        {
                                            Directory.CreateDirectory(filename);
                                        }
                                        filename = Path.Combine(filename, $"Area_{item.StreamId}");
                                        if (!Directory.Exists(filename))
                                        {
                                            Directory.CreateDirectory(filename);
                                        }
                                        filename = Path.Combine(filename, "streamSettings.ini");
                                        if (!System.IO.File.Exists(filename))
                                        {
                                            try
                                            {
                                                System.IO.File.WriteAllBytes(filename, item.FileBinaryData);
                                            }
                                            catch { }
                                        }
                                        break;
                                    // Same directory tree as the stream settings, saved as
                                    // frame.json.
                                    case DataContentType.JsonFrameProcessingSettings:
                                        if (!Directory.Exists(this.FolderName))
                                        {
                                            Directory.CreateDirectory(this.FolderName);
                                        }
                                        filename = Path.Combine(this.FolderName, @"FrameSettings");
                                        if (!Directory.Exists(filename))
                                        {
                                            Directory.CreateDirectory(filename);
                                        }
                                        filename = Path.Combine(filename, $"Analog_{item.AnalogModuleId}");
                                        if (!Directory.Exists(filename))
                                        {
                                            Directory.CreateDirectory(filename);
                                        }
                                        filename = Path.Combine(filename, $"Area_{item.StreamId}");
                                        if (!Directory.Exists(filename))
                                        {
                                            Directory.CreateDirectory(filename);
                                        }
                                        filename = Path.Combine(filename, $"frame.json");
                                        if (!System.IO.File.Exists(filename))
                                        {
                                            try
                                            {
                                                System.IO.File.WriteAllBytes(filename, item.FileBinaryData);
                                            }
                                            catch { }
                                        }
                                        break;
                                    // Same tree again, saved as calibrSettings.bin.
                                    case DataContentType.CalibrationTableReferences:
                                        if (!Directory.Exists(this.FolderName))
                                        {
                                            Directory.CreateDirectory(this.FolderName);
                                        }
                                        filename = Path.Combine(this.FolderName, @"FrameSettings");
                                        if (!Directory.Exists(filename))
                                        {
                                            Directory.CreateDirectory(filename);
                                        }
                                        filename = Path.Combine(filename, $"Analog_{item.AnalogModuleId}");
                                        if (!Directory.Exists(filename))
                                        {
                                            Directory.CreateDirectory(filename);
                                        }
                                        filename = Path.Combine(filename, $"Area_{item.StreamId}");
                                        if (!Directory.Exists(filename))
                                        {
                                            Directory.CreateDirectory(filename);
                                        }
                                        filename = Path.Combine(filename, $"calibrSettings.bin");
                                        if (!System.IO.File.Exists(filename))
                                        {
                                            // This write is not wrapped in a try block, so an I/O
                                            // error here propagates out of Close.
                                            System.IO.File.WriteAllBytes(filename, item.FileBinaryData);
                                        }
                                        break;
                                    // Same tree again, saved as calibrData.bin.
                                    case DataContentType.CalibrationTableValues:
                                        if (!Directory.Exists(this.FolderName))
                                        {
                                            Directory.CreateDirectory(this.FolderName);
                                        }
                                        filename = Path.Combine(this.FolderName, @"FrameSettings");
                                        if (!Directory.Exists(filename))
                                        {
                                            Directory.CreateDirectory(filename);
                                        }
                                        filename = Path.Combine(filename, $"Analog_{item.AnalogModuleId}");
                                        if (!Directory.Exists(filename))
                                        {
                                            Directory.CreateDirectory(filename);
                                        }
                                        filename = Path.Combine(filename, $"Area_{item.StreamId}");
                                        if (!Directory.Exists(filename))
                                        {
                                            Directory.CreateDirectory(filename);
                                        }
                                        filename = Path.Combine(filename, $"calibrData.bin");
                                        if (!System.IO.File.Exists(filename))
                                        {
                                            try
                                            {
                                                System.IO.File.WriteAllBytes(filename, item.FileBinaryData);
                                            }
                                            catch { }
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                        // Ends the UniversalMatrix case; PassiveMatrix, DevKit and other hardware
                        // types write nothing per session.
                        break;
                    default:
                        break;

                }
            }
            // Written once per folder from the in-memory session list, whatever the hardware
            // types, and skipped if the file already exists.
            var universalFilename = Path.Combine(this.FolderName, "universal.json");
            if (!System.IO.File.Exists(universalFilename))
            {
                try
                {
                    var sessionsCount = GlobalVariables.SessionsCollection.Count;
                    // The three arrays are parallel, with one slot per session in collection
                    // order. With two sessions the name is universal 2 stream(s).
                    var universalSettings = new UniversalFrameConfiguration()
                    {
                        UniversalConfigurationName = $"universal {sessionsCount} stream(s)",
                        MatrixAnalogModuleIds = new int[sessionsCount],
                        StreamFrameConfigurationNames = new string[sessionsCount],
                        Configurations = new FrameConfiguration[sessionsCount],
                    };
                    for (int i = 0; i < sessionsCount; i++)
                    {
                        universalSettings.MatrixAnalogModuleIds[i] = GlobalVariables.SessionsCollection[i].AnalogModuleId;
                        // A session without a frame configuration gets the name NULL and a null
                        // configuration, which keeps the arrays aligned.
                        if (GlobalVariables.SessionsCollection[i].FrameConfig is null)
                        {
                            universalSettings.StreamFrameConfigurationNames[i] = "NULL";
                            universalSettings.Configurations[i] = null;
                        }
                        else
                        {
                            universalSettings.StreamFrameConfigurationNames[i] = GlobalVariables.SessionsCollection[i].FrameConfig.Name;
                            universalSettings.Configurations[i] = GlobalVariables.SessionsCollection[i].FrameConfig;
                        }
                    }
                    // Serialized with indentation by Newtonsoft.Json; any failure here is
                    // swallowed and leaves no file.
                    var text = JsonConvert.SerializeObject(universalSettings, Formatting.Indented);
                    System.IO.File.WriteAllText(universalFilename, text, System.Text.Encoding.UTF8);
                }
                catch { }
            }
        }

        public override void ProcessPackage(DataSamplePackage samplePackage)
        {
            // Requires Open to have created the FileManager.
            this.FileManager.Process(samplePackage);
        }

        private void Event__ProgressStarted__FileStorage(IProgress progress)
        {
            // Passes the FileManager's progress on to this storage's subscribers.
            this.OnProgressStarted(progress);
        }
    }
}
