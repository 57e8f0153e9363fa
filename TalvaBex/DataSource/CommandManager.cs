/*
 * Turns requests from the rest of the program into device commands written to Source, and turns
 * each command's response or timeout event back into an OnCommmandResultObtained notification
 * tagged with a CommandType and CommandResultType. Each command kind is one long-lived object
 * whose State, WaitingResponse or Finished, is set before a write and set back by its handlers.
 * Most Send methods therefore drop a second request of the same kind while one is still
 * outstanding. The Send methods share one path: check whether busy, connect, report an error
 * through OnSourceConnectionFinished if still disconnected, mark the command waiting, then write
 * its bytes. JSON settings and calibration tables are uploaded as handler-driven chains. A reset
 * command returns the device's fragment size, and write fragments are then sent one per
 * acknowledgement until none are left.
 */
using TalvaBex.Settings;
using TalvaBex.DataSource.Commands;
using TalvaBex.Enumerations;
using TalvaBex.FrameDataProcessing;
using TalvaBex.Calibration;
using System.Threading;

namespace TalvaBex.DataSource
{
    /// <summary>
    /// Holds one instance of every command kind and wires each one to handlers in this class.
    /// Commands, Source, OnCommmandResultObtained and OnSourceConnectionFinished are not declared
    /// here and come from the base class.
    /// </summary>
    public class CommandManager : CommandManagerBase
    {
        /// <summary>
        /// Each command object is created once in the constructor and reused for every request of
        /// its kind. For most kinds, its State also serves as the busy flag that the matching Send
        /// method checks.
        /// </summary>
        private readonly StartCommand startCommand;
        private readonly StopCommand stopCommand;
        /// <summary>
        /// No Send method writes this command. Its State is switched only by
        /// EnableDataSamplesProcessing and DisableDataSamplesProcessing, and its handlers leave the
        /// State alone so that every sample keeps being reported.
        /// </summary>
        private readonly DataSampleCommand dataSampleCommand;
        /// <summary>
        /// Has no Send method and no timeout handler in this class. The constructor puts it in
        /// WaitingResponse and no line here sets it Finished.
        /// </summary>
        private readonly CanStartCommand canStartCommand;
        /// <summary>
        /// Treated like canStartCommand: waiting from construction, no timeout handler, never set
        /// Finished by this class.
        /// </summary>
        private readonly CanStopCommand canStopCommand;
        private readonly ReadCanIdCommand readCanIdCommand;
        private readonly WriteCanIdCommand writeCanIdCommand;
        private readonly ReadDeviceSettingsCommand readDeviceSettingsCommand;
        private readonly WriteDeviceSettingsCommand writeDeviceSettingsCommand;
        private readonly ReadFirmwareVersionCommand readFirmwareVersionCommand;
        private readonly WriteFilterSettingsCommand writeFilterSettingsCommand;
        private readonly ReadFilterSettingsCommand readFilterSettingsCommand;
        private readonly WriteWiFiSettingsCommand writeWiFiSettingsCommand;
        private readonly ReadWiFiSettingsCommand readWiFiSettingsCommand;
        /// <summary>
        /// Its results are reported under CommandType.GetJsonConfigurationName and are requested
        /// through SendGetJsonStoredMatrixName.
        /// </summary>
        private readonly GetJsonConfigurationNameCommand getMatrixJsonStoredNameCommand;
        /// <summary>
        /// Reset, write and apply form the JSON upload chain. The reset yields the fragment size,
        /// the write sends fragments until BytesLeft is zero, and the apply ends the chain.
        /// </summary>
        private readonly ResetJsonSettingsCommand resetJsonSettingsCommand;
        private readonly WriteJsonSettingsCommand writeJsonSettingsCommand;
        private readonly ApplyJsonSettingsCommand applyJsonSettingsCommand;
        /// <summary>
        /// Reset and write form the calibration table upload chain. The reset response also carries
        /// the device's intensity data resolution, which is checked before any fragment is sent.
        /// </summary>
        private readonly ResetCalibrationTableCommand resetCalibrationTableCommand;
        private readonly WriteCalibrationTableCommand writeCalibrationTableCommand;
        private readonly ReadCalibrationTableCommand readCalibrationTableCommand;
        private readonly ReadCalibrationStatusCommand readCalibrationStatusCommand;
        private readonly WriteCalibrationStatusCommand writeCalibrationStatusCommand;

