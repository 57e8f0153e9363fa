/*
 * Runs a passive matrix device session from the PC side. It turns command results into state
 * changes, storage and hub actions, UI status text and messenger traffic. The command manager
 * built in the constructor reports each result as a command type plus Response or Timeout, and
 * OnCommmandObtainedResult passes each pair to its own handler. Start responses open the storage
 * and hub managers and enable sample processing, while stops, external stops and sample timeouts
 * close them again. Board settings requests arrive as BoardSettingsMessage objects marked FromPC,
 * and replies go back out marked ToPC through the dispatcher.
 */
using CommunityToolkit.Mvvm.Messaging;
using TalvaBex.Calibration;
using TalvaBex.DataHub;
using TalvaBex.DataSource;
using TalvaBex.DataStorage;
using TalvaBex.DeviceSession;
using TalvaBex.Enumerations;
using TalvaBex.Helpers;
using TalvaBex.FrameDataProcessing;
using TalvaBex.Messages;
using TalvaBex.Settings;
using System;

namespace TalvaBex
{
    /// <summary>
    /// Most public read and write requests are sent only while State is Stopped and are dropped
    /// without a message otherwise. SetCalibrationStatus and GetCalibrationStatus are the two that
    /// send in any state.
    /// </summary>
    public class PassiveMatrixClient : MatrixClient, IDisposable
    {
        /// <summary>
        /// Raised with the version text from a ReadFirmwareVersion response. No other handler here
        /// raises it.
        /// </summary>
        public event FirmwareVersionReceivedEventHandler FirmwareVersionReceived;

        /// <summary>
        /// Setup order: the command manager is created from appSettings, its connection and result
        /// events are hooked, and then the client registers with the default WeakReferenceMessenger
        /// for BoardSettingsMessage. The messenger holds this recipient weakly, so the registration
        /// by itself does not keep the client alive.
        /// </summary>
        public PassiveMatrixClient(AppSettings appSettings)
        {
            // Each later send casts this field back to CommandManager with as. The cast gives this
            // instance as long as the field is not reassigned.
            commandManager = new CommandManager(appSettings);
            commandManager.SourceConnectionFinished += OnSourceConnectionFinished;

            // Every command response and timeout reaches this class through this subscription.
            commandManager.CommmandResultObtained += OnCommmandObtainedResult;

            // Replies this client sends are also BoardSettingsMessage objects on the same
            // messenger, so OnBoardSettingsMessage filters on direction so that it does not act on
            // its own replies.
            WeakReferenceMessenger.Default.Register<BoardSettingsMessage>(this, OnBoardSettingsMessage);
        }

