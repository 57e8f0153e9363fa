/*
 * Connects to a board through a command manager and keeps three flows on one shared state: reading
 * the board's configuration files, writing or deleting files, and running acquisition sessions.
 * Every command result comes in through OnCommmandObtainedResult, which picks a response or
 * timeout handler by result kind and command type. Reading is a chain: ReadBoardConfiguration
 * queues the global settings read, each finished read may queue more reads (stream settings, frame
 * processing, calibration tables) and then sends the next one, and an empty queue either starts
 * sessions (State Starting) or raises UniversalMatrixBoardSettingsReceived (State Stopped).
 * Writing sends one queued task per confirmed response in the same way. Start and
 * StartInStandByMode only enter this read-then-start path from Stopped, since the handlers rely on
 * State, BoardConfiguration and the task lists staying consistent between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using TalvaBex.Calibration;
using TalvaBex.DataHub;
using TalvaBex.DataSource;
using TalvaBex.DataStorage;
using TalvaBex.DataStorage.DataBase;
using TalvaBex.DataStorage.File;
using TalvaBex.DeviceSession;
using TalvaBex.Enumerations;
using TalvaBex.FrameDataProcessing;
using TalvaBex.Helpers;
using TalvaBex.Messages;
using TalvaBex.Process;
using TalvaBex.Settings;
using TalvaBex.UniversalBoardSettings;

namespace TalvaBex;

/// <summary>
/// Builds on MatrixClient; commandManager, State, FirmwareVersion, ReadOnlyNecessaryData,
/// storageManager and hubManager are used here but not declared in this class.
/// </summary>
public class UniversalMatrixClient : MatrixClient, IDisposable
{
    #region Public definitions

    /// <summary>
    /// Sent when universal Matrix board configuration is received
    /// </summary>
    public event UniversalMatrixBoardSettingsReceivedEventHandler UniversalMatrixBoardSettingsReceived;

    /// <summary>
    /// Sent when ProcessProgressView settings are changed
    /// </summary>
    public event ProcessProgressSetMaximumValueEventHandler ProcessProgressSetMaximumValue;

    /// <summary>
    /// Sens when ProcessProgressView value is changed
    /// </summary>
    public event ProcessProgressSetCurrentValueEventHandler ProcessProgressSetCurrentValue;

    /// <summary>
    /// Sent when ProcessProgressView availability is changed
    /// </summary>
    public event ProcessProgressViewEnableChangedEventHandler ProcessProgressViewEnableChanged;

    /// <summary>
    /// Stream Configuration received templates
    /// </summary>
    public List<StreamConfiguration> ListStreamConfigurationTemplates => listStreamConfigurationTemplates;

    /// <summary>
    /// Frame Processing templates
    /// </summary>
    public List<FrameConfiguration> FrameConfigurations => listFrameConfigurations;

    /// <summary>
    /// Universal Matrix board configuration
    /// </summary>
    public UniversalBoardConfiguration BoardConfiguration { get; private set; }

    /// <summary>
    /// Is started in waiting mode
    /// </summary>
    private bool IsStartedInWaitingMode { get; set; }

    #endregion

    #region Variable definition

    /// <summary>
    /// Files to send tasks collection
    /// </summary>
    private readonly List<UniversalMatrixFileData> listFilesToSendTask = [];

    /// <summary>
    /// Files to read tasks collection
    /// </summary>
    private readonly List<UniversalMatrixFileData> listFilesToReadTask = [];

    /// <summary>
    /// Received files data
    /// </summary>
    private readonly List<UniversalMatrixFileData> listReceivedFiles = [];

    /// <summary>
    /// Stream configurations wthout paramneters for streams without data matrices
    /// </summary>
    private readonly List<StreamConfiguration> listStreamConfigurationTemplates = [];

    /// <summary>
    /// Frame Processing templates
    /// </summary>
    private readonly List<FrameConfiguration> listFrameConfigurations = [];

    #endregion
    
    #region Constructors

    /// <summary>
    /// Every later `commandManager as UniversalCommandManager` cast relies on the instance assigned
    /// here.
    /// </summary>
    public UniversalMatrixClient(AppSettings appSettings)
    {
        commandManager = new UniversalCommandManager(appSettings);

        // Both subscriptions are made once for the client's lifetime; all board replies and
        // timeouts reach this class through the second one.
        commandManager.SourceConnectionFinished += OnSourceConnectionFinished;
        commandManager.CommmandResultObtained += OnCommmandObtainedResult;
    }

    #endregion

    #region Command Handlers

    /// <summary>
    /// Is invoked when some command is obtained results (from the event)
    /// </summary>
    /// <param name="command">Current command type</param>
    /// <param name="result">Current command result type</param>
    /// <param name="args">Current command result type</param>
    protected override void OnCommmandObtainedResult(CommandType command, CommandResultType result, object args = null)
    {
        // Result kinds other than Response and Timeout fall through without any handling.
        switch (result)
        {
            case CommandResultType.Response:
            {
                // A command type not listed here is ignored, so its reply changes no state.
                switch (command)
                {
                    case CommandType.UniversalMatrixReadFileCommand:
                        OnResponse_UniversalMatrixReadFileCommand(args);
                        break;
                    case CommandType.UniversalMatrixReadGlobalConfiguration:
                        OnResponse_UniversalMatrixReadGlobalConfigurationCommand(args);
                        break;
                    case CommandType.UniversalMatrixWriteFileCommand:
                        OnResponse_UniversalMatrixWriteFileCommand(args);
                        break;
                    case CommandType.UniversalMatrixWriteGlobalConfiguration:
                        OnResponse_UniversalMatrixWriteGlobalConfigurationCommand(args);
                        break;
                    case CommandType.UniversalMatrixDeleteFileCommand:
                        OnResponse_UniversalMatrixDeleteFileCommand(args);
                        break;
                    case CommandType.UniversalMatrixStartSessionCommand:
                        OnResponse_UniversalMatrixStartSessionCommand(args);
                        break;
                    case CommandType.UniversalMatrixStopSessionCommand:
                        OnResponse_UniversalMatrixStopSessionCommand(args);
                        break;
                    case CommandType.UniversalMatrixDataSampleCommand:
                        OnResponse_DataSampleCommand(args);
                        break;
                    case CommandType.UniversalMatrixBoardPingCommand:
                        OnResponse_BoardPingCommand(args);
                        break;
                    case CommandType.UniversalMatrixWaitCommand:
                        OnResponse_WaitCommand(args);
                        break;
                    case CommandType.UniversalMatrixInfoMessageCommand:
                        OnResponse_InfoMessageCommand(args);
                        break;
                }
            }
                break;
            // Timeouts reuse the same dispatch; for the file commands they end the current read or
            // write chain instead of sending the next task.
            case CommandResultType.Timeout:
            {
                switch (command)
                {
                    case CommandType.UniversalMatrixReadFileCommand:
                        OnTimeout_UniversalMatrixReadFileCommand();
                        break;
                    case CommandType.UniversalMatrixWriteFileCommand:
                        OnTimeout_UniversalMatrixWriteFileCommand();
                        break;
                    case CommandType.UniversalMatrixReadGlobalConfiguration:
                        OnTimeout_UniversalMatrixReadGlobalConfigurationCommand();
                        break;
                    case CommandType.UniversalMatrixWriteGlobalConfiguration:
                        OnTimeout_UniversalMatrixWriteGlobalConfigurationCommand();
                        break;
                    case CommandType.UniversalMatrixDeleteFileCommand:
                        OnTimeout_UniversalMatrixDeleteFileCommand();
                        break;
                    case CommandType.UniversalMatrixStartSessionCommand:
                        OnTimeout_UniversalMatrixStartSessionCommand();
                        break;
                    case CommandType.UniversalMatrixStopSessionCommand:
                        OnTimeout_UniversalMatrixStopSessionCommand();
                        break;
                    case CommandType.UniversalMatrixDataSampleCommand:
                        OnTimeout_DataSampleCommand();
                        break;
                    case CommandType.UniversalMatrixBoardPingCommand:
                        OnTimeout_BoardPingCommand();
                        break;
                    case CommandType.UniversalMatrixWaitCommand:
                        OnTimeout_WaitCommand();
                        break;
                    case CommandType.UniversalMatrixInfoMessageCommand:
                        OnTimeout_InfoMessageCommand();
                        break;
                }
            }
                break;
        }
    }

    #region Files Commands
    
    
    #region Writing Command
    
    /// <summary>
    /// Handles writing response
    /// </summary>
    /// <param name="data"></param>
    private void OnResponse_UniversalMatrixWriteFileCommand(object data)
    {
        // A payload that is not a bool is dropped, so no next write is sent and the progress view
        // stays as it was.
        if (data is bool isDataWritten)
        {
            // True sends the next queued write; false shows a warning, empties the write queue and
            // hides the progress view.
            CompleteDataWriting(isDataWritten);
        }
    }
    
    /// <summary>
    /// Handles writing timeout
    /// </summary>
    private void OnTimeout_UniversalMatrixWriteFileCommand()
    {
        // A write timeout is treated as a failed write, ending the whole write chain.
        CompleteDataWriting(false);
    }
    
    #endregion
    
    #region Handling Global Configuration Commands

    /// <summary>
    /// Handles receiving of the UniversalMatrixReadGlobalConfigurationCommand
    /// </summary>
    /// <param name="data"></param>
    private void OnResponse_UniversalMatrixReadGlobalConfigurationCommand(object data)
    {
        // Any payload other than UniversalMatrixFileData is handled as though the command had
        // timed out.
        if (data is UniversalMatrixFileData universalMatrixFileData)
        {
            CompleteDataReading(universalMatrixFileData);
        }
        else
        {
            OnTimeout_UniversalMatrixReadGlobalConfigurationCommand();
        }
    }
    
    /// <summary>
    /// Handles timeout for the UniversalMatrixReadGlobalConfigurationCommand 
    /// </summary>
    private void OnTimeout_UniversalMatrixReadGlobalConfigurationCommand()
    {
        // The task reports GlobalSettings rather than None, so CompleteDataReading takes its
        // configuration branch, where a FileData that is not a UniversalBoardConfiguration ends
        // the chain with the "wasn't received or broken" error.
        CompleteDataReading(new UniversalMatrixFileData(DataContentType.GlobalSettings, DataOperationType.Read));
    }
    
    /// <summary>
    /// Handles receiving of the UniversalMatrixWriteGlobalConfigurationCommand
    /// </summary>
    /// <param name="data"></param>
    private void OnResponse_UniversalMatrixWriteGlobalConfigurationCommand(object data)
    {
        // A non-bool payload returns without advancing or clearing the write queue.
        if (data is not bool isConfigurationWritten) return;
        // Both branches amount to passing the flag through: true continues the write chain, false
        // ends it.
        if (isConfigurationWritten)
        {
            CompleteDataWriting(isConfigurationWritten);
        }
        else
        {
            CompleteDataWriting(false);
        }
    }

    /// <summary>
    ///  Handles timeout for the UniversalMatrixWriteGlobalConfigurationCommand 
    /// </summary>
    private void OnTimeout_UniversalMatrixWriteGlobalConfigurationCommand()
    {
        // A timeout ends the write chain in the same way a false confirmation does.
        CompleteDataWriting(false);
    }
    
    #endregion
    
    #region Handling Read and Delete File Commands
    
    /// <summary>
    /// Handles receiving of the UniversalMatrixReadFileCommand
    /// </summary>
    /// <param name="data"></param>
    private void OnResponse_UniversalMatrixReadFileCommand(object data)
    {
        // Read and delete replies share the completion paths used for global configuration reads
        // and for writes.
        if (data is UniversalMatrixFileData universalMatrixFileData)
        {
            CompleteDataReading(universalMatrixFileData);
        }
        else
        {
            // Unexpected payloads fall back to the timeout path, which aborts the whole read
            // chain.
            OnTimeout_UniversalMatrixReadFileCommand();
        }
    }
    
    /// <summary>
    /// Handles timeout for the UniversalMatrixReadFileCommand
    /// </summary>
    private void OnTimeout_UniversalMatrixReadFileCommand()
    {
        // DataContentType.None makes CompleteDataReading clear all queued reads, drop a Starting
        // state back to Stopped and show "File reading was interrupted".
        CompleteDataReading(new UniversalMatrixFileData(DataContentType.None, DataOperationType.Read));
    }
    
    /// <summary>
    /// Handles receiving of the UniversalMatrixDeleteFileCommand
    /// </summary>
    /// <param name="data"></param>
    private void OnResponse_UniversalMatrixDeleteFileCommand(object data)
    {
        // A delete is handled as a write task, so a successful delete sends the next queued write
        // or delete.
        if (data is bool isDataDeleted)
        {
            CompleteDataWriting(isDataDeleted);
        }
        else
        {
            // A missing or non-bool confirmation counts as a failed delete and ends the write
            // chain.
            CompleteDataWriting(false);
        }
    }
    
    /// <summary>
    /// Handles timeout for the UniversalMatrixDeleteFileCommand
    /// </summary>
    private void OnTimeout_UniversalMatrixDeleteFileCommand()
    {
        CompleteDataWriting(false);
        
        // This status line follows the generic warning window that CompleteDataWriting(false) has
        // already shown.
        ShowStatusMessage("Universal matrix file deleting error", string.Empty, MessageOutputLevel.StatusLine);
    }

    #endregion

    #region Start and Stop and Data Sample Commands

    /// <summary>
    /// Handles receiving of the UniversalMatrixStartSessionCommand
    /// </summary>
    /// <param name="data"></param>
    private void OnResponse_UniversalMatrixStartSessionCommand(object data)
    {
        // A reply arrives once per stream; a payload that is not SessionInfo is ignored, including
        // its result-code message.
        if (data is SessionInfo sessionInfo)
        {
            // These ids index BoardConfiguration, which the read chain has already filled before
            // the start command is sent.
            int analogModuleId = sessionInfo.AnalogModuleId;
            int streamId = sessionInfo.StreamId;

            if (sessionInfo.StartResult)
            {
                // The board flag is stored inverted, so an enabled PC-side processing gives
                // DisablePcSideFrameProcessing false.
                sessionInfo.DisablePcSideFrameProcessing = !BoardConfiguration[analogModuleId, streamId].EnablePcSideFrameProcessing;
                if (!sessionInfo.DisablePcSideFrameProcessing)
                {
                    // FrameConfig is set only for streams that process frames on the PC side;
                    // others keep whatever the session object already held.
                    sessionInfo.FrameConfig = BoardConfiguration[analogModuleId, streamId].FrameConfiguration;
                }
                sessionInfo.DisableBoardSideFrameProcessing = !BoardConfiguration[analogModuleId, streamId].EnableBoardSideFrameProcessing;

                // A missing key or an unconvertible value leaves the session with NaN as its
                // reference voltage, not an exception.
                try
                {
                    sessionInfo.ReferenceVoltage = Convert.ToSingle(BoardConfiguration[analogModuleId, streamId][BoardConfigurationsHelper.ConfigKeyStreamReferenceVoltage].GetValue());
                }
                catch
                {
                    sessionInfo.ReferenceVoltage = float.NaN;
                }

                try
                {
                    // The parameter text is converted to int and cast to FilterType; any failure
                    // falls back to NoFiltration.
                    sessionInfo.FilterType = (FilterType)Convert.ToInt32(BoardConfiguration[analogModuleId, streamId][BoardConfigurationsHelper.ConfigKeyFilterType].ParameterValue);
                }
                catch
                {
                    sessionInfo.FilterType = FilterType.NoFiltration;
                }

                try
                {
                    // Invariant culture makes "1000.5" parse as 1000.5 on any locale; on failure
                    // SettingsFrequency keeps its previous value, which the minimum search below
                    // may skip if it is 0.
                    sessionInfo.SettingsFrequency = Convert.ToSingle(BoardConfiguration[analogModuleId, streamId][BoardConfigurationsHelper.ConfigKeyStreamMaxFrequency].ParameterValue, CultureInfo.InvariantCulture);
                }
                catch { }

                // The stream's calibration object built during the read chain is passed on to the
                // session.
                sessionInfo.CalibrationData = BoardConfiguration[analogModuleId, streamId].CalibrationData;

                sessionInfo.StartTime = DateTime.Now;
                
                // The firmware version value is a string array whose first three elements are
                // joined, e.g. ["2", "1", "7"] gives "2.1.7"; it needs at least three elements.
                var firmwareVersionArray = (string[])BoardConfiguration.BoardConfiguration[BoardConfigurationsHelper.ConfigKeyFirmwareVersion].GetValue();
                // The same text is kept on the client and on the session so both report the
                // version.
                FirmwareVersion = sessionInfo.FirmwareVersion = $"{firmwareVersionArray[0]}.{firmwareVersionArray[1]}.{firmwareVersionArray[2]}";

                sessionInfo.GUIVersion = GlobalVariables.ApplicationSettings.GUIVersion.ToString();
                // Storage options are copied from application settings at start, so later settings
                // changes do not affect this session.
                sessionInfo.UnsensibleBits = GlobalVariables.ApplicationSettings.Storage.UnsensibleBits;
                sessionInfo.Commentary = GlobalVariables.ApplicationSettings.Storage.Commentary;

                // Storage and hub are opened only when GlobalVariables.IsDataCaptureEnabled is
                // true; existing managers are reused and opened only once.
                if (GlobalVariables.IsDataCaptureEnabled)
                {
                    // Managers are created lazily and reused across sessions; each stop path
                    // closes them but keeps the instances.
                    if (storageManager == null)
                    {
                        // Initializing of files and SQL writer
                        storageManager = new StoragesManager();
                    }

                    // ProgressStarted is subscribed only when Open actually runs, so a manager
                    // that is already open does not get a second handler; the stop paths
                    // unsubscribe after Close.
                    if (storageManager.IsInitialized == false)
                    {
                        storageManager.ProgressStarted += OnProgressStarted;
                        storageManager.Open();
                    }

                    if (hubManager == null)
                    {
                        hubManager = new HubManager();
                    }

                    // The hub is started only if it is not already running, so each stream's reply
                    // after the first reuses the running hub.
                    if (hubManager.IsInitialized == false)
                    {
                        hubManager.Start();
                    }
                }

                // Store the SessionInfo in an array to update receiver hardware type during processing
                GlobalVariables.SessionsCollection.Add(sessionInfo);

                // Shows progress such as "Session information 2 from 3 received" while the
                // remaining replies are pending.
                ShowStatusMessage($"Session information {GlobalVariables.SessionsCollection.Count} from {BoardConfiguration.StreamConfigurations.Count} received", string.Empty, MessageOutputLevel.StatusLine);

                // Only the last stream's reply finishes the start; with three streams the first
                // two replies only add sessions and show the counter.
                if (GlobalVariables.SessionsCollection.Count == BoardConfiguration.StreamConfigurations.Count)
                {
                    // ExtraData refers to the received-files list object itself, not a copy, so it
                    // holds every file collected by the read chain.
                    GlobalVariables.GeneralSessionsInfo = new GeneralSessionsInfo
                    {
                        FirmwareVersion = sessionInfo.FirmwareVersion,
                        GUIVersion = GlobalVariables.ApplicationSettings.GUIVersion.ToString(),
                        SelectedHardwareType = GlobalVariables.ApplicationSettings.HardwareType,
                        ExtraData = listReceivedFiles,
                        DatabaseWriterVersion = DatabaseWriter.DatabaseWriterVersion,
                        CsvFileWriterVersion = FileWriter.CsvFileWriterVersion
                    };

                    {
                        // Updating of the common frequency information for all sessions
                        float minFrequency = float.PositiveInfinity;

                        // Minimal frequency is undefined since no sessions started
                        if (GlobalVariables.SessionsCollection.Count == 0)
                        {
                            GlobalVariables.SessionMinimalFrequency = float.NaN;
                        }
                        else
                        {
                            // Streams with frequency 0 are skipped; for 1000, 0 and 250 the
                            // minimum is 250, and if every stream reports 0 the value stays
                            // positive infinity.
                            foreach (var session in GlobalVariables.SessionsCollection)
                            {
                                if (session.SettingsFrequency != 0)
                                {
                                    minFrequency = Math.Min(minFrequency, session.SettingsFrequency);
                                }
                            }
                        }

                        GlobalVariables.SessionMinimalFrequency = minFrequency;
                    }

                    // State becomes Started only after every stream has answered; sample
                    // processing is enabled afterwards and OnSessionStarted comes last.
                    State = DeviceState.Started;

                    ShowStatusMessage("Session Started", string.Empty, MessageOutputLevel.StatusLine);

                    commandManager.EnableDataSamplesProcessing();

                    OnSessionStarted();
                }
            }
            else
            {
                // One failing stream stops the whole start, turns off sample processing and drops
                // any queued reads.
                State = DeviceState.Stopped;
                commandManager.DisableDataSamplesProcessing();
                ClearReadTasks();
            }

            // The code is reported for both successful and failed starts; codes 0 to 3 go to the
            // status line, while 4 to 7 open an error window.
            switch (sessionInfo.StartResultCode)
            {
                case 0:
                    ShowStatusMessage($"Session {sessionInfo.StreamId} started", string.Empty, MessageOutputLevel.StatusLine);
                    break;

                case 1:
                    ShowStatusMessage($"Session {sessionInfo.StreamId} started by CAN", string.Empty, MessageOutputLevel.StatusLine);
                    break;

                case 2:
                    ShowStatusMessage($"Session {sessionInfo.StreamId} stated by trigger", string.Empty, MessageOutputLevel.StatusLine);
                    break;

                case 3:
                    ShowStatusMessage("Previous board session stopped after the user request", string.Empty, MessageOutputLevel.StatusLine);
                    break;

                case 4:
                    ShowStatusMessage("Session not started: wrong in-board frame conversion settings", "Error", MessageOutputLevel.UIWindow);
                    break;

                case 5:
                    ShowStatusMessage("Session not started: calibration mode enabled, but in-board frame conversion settins not loaded", "Error", MessageOutputLevel.UIWindow);
                    break;

                case 6:
                    ShowStatusMessage("Session not started: error in calibration table", "Error", MessageOutputLevel.UIWindow);
                    break;

                case 7:
                    ShowStatusMessage("Board is going to restart", "Error", MessageOutputLevel.UIWindow);
                    break;

                default:
                    ShowStatusMessage("Unknown error code after session start", "Warning", MessageOutputLevel.StatusLine);
                    break;
            }
        }
    }
    
    /// <summary>
    /// Handles timeout for the start command
    /// </summary>
    private void OnTimeout_UniversalMatrixStartSessionCommand()
    {
        // Without a start reply the session is treated as not started, and the firmware version
        // read at start is forgotten.
        State = DeviceState.Stopped;

        ClearReadTasks();

        FirmwareVersion = null;

        ShowStatusMessage("Start command Timeout", string.Empty, MessageOutputLevel.StatusLine);
    }

    /// <summary>
    /// Handles receiving of the UniversalMatrixStopSessionCommand
    /// </summary>
    /// <param name="data"></param>
    private void OnResponse_UniversalMatrixStopSessionCommand(object data)
    {
        // A non-bool payload only reverts a pending stop, with no message shown.
        if (data is bool isProcessStopped)
        {
            if (isProcessStopped)
            {
                // Full teardown: storage is closed before its ProgressStarted handler is removed,
                // so the next start's subscription does not stack on an old one.
                FirmwareVersion = null;
                State = DeviceState.Stopped;

                if (storageManager != null)
                {
                    storageManager.Close();
                    storageManager.ProgressStarted -= OnProgressStarted;
                }

                // The hub exists only if data capture was enabled at start, hence the
                // null-conditional call.
                hubManager?.Stop();

                commandManager.DisableDataSamplesProcessing();

                ShowStatusMessage("Session Stopped at the user request", string.Empty, MessageOutputLevel.StatusLine);
            }
            else
            {
                // A refused stop means the board keeps streaming, so a pending Stopping state is
                // set back to Started.
                if (State == DeviceState.Stopping)
                {
                    State = DeviceState.Started;
                }

                ShowStatusMessage("Session Not Stopped", string.Empty, MessageOutputLevel.StatusLine);
            }
        }
        else
        {
            if (State == DeviceState.Stopping)
            {
                State = DeviceState.Started;
            }
        }
    }

    /// <summary>
    /// Handles timeout for the stop command
    /// </summary>
    private void OnTimeout_UniversalMatrixStopSessionCommand()
    {
        // A stop with no reply is taken as not performed; only a pending Stopping state is
        // reverted, other states are left unchanged.
        if (State == DeviceState.Stopping)
        {
            State = DeviceState.Started;
        }
    }

    /// <summary>
    /// Handles receiving of the DataSampleCommand
    /// </summary>
    /// <param name="data"></param>
    private void OnResponse_DataSampleCommand(object data)
    {
        // Packages that arrive after the session has been stopped, or before any state is set, are
        // dropped.
        if (State is DeviceState.None or DeviceState.Stopped)
 
        {
            // State has changed from Starting to Stopped during package obtaining (after obtaning stop command)
            return;
        }
        
        // Here State is restored to Started and the package itself is neither shown nor stored.
        if (State == DeviceState.Stopping)
        {
            // User refused from an application exit, so state should be restored as hardware increases
            State = DeviceState.Started;
        }
        else
        {
            // Payloads of any other type are ignored without touching the session counters.
            if (data is DataSamplePackage dataSamplePackage)
            {
                // Updating information to display in Device Session Info window
                SessionInfo sessionInfo = GlobalVariables.SessionsCollection[dataSamplePackage.AnalogModuleId, dataSamplePackage.StreamId];

                if (sessionInfo != null)
                {
                    // Updating Session Counter data
                    sessionInfo.LastPackageTimestampMilliseconds = dataSamplePackage.ToDataSample().TimestampMilliseconds;
                    sessionInfo.LastPackageId = dataSamplePackage.ToDataSample().PackageId;

                    // Calculating received samples number (will be displayed at the Device Session Info window)
                    sessionInfo.ReceivedSamplesNumber++;
                }

                // Notifies UI about new packages of samples
                OnMatrixSamplePackageReceived(dataSamplePackage);

                // Storage and hub exist only if data capture was enabled when the session started,
                // so without capture packages only reach the UI event.
                storageManager?.ProcessPackage(dataSamplePackage);

                hubManager?.ProcessPackage(dataSamplePackage);
            }
        }
    }

    /// <summary>
    /// Handles timeout for the DataSampleCommand
    /// </summary>
    private void OnTimeout_DataSampleCommand()
    {
        // Timeouts are ignored while starting, stopping or stopped, so only None and Started lead
        // to the teardown below.
        if (State is DeviceState.Stopping or DeviceState.Stopped ||
            State == DeviceState.Starting)
        {
            // Events of timeout while stopping process don't need
            return;
        }

        // A sample timeout during a running session is treated as a lost connection: firmware
        // version is forgotten, State becomes Stopped, and storage and hub are closed.
        FirmwareVersion = null;

        {
            State = DeviceState.Stopped;

            // Close runs before unsubscribing, matching the order used in the stop response.
            if (storageManager != null)
            {
                storageManager.Close();
                storageManager.ProgressStarted -= OnProgressStarted;
            }

            hubManager?.Stop();

            ShowStatusMessage("Session Stopped on data sample timeout", string.Empty, MessageOutputLevel.StatusLine);
        }
    }
    #endregion

    #region Board Ping and Info Message Commands

    /// <summary>
    /// Handles receiving of the BoardPingCommand
    /// </summary>
    /// <param name="data"></param>
    private void OnResponse_BoardPingCommand(object data)
    {
        // Ping replies are ignored unless a session is starting or running.
        if (State is DeviceState.None or DeviceState.Stopping or DeviceState.Stopped)
        {
            // State has changed to Stopped or Stopping during package obtaining (after obtaning stop command)
            return;
        }

        if (data is BoardStatusMessage boardStatusMessage)
        {
            // Without a configuration there is no serial number to compare, so the ping changes
            // nothing.
            if (BoardConfiguration == null)
            {
                return;
            }

            // The configured serial number is a string array; each element is parsed as a byte and
            // compared with the same position in the status message.
            var boardSerialNumber = (string[])BoardConfiguration.BoardConfiguration[BoardConfigurationsHelper.ConfigKeyBoardSerialNumber].GetValue();
            
            try
            {
                // For example ["12", "34"] matches a message serial starting 12, 34; the loop
                // length comes from the configured array, so extra message bytes are not checked.
                for (int i = 0; i < boardSerialNumber.Length; i++)
                {
                    // A mismatch means a different board answered, which stops the client without
                    // extending timeouts.
                    if (Convert.ToByte(boardSerialNumber[i]) != boardStatusMessage.SerialNumber[i])
                    {
                        State = DeviceState.Stopped;
                        return;
                    }
                }

                (commandManager as UniversalCommandManager).ContinueCommandTimeouts();
            }
            catch
            {
                // A non-numeric element, a value above 255 or a message serial shorter than the
                // configured one all end here and stop the client.
                State = DeviceState.Stopped;
            }
        }
    }

    /// <summary>
    /// Handles timeout for the BoardPingCommand
    /// </summary>
    private void OnTimeout_BoardPingCommand()
    {
        // A missing ping reply is taken as a lost board.
        State = DeviceState.Stopped;
    }

    /// <summary>
    /// Handles response for the WaitCommand
    /// </summary>
    /// <param name="data"></param>
    private void OnResponse_WaitCommand(object data)
    {
        // A wait request is ignored once stopped; otherwise its millisecond value is passed to
        // ContinueCommandTimeouts.
        if (State == DeviceState.Stopped)
        {
            return;
        }

        // Payloads that are not an int are ignored, so timeouts are not extended.
        if (data is int waitingTimeoutMs)
        {
            (commandManager as UniversalCommandManager).ContinueCommandTimeouts(waitingTimeoutMs);
        }
    }

    /// <summary>
    /// Handles timeout for the WaitCommand
    /// </summary>
    private void OnTimeout_WaitCommand()
    {
        // A missing wait reply is taken as a lost board.
        State = DeviceState.Stopped;
    }

    /// <summary>
    /// Handles receiving of the InfoMessageCommand
    /// </summary>
    /// <param name="data"></param>
    private void OnResponse_InfoMessageCommand(object data)
    {
        if (data is BoardInfoMessage boardInfoMessage)
        {
            // Empty or null messages produce no output at any level.
            if (string.IsNullOrEmpty(boardInfoMessage.Message))
            {
                return;
            }

            // LogFile messages are accepted but produce no output here.
            if (boardInfoMessage.BoardMessagesOutputLevel == MessageOutputLevel.LogFile)
            {
            }
            else if (boardInfoMessage.BoardMessagesOutputLevel == MessageOutputLevel.None ||
                     boardInfoMessage.BoardMessagesOutputLevel == MessageOutputLevel.StatusLine)
            {
                // Board messages are suppressed once the client is stopped.
                if (State == DeviceState.Stopped)
                {
                    return;
                }

                ShowStatusMessage(boardInfoMessage.Message, "", boardInfoMessage.BoardMessagesOutputLevel);
            }
        }
    }

    /// <summary>
    /// Handles timeout for the InfoMessageCommand
    /// </summary>
    private void OnTimeout_InfoMessageCommand()
    {
        // Do nothing here
    }

    #endregion

    #endregion
    
    #endregion
    
    #region Public functions

    /// <summary>
    /// Clears board configuration
    /// </summary>
    public void ClearBoardConfiguration()
    {
        // Dropping the configuration makes ping replies return early and the empty-queue step skip
        // frame name updates until the next read.
        BoardConfiguration = null;
    }
    
    /// <summary>
    /// Starts board settings reading process
    /// </summary>
    public void ReadBoardConfiguration(bool readOnlyNecessaryData)
    {
        // When true, frame processing and calibration files are queued only for streams that
        // enable them; false queues them for every stream.
        ReadOnlyNecessaryData = readOnlyNecessaryData;

        // All four lists are reset so a new read never mixes with files, templates or frame
        // configurations from an earlier one.
        ClearReadTasks();
        ClearReceivedFiles();
        ClearTemplatesFiles();
        ClearFrameConfigurations();

        // Only the global settings read is queued here; every other read is appended by
        // CompleteDataReading once that file arrives.
        UniversalMatrixFileData globalSettingsReadTask = new UniversalMatrixFileData(
            DataContentType.GlobalSettings, DataOperationType.Read);

        listFilesToReadTask.Add(globalSettingsReadTask);

        // The progress maximum is set from this single queued task and grows as more reads are
        // appended.
        StartDataReading();
    }

    /// <summary>
    /// Starts data write process (warning, only write process should start function complete date writing)
    /// </summary>
    public void StartDataWriting()
    {
        // Callers queue tasks with AddWriteTask first; this sends the head of the queue, and each
        // confirmation sends the next.
        CompleteDataWriting();
    }

    /// <summary>
    /// Completes data writing (used only after the hardware write confirm)
    /// </summary>
    /// <param name="isSuccessfullyCompleted">Is completed data writing flag</param>
    private void CompleteDataWriting(bool isSuccessfullyCompleted)
    {
        // On failure the remaining writes are discarded, so one failed task ends the whole write
        // sequence.
        if (!isSuccessfullyCompleted)
        {
            ShowStatusMessage("Process wasn't complete", "Warning", MessageOutputLevel.UIWindow);
            ClearWriteTasks();
            ProcessProgressViewEnableChanged?.Invoke(false);
        }
        else
        {
            CompleteDataWriting();
        }
    }

    /// <summary>
    /// Completes data writing
    /// </summary>
    private void CompleteDataWriting()
    {
        // An empty queue ends the sequence by hiding the progress view, including when
        // StartDataWriting is called with nothing queued.
        if (listFilesToSendTask.Count == 0)
        {
            ProcessProgressViewEnableChanged?.Invoke(false);
        }
        else
        {
            if (listFilesToSendTask.Count > 0)
            {
                // SendFileData sends nothing unless State is Stopped, in which case no
                // confirmation comes back to continue the chain.
                UniversalMatrixFileData fileData = listFilesToSendTask[0];
                SendFileData(fileData);
            }

            // Progress advances when a task is sent, not when it is confirmed.
            ProcessProgressSetCurrentValue?.Invoke(1, true);
            // The head is removed after sending, so the next confirmation picks the following
            // task.
            listFilesToSendTask.RemoveAt(0);
        }
    }

    /// <summary>
    /// Adds new read task
    /// </summary>
    public void AddReadTask(UniversalMatrixFileData fileData)
    {
        // Queuing does not start a read; the task is picked up by the running chain when it
        // reaches the head.
        listFilesToReadTask.Add(fileData);
    }
    
    /// <summary>
    /// Adds new write task
    /// </summary>
    public void AddWriteTask(UniversalMatrixFileData fileData)
    {
        // Queuing does not send anything; StartDataWriting or a write confirmation takes the task
        // from the head.
        listFilesToSendTask.Add(fileData);
    }


    /// <summary>
    /// Clears read tasks
    /// </summary>
    public void ClearReadTasks()
    {
        // Also called by start failures and read errors, so a chain in progress stops after its
        // current reply.
        listFilesToReadTask.Clear();
    }

    /// <summary>
    /// Clears received files list
    /// </summary>
    private void ClearReceivedFiles()
    {
        listReceivedFiles.Clear();
    }

    /// <summary>
    /// Clears templates files list
    /// </summary>
    private void ClearTemplatesFiles()
    {
        listStreamConfigurationTemplates.Clear();
    }

    /// <summary>
    /// Clears write tasks
    /// </summary>
    public void ClearWriteTasks()
    {
        listFilesToSendTask.Clear();
    }

    /// <summary>
    /// Starts data reading from board
    /// (data list is already fitled; only read process should start this function)
    /// </summary>
    private void StartDataReading()
    {
        // The maximum starts at the current queue length and is raised later by relative calls as
        // reads are appended.
        ProcessProgressSetMaximumValue?.Invoke(listFilesToReadTask.Count, false);

        ProcessProgressSetCurrentValue?.Invoke(0, false);

        // Sends the first queued read; the chain continues from each read's reply.
        CompleteDataReading();
    }
    
    /// <summary>
    /// Gets a list of frame processing configurations which should be loaded according to stream data matrices
    /// </summary>
    /// <param name="listStreamConfigurations">Stream configurations list</param>
    /// <returns></returns>
    private List<string> GetFrameProcessingNames(List<StreamConfiguration> listStreamConfigurations)
    {
        // The empty configuration name is always first, so the list is never empty even with no
        // streams.
        List<string> listFrameProcnames = [FrameConfigHelper.EmptyFrameProcessingConfigurationName];

        if (listStreamConfigurations != null)
        {
            // Names come from BoardConfiguration's stream list, and each name is added once in
            // first-seen order.
            foreach (StreamConfiguration streamConfiguration in BoardConfiguration.StreamConfigurations)
            {
                var name = streamConfiguration.FrameConfigurationName;

                // For streams named A, A and B the result is the empty name, then A, then B.
                if (listFrameProcnames.Contains(name))
                {
                    // Do not add next name due to it's already present in the array
                }
                else
                {
                    listFrameProcnames.Add(name);
                }
            }
        }

        return listFrameProcnames;
    }
    
    /// <summary>
    /// Starts sessions
    /// </summary>
    private void StartSessions()
    {
        // A session already running or being stopped is left alone.
        if (State == DeviceState.Started || State == DeviceState.Stopping) 
        { }
        else if (IsStartedInWaitingMode)
        {
            // In waiting mode State becomes Started at once and no start command is sent; the
            // command manager waits for the external trigger.
            State = DeviceState.Started;
            (commandManager as UniversalCommandManager).StartInWaitingMode();
            ShowStatusMessage("Software is waiting for external trigger event", "", MessageOutputLevel.StatusLine);
        }
        else
        {
            // A normal start sends one command; per-stream replies then arrive at
            // OnResponse_UniversalMatrixStartSessionCommand.
            commandManager.SendStart();
        }
    }

    /// <summary>
    /// Completes data reading
    /// </summary>
    private void CompleteDataReading()
    {
        // An empty queue means the last read has been handled, so the chain finishes here.
        if (listFilesToReadTask.Count == 0)
        {
            if (BoardConfiguration != null)
            {
                // The frame processing names are refreshed from the streams that have just been
                // read.
                var frameProcessingNames = GetFrameProcessingNames(BoardConfiguration.StreamConfigurations);
                BoardConfiguration.UpdateFrameProcessingConfigurationNames(frameProcessingNames);
            }

            ProcessProgressViewEnableChanged?.Invoke(false);

            // The same read chain serves two callers: a start launches sessions, while a plain
            // read from Stopped hands the configuration to listeners.
            if (State == DeviceState.Starting)
            {
                StartSessions();
            }
            else if (State == DeviceState.Stopped)
            {
                UniversalMatrixBoardSettingsReceived?.Invoke(BoardConfiguration);
            }
        }
        else
        {
            // ReadFileData skips the request while Started or Stopping, so no reply comes and the
            // chain pauses with this task already removed.
            UniversalMatrixFileData fileData = listFilesToReadTask[0];
            ReadFileData(fileData);
            listFilesToReadTask.RemoveAt(0);
        }
    }
    
    /// <summary>
    /// Completes data reading
    /// </summary>
    /// <param name="fileData">File data</param>
    public void CompleteDataReading(UniversalMatrixFileData fileData)
    {
        // A None file aborts the chain, and the abort is not counted as a received file.
        if (fileData.FileType == DataContentType.None)
        {
            ClearReadTasks();
            if (State == DeviceState.Starting) State = DeviceState.Stopped;
            ShowStatusMessage("File reading was interrupted", "Error", MessageOutputLevel.UIWindow);
            return;
        }

        if (fileData.FileType == DataContentType.GlobalSettings)
        {
            // Handling of the received all board settings file
            BoardConfiguration = fileData.FileData as UniversalBoardConfiguration;

            // A payload that is not a UniversalBoardConfiguration stops the chain before any
            // stream reads are queued.
            if (BoardConfiguration == null)
            {
                if (State == DeviceState.Starting) State = DeviceState.Stopped;
                // board configuration wasn't received or broken
                ClearReadTasks();
                ShowStatusMessage("Board configuration wasn't received or broken", "Error", MessageOutputLevel.UIWindow);
                return;
            }

            // With no streams a start is cancelled, but template reads for enabled modules are
            // still queued, so the chain finishes in Stopped and raises the settings event.
            if (BoardConfiguration.StreamConfigurations.Count == 0)
            {
                if (State == DeviceState.Starting) State = DeviceState.Stopped;
                ShowStatusMessage("Board configuration file doesn't contain any stream configuration", "Warning",
                    MessageOutputLevel.UIWindow);
            }

            // Creating a list of file for stream configurations sequential reading
            if (BoardConfiguration != null)
            {
                // Each enabled module gets one stream settings read with stream id 0, which
                // returns the module's template.
                foreach (int analogModuleId in BoardConfiguration.EnabledAnalogModulesIds)
                {
                    listFilesToReadTask.Add(new UniversalMatrixFileData(
                        DataContentType.StreamSettings,
                        analogModuleId,
                        0,
                        DataOperationType.Read));

                    // The maximum grows by one per appended task; two modules and three streams
                    // add five.
                    ProcessProgressSetMaximumValue?.Invoke(1, true);
                }

                // Each configured stream gets its own settings read, queued after the module
                // templates.
                foreach (StreamConfiguration streamConfiguration in BoardConfiguration.StreamConfigurations)
                {
                    listFilesToReadTask.Add(new UniversalMatrixFileData(
                        DataContentType.StreamSettings,
                        streamConfiguration.AnalogModuleId,
                        streamConfiguration.StreamId,
                        DataOperationType.Read));

                    ProcessProgressSetMaximumValue?.Invoke(1, true);
                }
            }
        }
        else if (fileData.FileType == DataContentType.StreamSettings)
        {
            // Setting received StreamConfiguration to global configuration
            StreamConfiguration streamConfiguration = fileData.FileData as StreamConfiguration;

            // A payload that is not a StreamConfiguration queues nothing, but is still recorded
            // below as a received file.
            if (streamConfiguration != null)
            {
                int analogModuleId = fileData.AnalogModuleId;
                int streamId = fileData.StreamId;

                // Setting configuration to stream config list
                if (streamId != 0)
                    BoardConfiguration.SetStreamConfiguration(streamConfiguration);
                else
                {
                    // Storing configuration template to list
                    listStreamConfigurationTemplates.Add(streamConfiguration);

                    // An empty template is reported but still kept in the template list.
                    if (streamConfiguration.Items.Count() == 0)
                    {
                        ShowStatusMessage($"Configuration {analogModuleId}.{streamId} is empty", "Error",
                            MessageOutputLevel.UIWindow);
                    }
                }

                // Creating a list of file for Frame Processing Config reading
                if (streamConfiguration.EnablePcSideFrameProcessing || !ReadOnlyNecessaryData)
                {
                    if (streamId != 0)
                    {
                        listFilesToReadTask.Add(new UniversalMatrixFileData(
                            DataContentType.JsonFrameProcessingSettings,
                            analogModuleId,
                            streamId,
                            DataOperationType.Read));

                        ProcessProgressSetMaximumValue?.Invoke(1, true);
                    }
                }

                // Calibration setup applies only to real streams; templates carry no calibration
                // data.
                if (streamId != 0)
                {
                    // Creating a list of calibration states collection
                    CalibrationStatesCollection calibrationStatesCollection = new(0, 0);
                    streamConfiguration.CalibrationData = calibrationStatesCollection;

                    CalibrationStatus calibrationStatus = new()
                    {
                        EnableInBoardCalibration = (bool)streamConfiguration[BoardConfigurationsHelper.ConfigKeyCalibrationEnable].GetValue(),
                        EnableValueMapping = (bool)streamConfiguration[BoardConfigurationsHelper.ConfigKeyCalibrationUnitsCoversionEnable].GetValue(),
                    };
                    calibrationStatesCollection.CalibrationStatus = calibrationStatus;

                    // Multiplier and offset are converted to float with the current culture,
                    // unlike the frequency earlier, which uses invariant culture.
                    calibrationStatesCollection.MeasureCoefficient = Convert.ToSingle(streamConfiguration[BoardConfigurationsHelper.ConfigKeyCalibrationUnitsMultiplier].GetValue());
                    calibrationStatesCollection.MeasureOffset = Convert.ToSingle(streamConfiguration[BoardConfigurationsHelper.ConfigKeyCalibrationUnitsOffset].GetValue());
                    calibrationStatesCollection.MeasureUnitName = streamConfiguration[BoardConfigurationsHelper.ConfigKeyCalibrationMeasureUnitName].ParameterValue;

                    // Creating a list of file for Stream Calibration Data reading
                    if (calibrationStatus.EnableInBoardCalibration || !ReadOnlyNecessaryData)
                    {
                        // Getting of calibration table only if In-Board calibration is enabled
                        listFilesToReadTask.Add(new UniversalMatrixFileData
                        (
                            DataContentType.CalibrationTableReferences,
                            analogModuleId,
                            streamId,
                            DataOperationType.Read)
                        {
                            FileData = calibrationStatesCollection
                        });

                        listFilesToReadTask.Add(new UniversalMatrixFileData
                        (
                            DataContentType.CalibrationTableValues,
                            analogModuleId,
                            streamId,
                            DataOperationType.Read)
                        {
                            FileData = calibrationStatesCollection
                        });

                        // Two tasks were appended, so the maximum grows by two.
                        ProcessProgressSetMaximumValue?.Invoke(2, true);
                    }
                }
            }
        }
        else if (fileData.FileType == DataContentType.JsonFrameProcessingSettings)
        {
            // The reply is matched to its stream by module and stream id; unknown pairs are
            // skipped.
            StreamConfiguration streamConfiguration = BoardConfiguration[fileData.AnalogModuleId, fileData.StreamId];
            if (streamConfiguration != null)
            {
                // The stream takes the payload even when it is not a FrameConfiguration, in which
                // case it becomes null.
                streamConfiguration.FrameConfiguration = fileData.FileData as FrameConfiguration;
            }

            FrameConfiguration frameConfiguration = fileData.FileData as FrameConfiguration;
            if (frameConfiguration != null)
            {
                // Frame configurations are kept once per Name; when streams share a name, the
                // first received one stays in the list.
                if (listFrameConfigurations.Any(f => f.Name == frameConfiguration.Name))
                {
                    // Do not add new configuration if it already exists
                }
                else
                {
                    listFrameConfigurations.Add(frameConfiguration);
                }
            }
        }
        else if (fileData.FileType == DataContentType.CalibrationTableValues)
        {
            // Value and reference tables both assign the collection from the reply; it is the same
            // object queued with these tasks.
            StreamConfiguration streamConfiguration = BoardConfiguration[fileData.AnalogModuleId, fileData.StreamId];
            if (streamConfiguration != null)
            {
                streamConfiguration.CalibrationData = fileData.FileData as CalibrationStatesCollection;
            }
        }
        else if (fileData.FileType == DataContentType.CalibrationTableReferences)
        {
            StreamConfiguration streamConfiguration = BoardConfiguration[fileData.AnalogModuleId, fileData.StreamId];
            if (streamConfiguration != null)
            {
                streamConfiguration.CalibrationData = fileData.FileData as CalibrationStatesCollection;
            }
        }

        if (fileData.FileType != DataContentType.None)
        {
            // Do not increase value only if process has failed
            listReceivedFiles.Add(fileData);

            // Progress advances by one per handled reply, matching the one-per-task raises of the
            // maximum.
            ProcessProgressSetCurrentValue?.Invoke(1, true);
        }

        // Sends the next queued read, or finishes the chain if nothing is left.
        CompleteDataReading();
    }

    /// <summary>
    /// Clears frame configurations list
    /// </summary>
    private void ClearFrameConfigurations()
    {
        listFrameConfigurations.Clear();
    }

    /// <summary>
    /// Starts in stand by mode
    /// </summary>
    public void StartInStandByMode()
    {
        // The flag is set before reading so StartSessions, at the end of the read chain, chooses
        // waiting mode.
        IsStartedInWaitingMode = true;

        // Board settings reading and then matrix session starting
        if (State == DeviceState.None || State == DeviceState.Started)
        {
            Stop();
        }
        else if (State == DeviceState.Stopped)
        {
            // State becomes Starting before the read so the empty-queue step starts sessions; the
            // full read queues every frame processing and calibration file.
            State = DeviceState.Starting;
            ClearSessionsInfo();
            ReadBoardConfiguration(false);
        }
    }
    
    /// <summary>
    /// Starts Data matrix transmission
    /// </summary>
    public override void Start()
    {
        // Clearing the flag makes StartSessions send a normal start command after the
        // configuration read.
        IsStartedInWaitingMode = false;  // Although it wasn't standby normal starting

        // Board settings reading and then matrix session starting
        if (State == DeviceState.None || State == DeviceState.Started)
        {
            // Starting and Stopping states fall through both branches, so a call during those
            // states does nothing.
            Stop();
        }
        else if (State == DeviceState.Stopped)
        {
            State = DeviceState.Starting;
            ClearSessionsInfo();
            ReadBoardConfiguration(false);
        }
    }
    
    /// <summary>
    /// Sends a file
    /// </summary>
    /// <param name="universalMatrixFileData">File data, send command</param>
    public void SendFileData(UniversalMatrixFileData universalMatrixFileData)
    {
        // Files are sent only while stopped; tasks whose operation is neither Write nor Delete are
        // ignored.
        if (State != DeviceState.Stopped) return;

        if (universalMatrixFileData.OperationType == DataOperationType.Write)
        {
            (commandManager as UniversalCommandManager).SendFileData(universalMatrixFileData);
        }
        else if (universalMatrixFileData.OperationType == DataOperationType.Delete)
        {
            (commandManager as UniversalCommandManager).DeleteFileData(universalMatrixFileData);
        }
    }
    
    /// <summary>
    /// Receives a file
    /// </summary>
    /// <param name="universalMatrixFileData">File data, send command</param>
    public void ReadFileData(UniversalMatrixFileData universalMatrixFileData)
    {
        // Reads are allowed in None, Starting and Stopped, so the start path can read the
        // configuration before the session begins.
        if (State == DeviceState.Started || State == DeviceState.Stopping) return;

        (commandManager as UniversalCommandManager).ReadFileData(universalMatrixFileData);
    }
    #endregion
}