        /// <summary>
        /// Each block creates a command, subscribes its response handler and, where one exists, its
        /// timeout handler, then adds it to the inherited Commands list. Only CanStart and CanStop
        /// are given an explicit State here.
        /// </summary>
        public CommandManager( AppSettings appSettings )
            : base( appSettings )
        {
            startCommand = new StartCommand();
            startCommand.CommandResponse += new CommandResponseEventHandler( Event__CommandResponse__StartCommand );
            startCommand.CommandTimeout += new CommandTimeoutEventHandler( Event__CommandTimeout__StartCommand );
            Commands.Add( startCommand );

            stopCommand = new StopCommand();
            stopCommand.CommandResponse += new CommandResponseEventHandler( Event__CommandResponse__StopCommand );
            stopCommand.CommandTimeout += new CommandTimeoutEventHandler( Event__CommandTimeout__StopCommand );
            Commands.Add( stopCommand );

            dataSampleCommand = new DataSampleCommand();
            dataSampleCommand.CommandResponse += new CommandResponseEventHandler( Event__CommandResponse__DataSampleCommand );
            dataSampleCommand.CommandTimeout += new CommandTimeoutEventHandler( Event__CommandTimeout__DataSampleCommand );
            Commands.Add( dataSampleCommand );

            canStartCommand = new CanStartCommand();
            canStartCommand.CommandResponse += new CommandResponseEventHandler( Event__CommandResponse__CanStartCommand );
            // Set to WaitingResponse without any request being sent, and with no timeout handler.
            // Its response handler does not change the State, so it stays waiting for the lifetime
            // of this object as far as this class goes.
            canStartCommand.SetState( CommandState.WaitingResponse );
            Commands.Add( canStartCommand );

            canStopCommand = new CanStopCommand();
            canStopCommand.CommandResponse += new CommandResponseEventHandler( Event__CommandResponse__CanStopCommand );
            // Same setup as canStartCommand: waiting from the start and never freed here.
            canStopCommand.SetState( CommandState.WaitingResponse );
            Commands.Add( canStopCommand );

            readCanIdCommand = new ReadCanIdCommand();
            readCanIdCommand.CommandResponse += new CommandResponseEventHandler( Event__CommandResponse__ReadCanIdCommand );
            readCanIdCommand.CommandTimeout += new CommandTimeoutEventHandler( Event__CommandTimeout__ReadCanIdCommand );
            Commands.Add( readCanIdCommand );

            writeCanIdCommand = new WriteCanIdCommand();
            writeCanIdCommand.CommandResponse += new CommandResponseEventHandler( Event__CommandResponse__WriteCanIdCommand );
            writeCanIdCommand.CommandTimeout += new CommandTimeoutEventHandler( Event__CommandTimeout__WriteCanIdCommand );
            Commands.Add( writeCanIdCommand );

            // SelectedMatrixType is copied from appSettings.HardwareType once, at construction. No
            // other line of this class assigns it again.
            readDeviceSettingsCommand = new ReadDeviceSettingsCommand()
            {
                SelectedMatrixType = appSettings.HardwareType
            };
            readDeviceSettingsCommand.CommandResponse += new CommandResponseEventHandler( Event__CommandResponse__ReadSettingsCommand );
            readDeviceSettingsCommand.CommandTimeout += new CommandTimeoutEventHandler( Event__CommandTimeout__ReadSettingsCommand );
            Commands.Add( readDeviceSettingsCommand );

            writeDeviceSettingsCommand = new WriteDeviceSettingsCommand();
            writeDeviceSettingsCommand.CommandResponse += new CommandResponseEventHandler( Event__CommandResponse__WriteSettingsCommand );
            writeDeviceSettingsCommand.CommandTimeout += new CommandTimeoutEventHandler( Event__CommandTimeout__WriteSettingsCommand );
            Commands.Add( writeDeviceSettingsCommand );

            readFirmwareVersionCommand = new ReadFirmwareVersionCommand();
            readFirmwareVersionCommand.CommandResponse += new CommandResponseEventHandler( Event__CommandResponse__ReadFirmwareCommand );
            readFirmwareVersionCommand.CommandTimeout += new CommandTimeoutEventHandler( Event__CommandTimeout__ReadFirmwareCommand );
            Commands.Add( readFirmwareVersionCommand );

            writeFilterSettingsCommand = new WriteFilterSettingsCommand();
            writeFilterSettingsCommand.CommandResponse += new CommandResponseEventHandler( Event__CommandResponse__WriteFilterSettingsCommand );
            writeFilterSettingsCommand.CommandTimeout += new CommandTimeoutEventHandler( Event__CommandTimeout__WriteFilterSettingsCommand );
            Commands.Add( writeFilterSettingsCommand );

            readFilterSettingsCommand = new ReadFilterSettingsCommand();
            readFilterSettingsCommand.CommandResponse += new CommandResponseEventHandler( Event__CommandResponse__ReadFilterSettingsCommand );
            readFilterSettingsCommand.CommandTimeout += new CommandTimeoutEventHandler( Event__CommandTimeout__ReadFilterSettingsCommand );
            Commands.Add( readFilterSettingsCommand );

            writeWiFiSettingsCommand = new WriteWiFiSettingsCommand();
            writeWiFiSettingsCommand.CommandResponse += new CommandResponseEventHandler( Event__CommandResponse__WriteWiFiSettingsCommand );
            writeWiFiSettingsCommand.CommandTimeout += new CommandTimeoutEventHandler( Event__CommandTimeout__WriteWiFiSettingsCommand );
            Commands.Add( writeWiFiSettingsCommand );

            readWiFiSettingsCommand = new ReadWiFiSettingsCommand();
            readWiFiSettingsCommand.CommandResponse += new CommandResponseEventHandler( Event__CommandResponse__ReadWiFiSettingsCommand );
            readWiFiSettingsCommand.CommandTimeout += new CommandTimeoutEventHandler( Event__CommandTimeout__ReadWiFiSettingsCommand );
            Commands.Add( readWiFiSettingsCommand );

            getMatrixJsonStoredNameCommand = new GetJsonConfigurationNameCommand();
            getMatrixJsonStoredNameCommand.CommandResponse += new CommandResponseEventHandler( Event__CommandResponse__GetMatrixJsonStoredNameCommand );
            getMatrixJsonStoredNameCommand.CommandTimeout += new CommandTimeoutEventHandler( Event__CommandTimeout__GetMatrixJsonStoredNameCommand );
            Commands.Add( getMatrixJsonStoredNameCommand );

            resetJsonSettingsCommand = new ResetJsonSettingsCommand();
            resetJsonSettingsCommand.CommandResponse += new CommandResponseEventHandler( Event__CommandResponse__ResetJsonSettingsCommand );
            resetJsonSettingsCommand.CommandTimeout += new CommandTimeoutEventHandler( Event__CommandTimeout__ResetJsonSettingsCommand );
            Commands.Add( resetJsonSettingsCommand );

            writeJsonSettingsCommand = new WriteJsonSettingsCommand();
            writeJsonSettingsCommand.CommandResponse += new CommandResponseEventHandler( Event__CommandResponse__WriteJsonSettingsCommand );
            writeJsonSettingsCommand.CommandTimeout += new CommandTimeoutEventHandler( Event__CommandTimeout__WriteJsonSettingsCommand );
            Commands.Add( writeJsonSettingsCommand );

            applyJsonSettingsCommand = new ApplyJsonSettingsCommand();
            applyJsonSettingsCommand.CommandResponse += new CommandResponseEventHandler( Event__CommandResponse__ApplyJsonSettingsCommand );
            applyJsonSettingsCommand.CommandTimeout += new CommandTimeoutEventHandler( Event__CommandTimeout__ApplyJsonSettingsCommand );
            Commands.Add( applyJsonSettingsCommand );

            resetCalibrationTableCommand = new ResetCalibrationTableCommand();
            resetCalibrationTableCommand.CommandResponse += new CommandResponseEventHandler( Event__CommandResponse__ResetCalibrationTableCommand );
            resetCalibrationTableCommand.CommandTimeout += new CommandTimeoutEventHandler( Event__CommandTimeout__ResetCalibrationTableCommand );
            Commands.Add( resetCalibrationTableCommand );

            writeCalibrationTableCommand = new WriteCalibrationTableCommand();
            writeCalibrationTableCommand.CommandResponse += new CommandResponseEventHandler( Event__CommandResponse__WriteCalibrationTableCommand );
            writeCalibrationTableCommand.CommandTimeout += new CommandTimeoutEventHandler( Event__CommandTimeout__WriteCalibrationTableCommand );
            Commands.Add( writeCalibrationTableCommand );

            readCalibrationTableCommand = new ReadCalibrationTableCommand();
            readCalibrationTableCommand.CommandResponse += new CommandResponseEventHandler( Event__CommandResponse__ReadCalibrationTableCommand );
            readCalibrationTableCommand.CommandTimeout += new CommandTimeoutEventHandler( Event__CommandTimeout__ReadCalibrationTableCommand );
            Commands.Add( readCalibrationTableCommand );

            readCalibrationStatusCommand = new ReadCalibrationStatusCommand();
            readCalibrationStatusCommand.CommandResponse += new CommandResponseEventHandler( Event__CommandResponse__ReadCalibrationStatusCommand );
            readCalibrationStatusCommand.CommandTimeout += new CommandTimeoutEventHandler( Event__CommandTimeout__ReadCalibrationStatusCommand );
            Commands.Add( readCalibrationStatusCommand );

            writeCalibrationStatusCommand = new WriteCalibrationStatusCommand();
            writeCalibrationStatusCommand.CommandResponse += new CommandResponseEventHandler( Event__CommandResponse__WriteCalibrationStatusCommand );
            writeCalibrationStatusCommand.CommandTimeout += new CommandTimeoutEventHandler( Event__CommandTimeout__WriteCalibrationStatusCommand );
            Commands.Add( writeCalibrationStatusCommand );
        }