        /// <summary>
        /// Dispatches in two levels: first on the result kind, then on the command. Result kinds
        /// other than Response and Timeout, and commands without a case, are ignored. CanStart and
        /// CanStop appear only under Response, so they have no timeout path here.
        /// </summary>
        protected override void OnCommmandObtainedResult(CommandType command, CommandResultType result, object data = null)
        {
            switch (result)
            {
                case CommandResultType.Response:
                    switch (command)
                    {
                        case CommandType.Start:
                            OnResponse_StartCommand(data);
                            break;
                        case CommandType.Stop:
                            OnResponse_StopCommand(data);
                            break;
                        case CommandType.CanStart:
                            OnResponse_CanStartCommand(data);
                            break;
                        case CommandType.CanStop:
                            OnResponse_CanStopCommand(data);
                            break;
                        case CommandType.DataSample:
                            OnResponse_DataSampleCommand(data);
                            break;
                        case CommandType.ReadDeviceSettings:
                            OnResponse_ReadDeviceSettings(data);
                            break;
                        case CommandType.WriteDeviceSettings:
                            OnResponse_WriteDeviceSettings(data);
                            break;
                        case CommandType.GetJsonConfigurationName:
                            OnResponse_GetMatrixJsonStoredName(data);
                            break;
                        case CommandType.ResetJsonSettings:
                            OnResponse_ResetJsonSettings(data);
                            break;
                        // A WriteJsonSettings response does nothing here. The Working status sent
                        // when the write began is ended here by the ApplyJsonSettings response, or
                        // by the WriteJsonSettings or ApplyJsonSettings timeout.
                        case CommandType.WriteJsonSettings:
                            break;
                        case CommandType.ApplyJsonSettings:
                            OnResponse_ApplyJsonSettings(data);
                            break;
                        case CommandType.ResetCalibrationTable:
                            OnResponse_ResetCalibrationTable(data);
                            break;
                        case CommandType.WriteCalibrationTable:
                            OnResponse_WriteCalibrationTable(data);
                            break;
                        case CommandType.ReadCalibrationTable:
                            OnResponse_ReadCalibrationTable(data);
                            break;
                        case CommandType.WriteCalibrationStatus:
                            OnResponse_WriteCalibrationStatus(data);
                            break;
                        case CommandType.ReadCalibrationStatus:
                            OnResponse_ReadCalibrationStatus(data);
                            break;
                        case CommandType.ReadCanId:
                            OnResponse_ReadCanIdCommand(data);
                            break;
                        case CommandType.WriteCanId:
                            OnResponse_WriteCanIdCommand(data);
                            break;
                        case CommandType.ReadFirmwareVersion:
                            OnResponse_ReadFirmwareVersion(data);
                            break;
                        case CommandType.ReadFilterSettings:
                            OnResponse_ReadFilterSettings(data);
                            break;
                        case CommandType.WriteFilterSettings:
                            OnResponse_WriteFilterSettings(data);
                            break;
                        case CommandType.WriteWiFiSettings:
                            OnResponse_WriteWiFiSettings(data);
                            break;
                        case CommandType.ReadWiFiSettings:
                            OnResponse_ReadWiFiSettings(data);
                            break;
                    }
                    break;
                // Timeout handlers get no data. Only the Start, Stop and DataSample timeouts
                // change State; the rest report a message or close a busy state.
                case CommandResultType.Timeout:
                    switch (command)
                    {
                        case CommandType.Start:
                            OnTimeout_StartCommand();
                            break;
                        case CommandType.Stop:
                            OnTimeout_StopCommand();
                            break;
                        case CommandType.DataSample:
                            OnTimeout_DataSampleCommand();
                            break;
                        case CommandType.ReadDeviceSettings:
                            OnTimeout_ReadDeviceSettings();
                            break;
                        case CommandType.WriteDeviceSettings:
                            OnTimeout_WriteDeviceSettings();
                            break;
                        case CommandType.GetJsonConfigurationName:
                            OnTimeout_GetMatrixJsonStoredName();
                            break;
                        case CommandType.ResetJsonSettings:
                            OnTimeout_ResetJsonSettings();
                            break;
                        case CommandType.WriteJsonSettings:
                            OnTimeout_WriteJsonSettings();
                            break;
                        case CommandType.ApplyJsonSettings:
                            OnTimeout_ApplyJsonSettings();
                            break;
                        case CommandType.ResetCalibrationTable:
                            OnTimeout_ResetCalibrationTable();
                            break;
                        case CommandType.WriteCalibrationTable:
                            OnTimeout_WriteCalibrationTable();
                            break;
                        case CommandType.ReadCalibrationTable:
                            OnTimeout_ReadCalibrationTable();
                            break;
                        case CommandType.WriteCalibrationStatus:
                            OnTimeout_WriteCalibrationStatus();
                            break;
                        case CommandType.ReadCalibrationStatus:
                            OnTimeout_ReadCalibrationStatus();
                            break;
                        case CommandType.ReadCanId:
                            OnTimeout_ReadCanIdCommand();
                            break;
                        case CommandType.WriteCanId:
                            OnTimeout_WriteCanIdCommand();
                            break;
                        case CommandType.ReadFirmwareVersion:
                            OnTimeout_ReadFirmwareVersion();
                            break;
                        case CommandType.WriteFilterSettings:
                            OnTimeout_WriteFilterSettings();
                            break;
                        case CommandType.ReadFilterSettings:
                            OnTimeout_ReadFilterSettings();
                            break;
                        case CommandType.WriteWiFiSettings:
                            OnTimeout_WriteWiFiSettings();
                            break;
                        case CommandType.ReadWiFiSettings:
                            OnTimeout_ReadWiFiSettings();
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Handles the device's answer to a Start issued by the PC. Data that is not a SessionInfo
        /// is ignored, and State is left unchanged.
        /// </summary>
        private void OnResponse_StartCommand(object data)
        {
            if (data is SessionInfo info)
            {
                // On success, the SessionInfo is filled in with PC-side details before it is added
                // to SessionsCollection further down.
                if (info.StartResult)
                {
                    // When PC-side frame processing is disabled, FrameConfig is left as received.
                    // Otherwise the current frame configuration for the hardware type is attached.
                    info.DisablePcSideFrameProcessing = GlobalVariables.ApplicationSettings.DisableFrameProcessing;
                    if (!info.DisablePcSideFrameProcessing)
                    {
                        info.FrameConfig = FrameConfigHelper.GetCurrentFrameConfiguration(AppSettings.Default.HardwareType);
                    }

                    info.StartTime = DateTime.Now;
                    info.GUIVersion = GlobalVariables.ApplicationSettings.GUIVersion.ToString();
                    info.UnsensibleBits = GlobalVariables.ApplicationSettings.Storage.UnsensibleBits;
                    info.Commentary = GlobalVariables.ApplicationSettings.Storage.Commentary;

                    // State must be Started before sample processing is enabled below, because
                    // OnResponse_DataSampleCommand discards every sample while State is Stopped or
                    // NotInitialized.
                    State = DeviceState.Started;

                    // The storage manager is created lazily and reused across sessions.
                    // ProgressStarted is hooked only when the manager is opened, and each stop
                    // path unhooks it after Close, so the handler does not pile up over repeated
                    // sessions.
                    if (storageManager == null)
                        storageManager = new StoragesManager();
                    if (!storageManager.IsInitialized)
                    {
                        storageManager.ProgressStarted += OnProgressStarted;
                        storageManager.Open();
                    }

                    // The hub manager is also created once and is started only when it reports
                    // that it is not initialized.
                    if (hubManager == null)
                    {
                        hubManager = new HubManager();
                    }
                    if (!hubManager.IsInitialized)
                    {
                        hubManager.Start();
                    }

                    // Adding the session here lets sample handling find it by analog module id and
                    // stream id through the SessionsCollection indexer.
                    GlobalVariables.SessionsCollection.Add(info);
                    ShowStatusMessage("Session Started", string.Empty, MessageOutputLevel.StatusLine);

                    // This firmware version is kept until a successful Stop response, an external
                    // stop, a Start timeout or a sample timeout sets it to null.
                    FirmwareVersion = info.FirmwareVersion;

                    // A new GeneralSessionsInfo replaces the previous one for each session the PC
                    // starts. It records the firmware and GUI versions, the hardware type and the
                    // database and CSV writer versions. The CanStart path does not rebuild it.
                    GlobalVariables.GeneralSessionsInfo = new GeneralSessionsInfo()
                    {
                        FirmwareVersion = info.FirmwareVersion,
                        GUIVersion = GlobalVariables.ApplicationSettings.GUIVersion.ToString(),
                        SelectedHardwareType = GlobalVariables.ApplicationSettings.HardwareType,
                        ExtraData = null,
                        DatabaseWriterVersion = DataStorage.DataBase.DatabaseWriter.DatabaseWriterVersion,
                        CsvFileWriterVersion = DataStorage.File.FileWriter.CsvFileWriterVersion
                    };

                    // Sample processing is enabled only after the managers exist and the session
                    // is registered, and OnSessionStarted runs last.
                    commandManager.EnableDataSamplesProcessing();
                    OnSessionStarted();
                }
                else
                {
                    // A refused start forces Stopped and turns sample processing off. Unlike the
                    // CanStart path, nothing is cleared from SessionsCollection here.
                    State = DeviceState.Stopped;
                    commandManager.DisableDataSamplesProcessing();

                    // StartResultCode 2, 3 and 4 each open an error window with the text shown.
                    // Any other code, zero included, gives a plain status line message.
                    switch (info.StartResultCode)
                    {
                        case 2:
                            ShowStatusMessage("Session not started: wrong in-board frame conversion settings", "Error", MessageOutputLevel.UIWindow);
                            break;
                        case 3:
                            ShowStatusMessage("Session not started: calibration mode enabled, but in-board frame conversion settins not loaded", "Error", MessageOutputLevel.UIWindow);
                            break;
                        case 4:
                            ShowStatusMessage("Session not started: error in calibration table", "Error", MessageOutputLevel.UIWindow);
                            break;
                        default:
                            ShowStatusMessage("Session Not Started", string.Empty, MessageOutputLevel.StatusLine);
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// No answer to Start means no session, so State returns to Stopped and the firmware
        /// version is cleared. Sample processing and the managers are not touched.
        /// </summary>
        private void OnTimeout_StartCommand()
        {
            State = DeviceState.Stopped;
            FirmwareVersion = null;
            ShowStatusMessage("Start command Timeout", string.Empty, MessageOutputLevel.StatusLine);
        }

        /// <summary>
        /// Only a boolean true from the device ends the session. A false answer, or data of any
        /// other type, keeps the session running and turns a Stopping state back to Started.
        /// </summary>
        private void OnResponse_StopCommand(object data)
        {
            if (data is bool result)
            {
                // Teardown order: State and sample processing come first, so samples arriving
                // afterwards are dropped by the State check in OnResponse_DataSampleCommand. Then
                // the storage manager is closed and unhooked, and the hub is stopped.
                if (result)
                {
                    State = DeviceState.Stopped;
                    commandManager.DisableDataSamplesProcessing();

                    FirmwareVersion = null;

                    if (storageManager != null)
                    {
                        storageManager.Close();
                        storageManager.ProgressStarted -= OnProgressStarted;
                    }

                    if (hubManager != null)
                    {
                        hubManager.Stop();
                    }

                    ShowStatusMessage("Session Stopped", string.Empty, MessageOutputLevel.StatusLine);
                }
                else
                {
                    // State goes back to Started only when it is Stopping; any other state is left
                    // as it is.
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
        /// A Stop timeout is treated as the session still running: Stopping returns to Started, and
        /// nothing is closed.
        /// </summary>
        private void OnTimeout_StopCommand()
        {
            if (State == DeviceState.Stopping)
            {
                State = DeviceState.Started;
            }
        }

        /// <summary>
        /// Handles a start reported by external equipment. Apart from StartTime, the SessionInfo is
        /// taken as delivered. No GeneralSessionsInfo or frame configuration is built, unlike in
        /// OnResponse_StartCommand.
        /// </summary>
        private void OnResponse_CanStartCommand(object data)
        {
            if (data is SessionInfo info)
            {
                // The ids are read first so that the failure branch can clear the matching
                // SessionsCollection slot.
                int analogModuleId = info.AnalogModuleId;
                int streamId = info.StreamId;

                if (info.StartResult)
                {
                    info.StartTime = DateTime.Now;
                    FirmwareVersion = info.FirmwareVersion;

                    // As in the PC-started path, State becomes Started before sample processing is
                    // enabled, and the same lazily created storage and hub managers are opened.
                    State = DeviceState.Started;

                    if (storageManager == null)
                    {
                        storageManager = new StoragesManager();
                    }
                    if (!storageManager.IsInitialized)
                    {
                        storageManager.ProgressStarted += OnProgressStarted;
                        storageManager.Open();
                    }

                    if (hubManager == null)
                    {
                        hubManager = new HubManager();
                    }
                    if (!hubManager.IsInitialized)
                    {
                        hubManager.Start();
                    }

                    GlobalVariables.SessionsCollection.Add(info);

                    ShowStatusMessage("Session started by external equipment", string.Empty, MessageOutputLevel.StatusLine);
                    commandManager.EnableDataSamplesProcessing();
                    OnSessionStarted();
                }
                else
                {
                    // On failure, State is set to Stopped and the slot for this module and stream
                    // id pair is set to null through the indexer.
                    State = DeviceState.Stopped;
                    GlobalVariables.SessionsCollection[analogModuleId, streamId] = null;

                    commandManager.DisableDataSamplesProcessing();

                    switch (info.StartResultCode)
                    {
                        case 2:
                            ShowStatusMessage("Session not started by external equipment: wrong in-board frame conversion settings", "Error", MessageOutputLevel.UIWindow);
                            break;
                        case 3:
                            ShowStatusMessage("Session not started by external equipment: calibration mode enabled, but in-board frame conversion settins not loaded", "Error", MessageOutputLevel.UIWindow);
                            break;
                        case 4:
                            ShowStatusMessage("Session not started: error in calibration table", "Error", MessageOutputLevel.UIWindow);
                            break;
                        default:
                            ShowStatusMessage("Session not started by external equipment", string.Empty, MessageOutputLevel.StatusLine);
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// An external stop is always applied. The response data is not inspected, and the teardown
        /// runs whatever the current State is. The null checks on both managers cover the case
        /// where they were never created.
        /// </summary>
        private void OnResponse_CanStopCommand(object data)
        {
            FirmwareVersion = null;

            State = DeviceState.Stopped;

            if (storageManager != null)
            {
                storageManager.Close();
                storageManager.ProgressStarted -= OnProgressStarted;
            }

            hubManager?.Stop();

            commandManager.DisableDataSamplesProcessing();
            ShowStatusMessage("Session stopped by external equipment", string.Empty, MessageOutputLevel.StatusLine);
        }


        /// <summary>
        /// Routes one data sample package while a session is active. Samples that arrive while
        /// State is NotInitialized or Stopped are discarded.
        /// </summary>
        private void OnResponse_DataSampleCommand(object data)
        {
            if (State == DeviceState.NotInitialized || State == DeviceState.Stopped)
                return;

            // A sample that arrives while Stopping puts State back to Started. That package is
            // neither counted nor forwarded.
            if (State == DeviceState.Stopping)
            {
                State = DeviceState.Started;
            }
            else
            {
                if (data is DataSamplePackage package)
                {
                    // Per-session bookkeeping is done only when a SessionInfo exists for the
                    // package's module and stream ids. The package is forwarded even when none is
                    // found.
                    SessionInfo info = GlobalVariables.SessionsCollection[package.AnalogModuleId, package.StreamId];
                    if (info != null)
                    {
                        // The timestamp and package id come from the DataSample form of the
                        // package, and the received count grows by one for each package.
                        info.LastPackageTimestampMilliseconds = package.ToDataSample().TimestampMilliseconds;
                        info.LastPackageId = package.ToDataSample().PackageId;
                        info.ReceivedSamplesNumber++;
                    }

                    // Each package goes first to the sample event, then to storage, then to the
                    // hub. A manager that is still null is skipped.
                    OnMatrixSamplePackageReceived(package);
                    storageManager?.ProcessPackage(package);
                    hubManager?.ProcessPackage(package);
                }
            }
        }
        /// <summary>
        /// A sample timeout ends the session only while State is Started or NotInitialized. During
        /// Starting, Stopping or Stopped, the timeout is ignored.
        /// </summary>
        private void OnTimeout_DataSampleCommand()
        {
            if (State == DeviceState.Stopping || State == DeviceState.Stopped
              || State == DeviceState.Starting)
            {
                return;
            }

            // Runs the same teardown as a successful Stop response: the firmware version is
            // cleared, State becomes Stopped, sample processing is turned off, storage is closed
            // and unhooked, and the hub is stopped.
            FirmwareVersion = null;

            State = DeviceState.Stopped;
            commandManager.DisableDataSamplesProcessing();

            if (storageManager != null)
            {
                storageManager.Close();
                storageManager.ProgressStarted -= OnProgressStarted;
            }

            if (hubManager != null)
            {
                hubManager.Stop();
            }

            ShowStatusMessage("Session Stopped", string.Empty, MessageOutputLevel.StatusLine);
        }

        /// <summary>
        /// Sends WiFi settings read from the device back to the UI as a ToPC BoardSettingsMessage.
        /// Data of another type produces no message and no status text.
        /// </summary>
        private void OnResponse_ReadWiFiSettings(object data)
        {
            if (data is WiFiSettings wifiSettings)
            {
                // The send goes through the dispatcher with Invoke, so recipients run there before
                // this handler goes on to write the status line.
                GlobalVariables.Dispatcher.Invoke(new Action(() =>
                {
                    WeakReferenceMessenger.Default.Send(new BoardSettingsMessage(DataContentType.WiFiSettings,
                                                                                    DataOperationType.Read,
                                                                                    DataDirection.ToPC,
                                                                                    wifiSettings));
                }));

                ShowStatusMessage("WiFi settings received", string.Empty, MessageOutputLevel.StatusLine);
            }
        }
        private void OnTimeout_ReadWiFiSettings()
        {
            ShowStatusMessage("Read WiFi settings timeout", string.Empty, MessageOutputLevel.StatusLine);
        }


        /// <summary>
        /// Sends the stored JSON frame-processing configuration name, a string, to the UI with the
        /// same ToPC message pattern as the other read handlers.
        /// </summary>
        private void OnResponse_GetMatrixJsonStoredName(object data)
        {
            if (data is string matrixName)
            {
                GlobalVariables.Dispatcher.Invoke(new Action(() =>
                {
                    WeakReferenceMessenger.Default.Send(new BoardSettingsMessage(DataContentType.JsonFrameProcessingConfigurationName,
                                                                                        DataOperationType.Read,
                                                                                        DataDirection.ToPC,
                                                                                        matrixName));
                }));

                ShowStatusMessage("Matrix name stored in Json settings received", string.Empty, MessageOutputLevel.StatusLine);
            }
        }
        private void OnTimeout_GetMatrixJsonStoredName()
        {
            ShowStatusMessage("Read matrix stored matrix name timeout", string.Empty, MessageOutputLevel.StatusLine);
        }

        /// <summary>
        /// Unlike the other read handlers, this one queues the message with BeginInvoke, so the
        /// status line may be written before recipients have seen the settings.
        /// </summary>
        private void OnResponse_ReadDeviceSettings(object data)
        {
            if (data is PassiveMatrixDeviceSettings deviceSettings)
            {
                GlobalVariables.Dispatcher.BeginInvoke(new Action(() =>
                {
                    WeakReferenceMessenger.Default.Send(new BoardSettingsMessage(DataContentType.NotUniversalDeviceSettings,
                                                                                        DataOperationType.Read,
                                                                                        DataDirection.ToPC,
                                                                                        deviceSettings));
                }));

                ShowStatusMessage("Device settings received", string.Empty, MessageOutputLevel.StatusLine);
            }
        }
        private void OnTimeout_ReadDeviceSettings()
        {
            ShowStatusMessage("Get device settings timeout", string.Empty, MessageOutputLevel.StatusLine);
        }

        /// <summary>
        /// Write acknowledgements have the same shape for device, CAN id, filter and WiFi settings:
        /// true and false each give a status line, and any other data type gives nothing.
        /// </summary>
        private void OnResponse_WriteDeviceSettings(object data)
        {
            if (data is bool result)
            {
                if (result)
                {
                    ShowStatusMessage("Device settings updated", string.Empty, MessageOutputLevel.StatusLine);
                }
                else
                {
                    ShowStatusMessage("Device settings not updated", string.Empty, MessageOutputLevel.StatusLine);
                }
            }
        }
        private void OnTimeout_WriteDeviceSettings()
        {
            ShowStatusMessage("Set settings timeout", string.Empty, MessageOutputLevel.StatusLine);
        }



        /// <summary>
        /// Each Get or Set method below checks for Stopped and then calls one send method on the
        /// command manager. The answer comes later through OnCommmandObtainedResult, not as a
        /// return value.
        /// </summary>
        public void GetCanId()
        {
            if (State != DeviceState.Stopped)
                return;

            (commandManager as CommandManager).SendGetCanId();
        }

        /// <summary>
        /// The device's yes or no to the new CANID arrives in OnResponse_WriteCanIdCommand.
        /// </summary>
        public void SetCanId(CANID value)
        {
            if (State != DeviceState.Stopped)
                return;

            (commandManager as CommandManager).SendSetCanId(value);
        }

        /// <summary>
        /// The answer arrives in OnResponse_ReadDeviceSettings, which expects a
        /// PassiveMatrixDeviceSettings.
        /// </summary>
        public void GetDeviceSettings()
        {
            if (State != DeviceState.Stopped)
                return;

            (commandManager as CommandManager).SendReadDeviceSettings();
        }

        /// <summary>
        /// Turns UI requests into device commands. For each content type, Read, Write and, where
        /// supported, Delete each map to one client method. A Write whose Data is not of the
        /// expected type is ignored, and so are unlisted content and operation types.
        /// </summary>
        private void OnBoardSettingsMessage(object recipient, BoardSettingsMessage message)
        {
            if (message == null)
            {
                return;
            }

            // Only requests from the PC side are handled. Replies this client sends are marked
            // ToPC and would otherwise come back here.
            if (message.Direction != DataDirection.FromPC)
            {
                return;
            }


            switch (message.ContentType)
            {
                case DataContentType.NotUniversalDeviceSettings:
                    if (message.OperationType == DataOperationType.Read)
                    {
                        GetDeviceSettings();
                    }
                    else if (message.OperationType == DataOperationType.Write && message.Data is PassiveMatrixDeviceSettings deviceSettings)
                    {
                        SetDeviceSettings(deviceSettings);
                    }
                    break;
                case DataContentType.FilterSettings:
                    if (message.OperationType == DataOperationType.Read)
                    {
                        GetFilterSettings();
                    }
                    else if (message.OperationType == DataOperationType.Write && message.Data is FilterSettings filterSettings)
                    {
                        SetFilterSettings(filterSettings);
                    }

                    break;
                case DataContentType.WiFiSettings:
                    if (message.OperationType == DataOperationType.Read)
                    {
                        GetWiFiSettings();
                    }
                    else if (message.OperationType == DataOperationType.Write && message.Data is WiFiSettings wifiSettings)
                    {
                        SetWiFiSettings(wifiSettings);
                    }
                    break;
                case DataContentType.CanSettings:
                    if (message.OperationType == DataOperationType.Read)
                    {
                        GetCanId();
                    }
                    else if (message.OperationType == DataOperationType.Write && message.Data is CANID canSettings)
                    {
                        SetCanId(canSettings);
                    }
                    break;
                // The configuration name supports Read only.
                case DataContentType.JsonFrameProcessingConfigurationName:
                    if (message.OperationType == DataOperationType.Read)
                    {
                        GetJsonConfigurationName();
                    }
                    break;
                case DataContentType.CalibrationTableStatus:
                    if (message.OperationType == DataOperationType.Read)
                    {
                        GetCalibrationStatus();
                    }
                    else if (message.OperationType == DataOperationType.Write && message.Data is CalibrationStatus state)
                    {
                        SetCalibrationStatus(state);
                    }
                    break;
                // Delete on the full calibration data resets the table on the device. Calibration
                // status has no Delete case.
                case DataContentType.FullCalibrationData:
                    if (message.OperationType == DataOperationType.Read)
                    {
                        ReadCalibrationTable();
                    }
                    else if (message.OperationType == DataOperationType.Write && message.Data is CalibrationStatesCollection collection)
                    {
                        WriteCalibrationTable(collection);
                    }
                    else if (message.OperationType == DataOperationType.Delete)
                    {
                        ResetCalibrationTable();
                    }
                    break;
                // JSON settings have no Read case. Write sends the string and Delete resets the
                // settings, and both send the Working status first.
                case DataContentType.JsonFrameProcessingSettings:
                    if (message.OperationType == DataOperationType.Write && message.Data is string jsonString)
                    {
                        WriteJsonSettings(jsonString);
                    }
                    else if (message.OperationType == DataOperationType.Delete)
                    {
                        ResetJsonSettings();
                    }
                    break;
            }
        }

        /// <summary>
        /// Reached through a NotUniversalDeviceSettings Write message, which narrows Data to
        /// PassiveMatrixDeviceSettings before the call, although the parameter accepts the broader
        /// DeviceSettings.
        /// </summary>
        private void SetDeviceSettings(DeviceSettings value)
        {
            if (State != DeviceState.Stopped)
                return;

            (commandManager as CommandManager).SendSetSettings(value);
        }


        /// <summary>
        /// The reply comes through the FirmwareVersionReceived event, not as a
        /// BoardSettingsMessage.
        /// </summary>
        public void GetFirmwareVersion()
        {
            if (State != DeviceState.Stopped)
                return;

            (commandManager as CommandManager).SendGetFirmwareVersion();
        }

        /// <summary>
        /// The result comes back in OnResponse_WriteFilterSettings as a boolean.
        /// </summary>
        public void SetFilterSettings(FilterSettings filterSettings)
        {
            if (State != DeviceState.Stopped)
                return;

            (commandManager as CommandManager).SendSetFilterSettings(filterSettings);
        }
        /// <summary>
        /// The filter settings read from the device come back through
        /// OnResponse_ReadFilterSettings.
        /// </summary>
        public void GetFilterSettings()
        {
            if (State != DeviceState.Stopped)
                return;

            (commandManager as CommandManager).SendGetFilterSettings();
        }

        /// <summary>
        /// The device's answer comes back in OnResponse_WriteWiFiSettings.
        /// </summary>
        public void SetWiFiSettings(WiFiSettings wiFiSettings)
        {
            if (State != DeviceState.Stopped)
                return;

            (commandManager as CommandManager).SendSetWiFiSettings(wiFiSettings);
        }
        /// <summary>
        /// The settings come back through OnResponse_ReadWiFiSettings.
        /// </summary>
        public void GetWiFiSettings()
        {
            if (State != DeviceState.Stopped)
                return;

            (commandManager as CommandManager).SendGetWiFiSettings();
        }

        /// <summary>
        /// The name comes back through OnResponse_GetMatrixJsonStoredName as a string.
        /// </summary>
        public void GetJsonConfigurationName()
        {
            if (State != DeviceState.Stopped)
                return;

            (commandManager as CommandManager).SendGetJsonStoredMatrixName();
        }

        /// <summary>
        /// The Working status is sent only after the Stopped check passes, so a refused call sends
        /// no notice. The matching Finished comes from the ApplyJsonSettings response or from a
        /// write or apply timeout.
        /// </summary>
        public void WriteJsonSettings(string jsonString)
        {
            if (State != DeviceState.Stopped)
                return;

            OnJsonUpdatingStarted();
            (commandManager as CommandManager).StartWriteJsonSettings(jsonString);
        }
        /// <summary>
        /// Resets the JSON frame-processing settings, passing false. The Working status sent here
        /// is closed by OnResponse_ResetJsonSettings or OnTimeout_ResetJsonSettings.
        /// </summary>
        public void ResetJsonSettings()
        {
            if (State != DeviceState.Stopped)
                return;

            OnJsonUpdatingStarted();
            (commandManager as CommandManager).SendResetJsonSettings(false);
        }

        /// <summary>
        /// Working and Finished notices are sent per content type as DataUpdatingStatusMessage.
        /// Each path that sends Working for JSON settings needs a later Finished, or no Finished
        /// notice follows.
        /// </summary>
        private void OnJsonUpdatingStarted()
        {
            GlobalVariables.Dispatcher.Invoke(new Action(() =>
            {
                WeakReferenceMessenger.Default.Send(new DataUpdatingStatusMessage(DataProcessingState.Working,
                                                                                    DataContentType.JsonFrameProcessingSettings));
            }));
        }

        private void OnJsonUpdatingFinished()
        {
            GlobalVariables.Dispatcher.Invoke(new Action(() =>
            {
                WeakReferenceMessenger.Default.Send(new DataUpdatingStatusMessage(DataProcessingState.Finished,
                                                                                    DataContentType.JsonFrameProcessingSettings));
            }));
        }
        /// <summary>
        /// Follows the same pattern as ResetJsonSettings, for the calibration table: Working is
        /// sent first, then the reset with false. The reset response or its timeout sends Finished.
        /// </summary>
        public void ResetCalibrationTable()
        {
            if (State != DeviceState.Stopped)
                return;

            OnCalibrationTableUpdatingStarted();
            (commandManager as CommandManager).SendResetCalibrationTable(false);
        }
        /// <summary>
        /// Reading the table sends no Working or Finished notice. The table comes back through
        /// OnResponse_ReadCalibrationTable.
        /// </summary>
        public void ReadCalibrationTable()
        {
            if (State != DeviceState.Stopped)
                return;

            (commandManager as CommandManager).SendReadCalibrationTable();
        }
        /// <summary>
        /// Working is sent before the write begins. OnResponse_WriteCalibrationTable sends Finished
        /// on every response, true or not, and OnTimeout_WriteCalibrationTable sends it on timeout.
        /// </summary>
        public void WriteCalibrationTable(CalibrationStatesCollection calibrationTable)
        {
            if (State != DeviceState.Stopped)
                return;

            OnCalibrationTableUpdatingStarted();
            (commandManager as CommandManager).StartWriteCalibrationTable(calibrationTable);
        }

        private void OnCalibrationTableUpdatingStarted()
        {
            GlobalVariables.Dispatcher.Invoke(new Action(() =>
            {
                WeakReferenceMessenger.Default.Send(new DataUpdatingStatusMessage(DataProcessingState.Working,
                                                                                    DataContentType.FullCalibrationData));
            }));
        }

        private void OnCalibrationTableUpdatingFinished()
        {
            GlobalVariables.Dispatcher.Invoke(new Action(() =>
            {
                WeakReferenceMessenger.Default.Send(new DataUpdatingStatusMessage(DataProcessingState.Finished,
                                                                                    DataContentType.FullCalibrationData));
            }));
        }

        /// <summary>
        /// Unlike the other request methods, the two calibration status calls have no State check
        /// and send in any state.
        /// </summary>
        public void SetCalibrationStatus(CalibrationStatus calibrationStatus)
        {
            (commandManager as CommandManager).SendWriteCalibrationStatus(calibrationStatus);
        }

        public void GetCalibrationStatus()
        {
            (commandManager as CommandManager).SendReadCalibrationStatus();
        }

        /// <summary>
        /// Any response ends the JSON busy state. The completion window appears only when the data
        /// is an int, and its value is not checked.
        /// </summary>
        private void OnResponse_ResetJsonSettings(object data)
        {
            if (data is int result)
            {
                ShowStatusMessage("Reseting of the frame converter completed", string.Empty, MessageOutputLevel.UIWindow);
            }

            OnJsonUpdatingFinished();
        }
        private void OnTimeout_ResetJsonSettings()
        {
            OnJsonUpdatingFinished();
            ShowStatusMessage("Reset frame converter Timeout", "Error", MessageOutputLevel.UIWindow);
        }

        private void OnTimeout_WriteJsonSettings()
        {
            OnJsonUpdatingFinished();
            ShowStatusMessage("Writing frame converter Timeout", "Error", MessageOutputLevel.UIWindow);
        }
        /// <summary>
        /// Only a boolean true counts as success. The stored application settings are then
        /// reloaded, DisableFrameProcessing is set to true and saved, and after that Finished and
        /// the completion window follow. The Start handler reads DisableFrameProcessing to decide
        /// whether to attach a PC-side frame configuration.
        /// </summary>
        private void OnResponse_ApplyJsonSettings(object data)
        {
            if (data is bool result)
            {
                if (result)
                {
                    // Reloading before the change means the save writes the stored values plus
                    // this one flag.
                    AppSettings.Default.Reload();
                    AppSettings.Default.DisableFrameProcessing = true;
                    AppSettings.Default.Save();

                    OnJsonUpdatingFinished();
                    ShowStatusMessage("Applying of the frame converter completed", string.Empty, MessageOutputLevel.UIWindow);
                    return;
                }
            }
            // A false or unexpected answer ends the busy state as well, with an error message.
            OnJsonUpdatingFinished();
            ShowStatusMessage("Applying of the frame converter failed", "Error", MessageOutputLevel.UIWindow);
        }
        /// <summary>
        /// This timeout also ends the busy state, but it reports on the status line rather than in
        /// an error window as the other JSON timeouts do.
        /// </summary>
        private void OnTimeout_ApplyJsonSettings()
        {
            OnJsonUpdatingFinished();
            ShowStatusMessage("Apply frame converter Timeout", string.Empty, MessageOutputLevel.StatusLine);
        }

        /// <summary>
        /// Like OnResponse_ResetJsonSettings: an int array answer shows the completion window, and
        /// any answer sends Finished for the calibration data.
        /// </summary>
        private void OnResponse_ResetCalibrationTable(object data)
        {
            if (data is int[] result)
            {
                ShowStatusMessage("Reseting of the calibration table completed", string.Empty, MessageOutputLevel.UIWindow);
            }

            OnCalibrationTableUpdatingFinished();
        }
        private void OnTimeout_ResetCalibrationTable()
        {
            OnCalibrationTableUpdatingFinished();
            ShowStatusMessage("Reset calibration table Timeout", "Error", MessageOutputLevel.UIWindow);
        }
        /// <summary>
        /// The table read from the device is sent to the UI as FullCalibrationData. No status line
        /// message is shown on success.
        /// </summary>
        private void OnResponse_ReadCalibrationTable(object args)
        {
            if (args is CalibrationStatesCollection calibrationTable)
            {
                GlobalVariables.Dispatcher.Invoke(new Action(() =>
                {
                    WeakReferenceMessenger.Default.Send(new BoardSettingsMessage(DataContentType.FullCalibrationData,
                                                                                        DataOperationType.Read,
                                                                                        DataDirection.ToPC,
                                                                                        calibrationTable));
                }));
            }
        }
        private void OnTimeout_ReadCalibrationTable()
        {
            ShowStatusMessage("Calibration table reading timeout", "Error", MessageOutputLevel.UIWindow);
        }
        /// <summary>
        /// Only a boolean true is treated as a successful write. Every path out of this handler
        /// sends Finished for the calibration data.
        /// </summary>
        private void OnResponse_WriteCalibrationTable(object data)
        {
            if (data is bool result)
            {
                if (result)
                {
                    OnCalibrationTableUpdatingFinished();
                    ShowStatusMessage("Calibration table writing completed", string.Empty, MessageOutputLevel.UIWindow);
                    return;
                }
            }
            // A false or unexpected answer ends the busy state as well, with an error message.
            OnCalibrationTableUpdatingFinished();
            ShowStatusMessage("Calibration table writing failed", "Error", MessageOutputLevel.UIWindow);
        }
        private void OnTimeout_WriteCalibrationTable()
        {
            OnCalibrationTableUpdatingFinished();
            ShowStatusMessage("Calibration table writing Timeout", "Error", MessageOutputLevel.UIWindow);
        }
        /// <summary>
        /// Only a true answer gives feedback. False or other data produces no message.
        /// </summary>
        private void OnResponse_WriteCalibrationStatus(object data)
        {
            if (data is bool result)
            {
                if (result)
                {
                    ShowStatusMessage("Calibration status updated", string.Empty, MessageOutputLevel.UIWindow);
                }
            }
        }
        private void OnTimeout_WriteCalibrationStatus()
        {
            ShowStatusMessage("Unable to change calibration status", string.Empty, MessageOutputLevel.UIWindow);
        }
        /// <summary>
        /// The status read from the device goes back as CalibrationTableStatus content, with no
        /// status text.
        /// </summary>
        private void OnResponse_ReadCalibrationStatus(object args)
        {
            if (args is CalibrationStatus result)
            {
                GlobalVariables.Dispatcher.Invoke(new Action(() =>
                {
                    WeakReferenceMessenger.Default.Send(new BoardSettingsMessage(DataContentType.CalibrationTableStatus,
                                                                                        DataOperationType.Read,
                                                                                        DataDirection.ToPC,
                                                                                        result));
                }));
            }
        }
        private void OnTimeout_ReadCalibrationStatus()
        {
            ShowStatusMessage("Unable to read calibration status", "Error", MessageOutputLevel.UIWindow);
        }

        /// <summary>
        /// CAN id read results go back as CanSettings content, the same content type
        /// OnBoardSettingsMessage uses for CAN requests.
        /// </summary>
        private void OnResponse_ReadCanIdCommand(object data)
        {
            if (data is CANID canId)
            {
                GlobalVariables.Dispatcher.Invoke(new Action(() =>
                {
                    WeakReferenceMessenger.Default.Send(new BoardSettingsMessage(DataContentType.CanSettings,
                                                                                        DataOperationType.Read,
                                                                                        DataDirection.ToPC,
                                                                                        canId));
                }));

                ShowStatusMessage("CAN Id received", string.Empty, MessageOutputLevel.StatusLine);
            }
        }
        private void OnTimeout_ReadCanIdCommand()
        {
            ShowStatusMessage("CAN Id not received", string.Empty, MessageOutputLevel.StatusLine);
        }

        private void OnResponse_WriteCanIdCommand(object data)
        {
            if (data is bool result)
            {
                if (result)
                {
                    ShowStatusMessage("CAN Id updated", string.Empty, MessageOutputLevel.StatusLine);
                }
                else
                {
                    ShowStatusMessage("CAN Id not updated", string.Empty, MessageOutputLevel.StatusLine);
                }
            }
        }
        private void OnTimeout_WriteCanIdCommand()
        {
            ShowStatusMessage("Set CAN Id timeout", string.Empty, MessageOutputLevel.StatusLine);
        }

        /// <summary>
        /// Raised directly inside this handler, without the dispatcher that the
        /// BoardSettingsMessage replies go through. Data that is not a string raises nothing.
        /// </summary>
        private void OnResponse_ReadFirmwareVersion(object data)
        {
            if (data is string firmwareVersion)
            {
                FirmwareVersionReceived?.Invoke(firmwareVersion);
            }
        }
        private void OnTimeout_ReadFirmwareVersion()
        {
            ShowStatusMessage("Get firmware version timeout", string.Empty, MessageOutputLevel.StatusLine);
        }

        /// <summary>
        /// A true or false acknowledgement gives a matching status line, and other data is ignored.
        /// </summary>
        private void OnResponse_WriteFilterSettings(object data)
        {
            if (data is bool result)
            {
                if (result)
                {
                    ShowStatusMessage("Filter configuration updated", string.Empty, MessageOutputLevel.StatusLine);
                }
                else
                {
                    ShowStatusMessage("Filter configuration not updated", string.Empty, MessageOutputLevel.StatusLine);
                }
            }
        }
        private void OnTimeout_WriteFilterSettings()
        {
            ShowStatusMessage("Set filter settings timeout", string.Empty, MessageOutputLevel.StatusLine);
        }
        /// <summary>
        /// Filter settings read from the device go back to the UI as FilterSettings content through
        /// the dispatcher.
        /// </summary>
        private void OnResponse_ReadFilterSettings(object data)
        {
            if (data is FilterSettings filterSettings)
            {
                GlobalVariables.Dispatcher.Invoke(new Action(() =>
                {
                    WeakReferenceMessenger.Default.Send(new BoardSettingsMessage(DataContentType.FilterSettings,
                                                                                        DataOperationType.Read,
                                                                                        DataDirection.ToPC,
                                                                                        filterSettings));
                }));
            }
            ShowStatusMessage("Filter settings received", string.Empty, MessageOutputLevel.StatusLine);
        }
        private void OnTimeout_ReadFilterSettings()
        {
            ShowStatusMessage("Get filter configuration timeout", string.Empty, MessageOutputLevel.StatusLine);
        }

        /// <summary>
        /// Acknowledges a WiFi write with the same two outcomes as the other write handlers. A
        /// timeout is reported by OnTimeout_WriteWiFiSettings below.
        /// </summary>
        private void OnResponse_WriteWiFiSettings(object data)
        {
            if (data is bool result)
            {
                if (result)
                {
                    ShowStatusMessage("WiFi point settings updated", string.Empty, MessageOutputLevel.StatusLine);
                }
                else
                {
                    ShowStatusMessage("WiFi point settings not updated", string.Empty, MessageOutputLevel.StatusLine);
                }
            }
        }
        private void OnTimeout_WriteWiFiSettings()
        {
            ShowStatusMessage("Set WiFi point settings timeout", string.Empty, MessageOutputLevel.StatusLine);
        }
    }
}