        #region Commands notifications

        /// <summary>
        /// Marks the command Finished before notifying. A listener that reacts by calling SendStart
        /// again is therefore not turned away by the busy check. The payload is forwarded whatever
        /// its type.
        /// </summary>
        private void Event__CommandResponse__StartCommand( ACommand sender, object data )
        {
            startCommand.SetState( CommandState.Finished );
            OnCommmandResultObtained( CommandType.Start, CommandResultType.Response, data );
        }

        /// <summary>
        /// A timeout frees the command the same way a response does and reports Timeout with null
        /// data. Every timeout handler below follows this pattern, except those for the data sample
        /// command and the calibration table read.
        /// </summary>
        private void Event__CommandTimeout__StartCommand( ACommand sender )
        {
            startCommand.SetState( CommandState.Finished );
            OnCommmandResultObtained( CommandType.Start, CommandResultType.Timeout, null );
        }

        /// <summary>
        /// Frees the command whatever the payload, but acts only on a bool answer. Sample
        /// processing is switched off before listeners hear the stop result. A payload of any other
        /// type raises no notification.
        /// </summary>
        private void Event__CommandResponse__StopCommand( ACommand sender, object data )
        {
            stopCommand.SetState( CommandState.Finished );
            if( data is bool )
            {
                DisableDataSamplesProcessing();
                OnCommmandResultObtained( CommandType.Stop, CommandResultType.Response, data );
            }
        }

        private void Event__CommandTimeout__StopCommand( ACommand sender )
        {
            stopCommand.SetState( CommandState.Finished );
            OnCommmandResultObtained( CommandType.Stop, CommandResultType.Timeout, null );
        }

        /// <summary>
        /// Leaves the command's State untouched so it keeps receiving. Each DataSamplePackage
        /// payload gives one notification, and any other payload is ignored.
        /// </summary>
        private void Event__CommandResponse__DataSampleCommand( ACommand sender, object data )
        {
            if( data is DataSamplePackage )
            {
                OnCommmandResultObtained( CommandType.DataSample, CommandResultType.Response, data );
            }
        }

        /// <summary>
        /// Reports Timeout without setting Finished, so sample processing stays enabled after a
        /// timeout.
        /// </summary>
        private void Event__CommandTimeout__DataSampleCommand( ACommand sender )
        {
            OnCommmandResultObtained( CommandType.DataSample, CommandResultType.Timeout, null );
        }

        /// <summary>
        /// Forwards the payload unchanged and leaves the State in WaitingResponse.
        /// </summary>
        private void Event__CommandResponse__CanStartCommand( ACommand sender, object data )
        {
            OnCommmandResultObtained( CommandType.CanStart, CommandResultType.Response, data );
        }

        /// <summary>
        /// The payload is discarded. Listeners receive null data and learn only that a CanStop
        /// response occurred.
        /// </summary>
        private void Event__CommandResponse__CanStopCommand( ACommand sender, object data )
        {
            OnCommmandResultObtained( CommandType.CanStop, CommandResultType.Response, null );
        }

        /// <summary>
        /// Typical read handler: set Finished first, then check the type. A CANID is forwarded. Any
        /// other payload frees the command with no notification, so a listener waiting for
        /// ReadCanId hears nothing.
        /// </summary>
        private void Event__CommandResponse__ReadCanIdCommand( ACommand sender, object data )
        {
            readCanIdCommand.SetState( CommandState.Finished );
            if( data is CANID )
            {
                OnCommmandResultObtained( CommandType.ReadCanId, CommandResultType.Response, data );
            }
        }

        private void Event__CommandTimeout__ReadCanIdCommand( ACommand sender )
        {
            readCanIdCommand.SetState( CommandState.Finished );
            OnCommmandResultObtained( CommandType.ReadCanId, CommandResultType.Timeout, null );
        }

        /// <summary>
        /// Forwards any bool, true or false, as a Response. Listeners must read the value to tell
        /// the two outcomes apart.
        /// </summary>
        private void Event__CommandResponse__WriteCanIdCommand( ACommand sender, object data )
        {
            writeCanIdCommand.SetState( CommandState.Finished );
            if( data is bool )
            {
                OnCommmandResultObtained( CommandType.WriteCanId, CommandResultType.Response, data );
            }
        }

        private void Event__CommandTimeout__WriteCanIdCommand( ACommand sender )
        {
            writeCanIdCommand.SetState( CommandState.Finished );
            OnCommmandResultObtained( CommandType.WriteCanId, CommandResultType.Timeout, null );
        }

        /// <summary>
        /// Only a PassiveMatrixDeviceSettings payload passes the type check. Other payloads free
        /// the command without a notification.
        /// </summary>
        private void Event__CommandResponse__ReadSettingsCommand( ACommand sender, object data )
        {
            readDeviceSettingsCommand.SetState( CommandState.Finished );
            if( data is PassiveMatrixDeviceSettings )
            {
                OnCommmandResultObtained( CommandType.ReadDeviceSettings, CommandResultType.Response, data );
            }
        }

        private void Event__CommandTimeout__ReadSettingsCommand( ACommand sender )
        {
            readDeviceSettingsCommand.SetState( CommandState.Finished );
            OnCommmandResultObtained( CommandType.ReadDeviceSettings, CommandResultType.Timeout, null );
        }

        /// <summary>
        /// Same shape as the CAN ID write: any bool is reported, and any other payload is silently
        /// dropped.
        /// </summary>
        private void Event__CommandResponse__WriteSettingsCommand( ACommand sender, object data )
        {
            writeDeviceSettingsCommand.SetState( CommandState.Finished );
            if( data is bool )
            {
                OnCommmandResultObtained( CommandType.WriteDeviceSettings, CommandResultType.Response, data );
            }
        }

        private void Event__CommandTimeout__WriteSettingsCommand( ACommand sender )
        {
            writeDeviceSettingsCommand.SetState( CommandState.Finished );
            OnCommmandResultObtained( CommandType.WriteDeviceSettings, CommandResultType.Timeout, null );
        }

        /// <summary>
        /// The firmware version arrives as a string. Any other payload ends the request without a
        /// notification.
        /// </summary>
        private void Event__CommandResponse__ReadFirmwareCommand( ACommand sender, object data )
        {
            readFirmwareVersionCommand.SetState( CommandState.Finished );
            if( data is string )
            {
                OnCommmandResultObtained( CommandType.ReadFirmwareVersion, CommandResultType.Response, data );
            }
        }

        private void Event__CommandTimeout__ReadFirmwareCommand( ACommand sender )
        {
            readFirmwareVersionCommand.SetState( CommandState.Finished );
            OnCommmandResultObtained( CommandType.ReadFirmwareVersion, CommandResultType.Timeout, null );
        }

        /// <summary>
        /// Any bool is reported. A non-bool payload leaves listeners without a result even though
        /// the command is freed.
        /// </summary>
        private void Event__CommandResponse__WriteFilterSettingsCommand( ACommand sender, object data )
        {
            writeFilterSettingsCommand.SetState( CommandState.Finished );
            if( data is bool )
            {
                OnCommmandResultObtained( CommandType.WriteFilterSettings, CommandResultType.Response, data );
            }
        }

        private void Event__CommandTimeout__WriteFilterSettingsCommand( ACommand sender )
        {
            writeFilterSettingsCommand.SetState( CommandState.Finished );
            OnCommmandResultObtained( CommandType.WriteFilterSettings, CommandResultType.Timeout, null );
        }

        /// <summary>
        /// Only a FilterSettings payload is forwarded.
        /// </summary>
        private void Event__CommandResponse__ReadFilterSettingsCommand( ACommand sender, object data )
        {
            readFilterSettingsCommand.SetState( CommandState.Finished );
            if( data is FilterSettings )
            {
                OnCommmandResultObtained( CommandType.ReadFilterSettings, CommandResultType.Response, data );
            }
        }

        private void Event__CommandTimeout__ReadFilterSettingsCommand( ACommand sender )
        {
            readFilterSettingsCommand.SetState( CommandState.Finished );
            OnCommmandResultObtained( CommandType.ReadFilterSettings, CommandResultType.Timeout, null );
        }

        /// <summary>
        /// Only a WiFiSettings payload is forwarded. Other payloads free the command silently.
        /// </summary>
        private void Event__CommandResponse__ReadWiFiSettingsCommand( ACommand sender, object data )
        {
            readWiFiSettingsCommand.SetState( CommandState.Finished );
            if( data is WiFiSettings )
            {
                OnCommmandResultObtained( CommandType.ReadWiFiSettings, CommandResultType.Response, data );
            }
        }

        private void Event__CommandTimeout__ReadWiFiSettingsCommand( ACommand sender )
        {
            readWiFiSettingsCommand.SetState( CommandState.Finished );
            OnCommmandResultObtained( CommandType.ReadWiFiSettings, CommandResultType.Timeout, null );
        }

        /// <summary>
        /// Any bool answer to the Wi-Fi write is forwarded as a Response.
        /// </summary>
        private void Event__CommandResponse__WriteWiFiSettingsCommand( ACommand sender, object data )
        {
            writeWiFiSettingsCommand.SetState( CommandState.Finished );
            if( data is bool )
            {
                OnCommmandResultObtained( CommandType.WriteWiFiSettings, CommandResultType.Response, data );
            }
        }

        private void Event__CommandTimeout__WriteWiFiSettingsCommand( ACommand sender )
        {
            writeWiFiSettingsCommand.SetState( CommandState.Finished );
            OnCommmandResultObtained( CommandType.WriteWiFiSettings, CommandResultType.Timeout, null );
        }

        /// <summary>
        /// The stored configuration name is expected as a string. Other payloads are dropped after
        /// the command is freed.
        /// </summary>
        private void Event__CommandResponse__GetMatrixJsonStoredNameCommand( ACommand sender, object data )
        {
            getMatrixJsonStoredNameCommand.SetState( CommandState.Finished );
            if( data is string )
            {
                OnCommmandResultObtained( CommandType.GetJsonConfigurationName, CommandResultType.Response, data );
            }
        }

        private void Event__CommandTimeout__GetMatrixJsonStoredNameCommand( ACommand sender )
        {
            getMatrixJsonStoredNameCommand.SetState( CommandState.Finished );
            OnCommmandResultObtained( CommandType.GetJsonConfigurationName, CommandResultType.Timeout, null );
        }

        /// <summary>
        /// The int payload is the largest fragment size the device accepts. In auto-start mode the
        /// size goes to the write command and the first fragment is sent, and no ResetJsonSettings
        /// notification is raised. Listeners then hear about the upload only through a later
        /// timeout or the ApplyJsonSettings result. Without auto-start the size itself is reported.
        /// A payload that is not an int raises no notification.
        /// </summary>
        private void Event__CommandResponse__ResetJsonSettingsCommand( ACommand sender, object data )
        {
            resetJsonSettingsCommand.SetState( CommandState.Finished );
            if( data is int maximumFragmentSize )
            {
                if( resetJsonSettingsCommand.WriteAutoStart )
                {
                    // The fragment size must be set before the first SendWriteJsonSettings,
                    // because the write command builds its fragments from it.
                    writeJsonSettingsCommand.MaximumFragmentSize = maximumFragmentSize;
                    // When BytesLeft is already zero here, neither a fragment nor the apply
                    // command is sent, and no notification follows.
                    if( writeJsonSettingsCommand.BytesLeft > 0 )
                    {
                        SendWriteJsonSettings();
                    }
                }
                else
                {
                    OnCommmandResultObtained( CommandType.ResetJsonSettings, CommandResultType.Response, data );
                }
            }
        }

        private void Event__CommandTimeout__ResetJsonSettingsCommand( ACommand sender )
        {
            resetJsonSettingsCommand.SetState( CommandState.Finished );
            OnCommmandResultObtained( CommandType.ResetJsonSettings, CommandResultType.Timeout, null );
        }

        /// <summary>
        /// A true acknowledgement triggers the next step of the chain. For example, true with
        /// BytesLeft 40 sends another fragment, and true with BytesLeft 0 sends ApplyJsonSettings.
        /// False, or a payload that is not a bool, ends the chain without any notification.
        /// </summary>
        private void Event__CommandResponse__WriteJsonSettingsCommand( ACommand sender, object data )
        {
            // Set Finished before SendWriteJsonSettings runs below. Its wait loop exits at once
            // only because the State was changed here.
            writeJsonSettingsCommand.SetState( CommandState.Finished );
            if( data is bool completed )
            {
                if( completed )
                {
                    if( writeJsonSettingsCommand.BytesLeft > 0 )
                    {
                        SendWriteJsonSettings();
                    }
                    else
                    {
                        SendApplyJsonSettings();
                    }
                }
            }
        }

        /// <summary>
        /// This timeout is the only place in this class that raises a WriteJsonSettings
        /// notification. A successful write is reported later as ApplyJsonSettings.
        /// </summary>
        private void Event__CommandTimeout__WriteJsonSettingsCommand( ACommand sender )
        {
            writeJsonSettingsCommand.SetState( CommandState.Finished );
            OnCommmandResultObtained( CommandType.WriteJsonSettings, CommandResultType.Timeout, null );
        }

        /// <summary>
        /// Last link of the JSON chain. Its bool answer is the result a caller of
        /// StartWriteJsonSettings receives.
        /// </summary>
        private void Event__CommandResponse__ApplyJsonSettingsCommand( ACommand sender, object data )
        {
            applyJsonSettingsCommand.SetState( CommandState.Finished );
            if( data is bool )
            {
                OnCommmandResultObtained( CommandType.ApplyJsonSettings, CommandResultType.Response, data );
            }
        }

        /// <summary>
        /// A timeout at the apply step ends the upload with a Timeout of type ApplyJsonSettings.
        /// </summary>
        private void Event__CommandTimeout__ApplyJsonSettingsCommand( ACommand sender )
        {
            applyJsonSettingsCommand.SetState( CommandState.Finished );
            OnCommmandResultObtained( CommandType.ApplyJsonSettings, CommandResultType.Timeout, null );
        }

        /// <summary>
        /// The int[] payload must hold at least two elements. Element 0 is the fragment size and
        /// element 1 is the device's intensity data resolution; both are read before the mode is
        /// checked.
        /// </summary>
        private void Event__CommandResponse__ResetCalibrationTableCommand( ACommand sender, object data )
        {
            resetCalibrationTableCommand.SetState( CommandState.Finished );
            if( data is int[] infoArray )
            {
                int maximumFragmentSize = infoArray[0];
                int intensityDataResolution = infoArray[1];

                if( resetCalibrationTableCommand.WriteAutoStart )
                {
                    // In auto-start mode the stored table is checked against the device resolution
                    // before any fragment goes out. If it does not fit, an error text is reported
                    // as a ResetCalibrationTable Response. The payload is then a string rather
                    // than the usual array, so listeners must check its type.
                    if( !writeCalibrationTableCommand.IsDataResolutionCompatible( intensityDataResolution ) )
                    {
                        OnCommmandResultObtained( CommandType.ResetCalibrationTable, CommandResultType.Response, "The resolution of the calibration table data is bigger than the device can support" );
                        return;
                    }

                    // The fragment size is handed to the write command before the first fragment
                    // is built.
                    writeCalibrationTableCommand.MaximumFragmentSize = maximumFragmentSize;
                    if( writeCalibrationTableCommand.BytesLeft > 0 )
                    {
                        SendWriteCalibrationTable();
                    }
                    else
                    {
                        // When there is nothing to send, success is reported at once as a
                        // WriteCalibrationTable Response of true, and no write command goes out.
                        OnCommmandResultObtained( CommandType.WriteCalibrationTable, CommandResultType.Response, true );
                    }
                }
                else
                {
                    // Without auto-start the whole info array is reported, so listeners can read
                    // both values.
                    OnCommmandResultObtained( CommandType.ResetCalibrationTable, CommandResultType.Response, data );
                }
            }
        }

        /// <summary>
        /// A reset timeout also ends any pending auto-start upload, because the write step is
        /// started only from the reset response.
        /// </summary>
        private void Event__CommandTimeout__ResetCalibrationTableCommand( ACommand sender )
        {
            resetCalibrationTableCommand.SetState( CommandState.Finished );
            OnCommmandResultObtained( CommandType.ResetCalibrationTable, CommandResultType.Timeout, null );
        }

        /// <summary>
        /// Only frees the command. No notification is raised, so listeners get neither a Timeout
        /// nor a Response for this read.
        /// </summary>
        private void Event__CommandTimeout__ReadCalibrationTableCommand( ACommand sender )
        {
            readCalibrationTableCommand.SetState( CommandState.Finished );
        }

        /// <summary>
        /// A bool payload is ignored and leaves the command in WaitingResponse. A
        /// CalibrationStatesCollection frees the command and is reported as the table. Any other
        /// payload frees the command without a notification.
        /// </summary>
        private void Event__CommandResponse__ReadCalibrationTableCommand( ACommand sender, object data )
        {
            if( data is bool )
            {
            }
            else if( data is CalibrationStatesCollection )
            {
                readCalibrationTableCommand.SetState( CommandState.Finished );
                OnCommmandResultObtained( CommandType.ReadCalibrationTable, CommandResultType.Response, data );
            }
            else
                readCalibrationTableCommand.SetState( CommandState.Finished );
        }

        /// <summary>
        /// This works like the JSON fragment loop: a true acknowledgement sends the next fragment,
        /// and the final one reports a WriteCalibrationTable response of true. Any other answer
        /// stops the upload and is reported as the response.
        /// </summary>
        private void Event__CommandResponse__WriteCalibrationTableCommand( ACommand sender, object data )
        {
            // Set Finished first, so the wait loop in SendWriteCalibrationTable exits at once when
            // the next fragment is sent from here.
            writeCalibrationTableCommand.SetState( CommandState.Finished );
            if( data is bool completed )
            {
                if( completed )
                {
                    if( writeCalibrationTableCommand.BytesLeft > 0 )
                    {
                        SendWriteCalibrationTable();
                    }
                    else
                    {
                        OnCommmandResultObtained( CommandType.WriteCalibrationTable, CommandResultType.Response, true );
                    }
                    // Without this return, each acknowledged fragment would also reach the report
                    // below as a Response of true. Listeners would take the upload as finished
                    // after the first fragment.
                    return;
                }
            }
            OnCommmandResultObtained( CommandType.WriteCalibrationTable, CommandResultType.Response, data );
        }

        /// <summary>
        /// A timeout on any fragment ends the table upload with a WriteCalibrationTable Timeout. No
        /// further fragments are sent.
        /// </summary>
        private void Event__CommandTimeout__WriteCalibrationTableCommand( ACommand sender )
        {
            writeCalibrationTableCommand.SetState( CommandState.Finished );
            OnCommmandResultObtained( CommandType.WriteCalibrationTable, CommandResultType.Timeout, null );
        }

        /// <summary>
        /// Only a true answer is reported. False, or a non-bool payload, frees the command with no
        /// notification.
        /// </summary>
        private void Event__CommandResponse__WriteCalibrationStatusCommand( ACommand sender, object data )
        {
            writeCalibrationStatusCommand.SetState( CommandState.Finished );
            if( data is bool completed )
            {
                if( completed )
                {
                    OnCommmandResultObtained( CommandType.WriteCalibrationStatus, CommandResultType.Response, data );
                }
            }
        }

        private void Event__CommandTimeout__WriteCalibrationStatusCommand( ACommand sender )
        {
            writeCalibrationStatusCommand.SetState( CommandState.Finished );
            OnCommmandResultObtained( CommandType.WriteCalibrationStatus, CommandResultType.Timeout, null );
        }

        /// <summary>
        /// Only a CalibrationStatus payload is forwarded after the command is freed.
        /// </summary>
        private void Event__CommandResponse__ReadCalibrationStatusCommand( ACommand sender, object data )
        {
            readCalibrationStatusCommand.SetState( CommandState.Finished );
            if( data is CalibrationStatus )
            {
                OnCommmandResultObtained( CommandType.ReadCalibrationStatus, CommandResultType.Response, data );
            }
        }

        /// <summary>
        /// Same timeout pattern as the other commands.
        /// </summary>
        private void Event__CommandTimeout__ReadCalibrationStatusCommand( ACommand sender )
        {
            readCalibrationStatusCommand.SetState( CommandState.Finished );
            OnCommmandResultObtained( CommandType.ReadCalibrationStatus, CommandResultType.Timeout, null );
        }

        #endregion

        #region Module commands management

        /// <summary>
        /// The only line in this class that puts the data sample command into WaitingResponse.
        /// Samples keep being reported until DisableDataSamplesProcessing runs, which the bool Stop
        /// response does on its own.
        /// </summary>
        public override void EnableDataSamplesProcessing()
        {
            dataSampleCommand.SetState( CommandState.WaitingResponse );
        }

        /// <summary>
        /// Called by the Stop response handler as well as from outside. A data sample timeout does
        /// not call it.
        /// </summary>
        public override void DisableDataSamplesProcessing()
        {
            dataSampleCommand.SetState( CommandState.Finished );
        }

        /// <summary>
        /// If a Start is already pending, the call is dropped without any notification. After a
        /// failed connection the command State is left unchanged, so a later call can try again.
        /// </summary>
        public override void SendStart()
        {
            if( startCommand.State == CommandState.WaitingResponse )
                return;

            // Connect is called on every send rather than once. Success is judged only by
            // IsConnected afterwards.
            Source.Connect( false );

            if( !Source.IsConnected )
            {
                OnSourceConnectionFinished( SourceEventType.Error, false );
                return;
            }

            // WaitingResponse is set before Write, so a response handled during or soon after the
            // write sets Finished last instead of being overwritten. A second SendStart made in
            // the meantime is turned away.
            startCommand.SetState( CommandState.WaitingResponse );
            Source.Write( startCommand.ToByteArray() );
        }

        /// <summary>
        /// Same path as SendStart. Sample processing is turned off when the bool stop response
        /// arrives, not here.
        /// </summary>
        public override void SendStop()
        {
            if( stopCommand.State == CommandState.WaitingResponse )
                return;

            Source.Connect( false );

            if( !Source.IsConnected )
            {
                OnSourceConnectionFinished( SourceEventType.Error, false );
                return;
            }

            stopCommand.SetState( CommandState.WaitingResponse );
            Source.Write( stopCommand.ToByteArray() );
        }

        /// <summary>
        /// Same busy check and connection path. The CAN ID comes back through the ReadCanId
        /// response handler.
        /// </summary>
        public void SendGetCanId()
        {
            if( readCanIdCommand.State == CommandState.WaitingResponse )
                return;

            Source.Connect( false );

            if( !Source.IsConnected )
            {
                OnSourceConnectionFinished( SourceEventType.Error, false );
                return;
            }

            readCanIdCommand.SetState( CommandState.WaitingResponse );
            Source.Write( readCanIdCommand.ToByteArray() );
        }

        public void SendSetCanId( CANID newId )
        {
            if( writeCanIdCommand.State == CommandState.WaitingResponse )
                return;

            Source.Connect( false );

            if( !Source.IsConnected )
            {
                OnSourceConnectionFinished( SourceEventType.Error, false );
                return;
            }

            // The new ID is stored only after the busy and connection checks pass. A dropped call
            // therefore leaves the pending write with its earlier ID.
            writeCanIdCommand.ID = newId;
            writeCanIdCommand.SetState( CommandState.WaitingResponse );
            Source.Write( writeCanIdCommand.ToByteArray() );
        }

        public void SendReadDeviceSettings()
        {
            if( readDeviceSettingsCommand.State == CommandState.WaitingResponse )
                return;

            Source.Connect( false );

            if( !Source.IsConnected )
            {
                OnSourceConnectionFinished( SourceEventType.Error, false );
                return;
            }

            readDeviceSettingsCommand.SetState( CommandState.WaitingResponse );
            Source.Write( readDeviceSettingsCommand.ToByteArray() );
        }

        /// <summary>
        /// The read path forwards only PassiveMatrixDeviceSettings, while this write takes any
        /// DeviceSettings.
        /// </summary>
        public void SendSetSettings( DeviceSettings deviceSettings )
        {
            if( writeDeviceSettingsCommand.State == CommandState.WaitingResponse )
                return;

            Source.Connect( false );

            if( !Source.IsConnected )
            {
                OnSourceConnectionFinished( SourceEventType.Error, false );
                return;
            }

            // Settings are stored on the command just before serialization, so ToByteArray builds
            // the bytes from this call's value.
            writeDeviceSettingsCommand.DeviceSettings = deviceSettings;
            writeDeviceSettingsCommand.SetState( CommandState.WaitingResponse );
            Source.Write( writeDeviceSettingsCommand.ToByteArray() );
        }

        public void SendGetFirmwareVersion()
        {
            if( readFirmwareVersionCommand.State == CommandState.WaitingResponse )
                return;

            Source.Connect( false );

            if( !Source.IsConnected )
            {
                OnSourceConnectionFinished( SourceEventType.Error, false );
                return;
            }

            readFirmwareVersionCommand.SetState( CommandState.WaitingResponse );
            Source.Write( readFirmwareVersionCommand.ToByteArray() );
        }

        /// <summary>
        /// The filter settings object is attached to the command only on the path that actually
        /// writes.
        /// </summary>
        public void SendSetFilterSettings( FilterSettings filterSettings )
        {
            if( writeFilterSettingsCommand.State == CommandState.WaitingResponse )
                return;

            Source.Connect( false );

            if( !Source.IsConnected )
            {
                OnSourceConnectionFinished( SourceEventType.Error, false );
                return;
            }

            // Stored on the command right before the bytes are built from it.
            writeFilterSettingsCommand.FilterSettings = filterSettings;
            writeFilterSettingsCommand.SetState( CommandState.WaitingResponse );
            Source.Write( writeFilterSettingsCommand.ToByteArray() );
        }

        public void SendGetFilterSettings()
        {
            if( readFilterSettingsCommand.State == CommandState.WaitingResponse )
                return;

            Source.Connect( false );

            if( !Source.IsConnected )
            {
                OnSourceConnectionFinished( SourceEventType.Error, false );
                return;
            }

            readFilterSettingsCommand.SetState( CommandState.WaitingResponse );
            Source.Write( readFilterSettingsCommand.ToByteArray() );
        }

        public void SendSetWiFiSettings( WiFiSettings wifiSettings )
        {
            if( writeWiFiSettingsCommand.State == CommandState.WaitingResponse )
                return;

            Source.Connect( false );

            if( !Source.IsConnected )
            {
                OnSourceConnectionFinished( SourceEventType.Error, false );
                return;
            }

            // As with the other writes, the settings are attached only after the connection
            // succeeded.
            writeWiFiSettingsCommand.WiFiSettings = wifiSettings;
            writeWiFiSettingsCommand.SetState( CommandState.WaitingResponse );
            Source.Write( writeWiFiSettingsCommand.ToByteArray() );
        }

        public void SendGetWiFiSettings()
        {
            if( readWiFiSettingsCommand.State == CommandState.WaitingResponse )
                return;

            Source.Connect( false );

            if( !Source.IsConnected )
            {
                OnSourceConnectionFinished( SourceEventType.Error, false );
                return;
            }

            readWiFiSettingsCommand.SetState( CommandState.WaitingResponse );
            Source.Write( readWiFiSettingsCommand.ToByteArray() );
        }

        public void SendGetJsonStoredMatrixName()
        {
            if( getMatrixJsonStoredNameCommand.State == CommandState.WaitingResponse )
                return;

            Source.Connect( false );

            if( !Source.IsConnected )
            {
                OnSourceConnectionFinished( SourceEventType.Error, false );
                return;
            }

            getMatrixJsonStoredNameCommand.SetState( CommandState.WaitingResponse );
            Source.Write( getMatrixJsonStoredNameCommand.ToByteArray() );
        }

        /// <summary>
        /// Entry point for a JSON upload. The string is stored on the write command, then a reset
        /// with auto-start asks the device for its fragment size, and the rest runs from the
        /// response handlers. The string is replaced even when the reset call returns early because
        /// a reset is already pending.
        /// </summary>
        public void StartWriteJsonSettings( string jsonString )
        {
            writeJsonSettingsCommand.CommandJsonString = jsonString;
            SendResetJsonSettings( true );
        }

        /// <summary>
        /// Called with the default false, it only resets and reports the fragment size as a
        /// ResetJsonSettings Response.
        /// </summary>
        public void SendResetJsonSettings( bool writeCommandAutoStart = false )
        {
            if( resetJsonSettingsCommand.State == CommandState.WaitingResponse )
                return;

            Source.Connect( false );
            if( !Source.IsConnected )
            {
                OnSourceConnectionFinished( SourceEventType.Error, false );
                // Unlike most Send methods, a failed connection here also raises a
                // ResetJsonSettings Timeout. A caller of StartWriteJsonSettings therefore still
                // receives a result for the upload.
                OnCommmandResultObtained( CommandType.ResetJsonSettings, CommandResultType.Timeout, null );
                return;
            }

            resetJsonSettingsCommand.SetState( CommandState.WaitingResponse );
            // The mode is stored before Write, so the response handler sees the mode of this
            // request and not a previous one.
            resetJsonSettingsCommand.WriteAutoStart = writeCommandAutoStart;
            Source.Write( resetJsonSettingsCommand.ToByteArray() );
        }

        /// <summary>
        /// Sends the next fragment. Instead of dropping a call while a fragment is pending, it
        /// blocks the calling thread in 100 ms steps until a handler sets the command Finished.
        /// When called from the response handler, the loop ends at once.
        /// </summary>
        public void SendWriteJsonSettings()
        {
            while( writeJsonSettingsCommand.State == CommandState.WaitingResponse )
                Thread.Sleep( 100 );

            Source.Connect( false );

            if( !Source.IsConnected )
            {
                OnSourceConnectionFinished( SourceEventType.Error, false );
                // After a failed connection the chain stops with only the source error reported.
                // No WriteJsonSettings notification follows.
                return;
            }

            writeJsonSettingsCommand.SetState( CommandState.WaitingResponse );
            Source.Write( writeJsonSettingsCommand.ToByteArray() );
        }

        /// <summary>
        /// Sent from the write response handler when BytesLeft reaches zero. It can also be called
        /// directly, with the usual busy check.
        /// </summary>
        public void SendApplyJsonSettings()
        {
            if( applyJsonSettingsCommand.State == CommandState.WaitingResponse )
                return;

            Source.Connect( false );

            if( !Source.IsConnected )
            {
                OnSourceConnectionFinished( SourceEventType.Error, false );
                return;
            }

            applyJsonSettingsCommand.SetState( CommandState.WaitingResponse );
            Source.Write( applyJsonSettingsCommand.ToByteArray() );
        }

        /// <summary>
        /// Called with the default false, it reports the info array. With true, as from
        /// StartWriteCalibrationTable, the resolution check and the fragment upload follow in the
        /// handlers.
        /// </summary>
        public void SendResetCalibrationTable( bool writeCommandAutoStart = false )
        {
            if( resetCalibrationTableCommand.State == CommandState.WaitingResponse )
                return;

            Source.Connect( false );

            if( !Source.IsConnected )
            {
                OnSourceConnectionFinished( SourceEventType.Error, false );
                // As with the JSON reset, a failed connection also yields a ResetCalibrationTable
                // Timeout, so the upload caller gets a result.
                OnCommmandResultObtained( CommandType.ResetCalibrationTable, CommandResultType.Timeout, null );
                return;
            }

            resetCalibrationTableCommand.SetState( CommandState.WaitingResponse );
            // Stored before Write so the reset response handler picks the right branch for this
            // request.
            resetCalibrationTableCommand.WriteAutoStart = writeCommandAutoStart;
            Source.Write( resetCalibrationTableCommand.ToByteArray() );
        }

        /// <summary>
        /// Waits in 100 ms steps while a fragment is pending instead of returning. The response
        /// handler frees the command before calling here, so the loop ends immediately on that
        /// path.
        /// </summary>
        public void SendWriteCalibrationTable()
        {
            while( writeCalibrationTableCommand.State == CommandState.WaitingResponse )
                Thread.Sleep( 100 );

            Source.Connect( false );

            if( !Source.IsConnected )
            {
                OnSourceConnectionFinished( SourceEventType.Error, false );
                return;
            }

            writeCalibrationTableCommand.SetState( CommandState.WaitingResponse );
            Source.Write( writeCalibrationTableCommand.ToByteArray() );
        }

        /// <summary>
        /// The result may span several responses. See the read table response handler for which
        /// payloads end the request.
        /// </summary>
        public void SendReadCalibrationTable()
        {
            if( readCalibrationTableCommand.State == CommandState.WaitingResponse )
                return;

            Source.Connect( false );

            if( !Source.IsConnected )
            {
                OnSourceConnectionFinished( SourceEventType.Error, false );
                return;
            }

            readCalibrationTableCommand.SetState( CommandState.WaitingResponse );
            // StartReading runs after the State is set and before the bytes are built, on every
            // new read request.
            readCalibrationTableCommand.StartReading();
            Source.Write( readCalibrationTableCommand.ToByteArray() );
        }

        /// <summary>
        /// Entry point for a table upload. The table is stored, then a reset with auto-start is
        /// sent. The resolution check and the fragment loop run in the reset and write handlers.
        /// </summary>
        public void StartWriteCalibrationTable( CalibrationStatesCollection calibrationTable )
        {
            writeCalibrationTableCommand.CalibrationTable = calibrationTable;
            SendResetCalibrationTable( true );
        }

        /// <summary>
        /// Has no busy check, so each call writes the request again even while one is pending, and
        /// sets WaitingResponse anew.
        /// </summary>
        public void SendReadCalibrationStatus()
        {
            Source.Connect( false );
            if( !Source.IsConnected )
            {
                OnSourceConnectionFinished( SourceEventType.Error, false );
                return;
            }

            readCalibrationStatusCommand.SetState( CommandState.WaitingResponse );
            Source.Write( readCalibrationStatusCommand.ToByteArray() );
        }

        /// <summary>
        /// Also has no busy check. On a failed connection, OnSourceConnectionFinished is called
        /// with true as its second argument, where the other Send methods pass false.
        /// </summary>
        public void SendWriteCalibrationStatus( CalibrationStatus calibrationStatus )
        {
            Source.Connect( false );
            if( !Source.IsConnected )
            {
                OnSourceConnectionFinished( SourceEventType.Error, true );
                return;
            }

            // The status is stored right before the bytes are built, so each call serializes its
            // own argument.
            writeCalibrationStatusCommand.CalibrationStatus = calibrationStatus;
            writeCalibrationStatusCommand.SetState( CommandState.WaitingResponse );
            Source.Write( writeCalibrationStatusCommand.ToByteArray() );
        }

        #endregion
    }
}
