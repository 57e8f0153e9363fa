/*
 * Drives a board over the universal-matrix protocol. The constructor creates one instance of each
 * command, registers it with the base list and binds its events to handlers that report a
 * CommandType and result through OnCommmandResultObtained. Every request follows one pattern:
 * refuse if that command is already waiting, connect the source, report SourceEventType.Error and
 * stop on failure, otherwise arm the command with WaitingResponse and then write its bytes. The
 * ping, wait and info-message commands are armed at construction and never written here. Writes to
 * files and the global configuration go out in chunks, each true acknowledgement triggering the
 * next through ContinueSendFileData.
 */
using TalvaBex.DataSource.Commands;
using TalvaBex.DeviceSession;
using TalvaBex.Enumerations;
using TalvaBex.Settings;
using TalvaBex.UniversalBoardSettings;
using System;

namespace TalvaBex.DataSource
{
    public class UniversalCommandManager : CommandManagerBase
    {
        /// <summary>
        /// Each command is created once and reused for every request of its kind, so its State also
        /// blocks a second request of that kind while the first still waits.
        /// </summary>
        private UniversalMatrixStartSessionCommand universalStartCommand;

        private UniversalMatrixStopSessionCommand universalStopCommand;

        private UniversalMatrixDataSampleCommand universalDataSampleCommand;

        private UniversalMatrixReadGlobalConfigurationCommand readGlobalConfigurationCommand;

        private UniversalMatrixWriteGlobalConfigurationCommand writeGlobalConfigurationCommand;

        private UniversalMatrixReadFileCommand readFileCommand;

        private UniversalMatrixWriteFileCommand writeFileCommand;
        private UniversalMatrixDeleteFileCommand universalDeleteFileCommand;
        private UniversalMatrixWaitCommand universalMatrixWaitCommand;
        private UniversalMatrixInfoMessageCommand universalMatrixInfoMessageCommand;
        private UniversalMatrixBoardPingCommand universalMatrixBoardPingCommand;

        /// <summary>
        /// The base constructor runs first, so the source is connected, or has failed to connect,
        /// before any command exists.
        /// </summary>
        public UniversalCommandManager(AppSettings appSettings) : base(appSettings)
        {
            //создание команды UniversalMatrixStartSessionCommand
            universalStartCommand = new UniversalMatrixStartSessionCommand();
            universalStartCommand.CommandResponse += Event__CommandResponse__StartCommand;
            universalStartCommand.CommandTimeout += Event__CommandTimeout__StartCommand;
            // Registration order is the order in which Parse tries the commands on each package,
            // starting here.
            Commands.Add(universalStartCommand);

            //создание команды UniversalMatrixStopSessionCommand
            universalStopCommand = new UniversalMatrixStopSessionCommand();
            universalStopCommand.CommandResponse += Event__CommandResponse__StopCommand;
            universalStopCommand.CommandTimeout += Event__CommandTimeout__StopCommand;
            Commands.Add(universalStopCommand);

            //создание команды UniversalMatrixDataSampleCommand
            universalDataSampleCommand = new UniversalMatrixDataSampleCommand();
            universalDataSampleCommand.CommandResponse += Event__CommandResponse__UniversalDataSampleCommand;
            universalDataSampleCommand.CommandTimeout += Event__CommandTimeout__UniversalDataSampleCommand;
            // The data-sample command starts in the Created state, so sample packets are ignored
            // until EnableDataSamplesProcessing arms it.
            Commands.Add(universalDataSampleCommand);

            //создание команды UniversalMatrixReadGlobalConfigurationCommand
            readGlobalConfigurationCommand = new UniversalMatrixReadGlobalConfigurationCommand();
            readGlobalConfigurationCommand.CommandResponse += Event__CommandResponse__ReadGlobalConfigurationCommand;
            readGlobalConfigurationCommand.CommandTimeout += Event__CommandTimeout__ReadGlobalConfigurationCommand;
            Commands.Add(readGlobalConfigurationCommand);

            //создание команды UniversalMatrixWriteGlobalConfigurationCommand
            writeGlobalConfigurationCommand = new UniversalMatrixWriteGlobalConfigurationCommand();
            writeGlobalConfigurationCommand.CommandResponse += Event__CommandResponse__WriteGlobalConfigurationCommand;
            writeGlobalConfigurationCommand.CommandTimeout += Event__CommandTimeout__WriteGlobalConfigurationCommand;
            Commands.Add(writeGlobalConfigurationCommand);

            //создание команды UniversalMatrixReadFileCommand
            readFileCommand = new UniversalMatrixReadFileCommand();
            readFileCommand.CommandResponse += Event__CommandResponse__ReadFileCommand;
            readFileCommand.CommandTimeout += Event__CommandTimeout__ReadFileCommand;
            Commands.Add(readFileCommand);

            //создание команды UniversalMatrixWriteFileCommand
            writeFileCommand = new UniversalMatrixWriteFileCommand();
            writeFileCommand.CommandResponse += Event__CommandResponse__WriteFileCommand;
            writeFileCommand.CommandTimeout += Event__CommandTimeout__WriteFileCommand;
            Commands.Add(writeFileCommand);

            //создание команды UniversalMatrixDeleteFileCommand
            this.universalDeleteFileCommand = new UniversalMatrixDeleteFileCommand();
            this.universalDeleteFileCommand.CommandResponse += new CommandResponseEventHandler(this.Event__CommandResponse__DeleteFileCommand);
            // DeleteFileData arms the delete command, and both of its handlers set it Finished
            // again.
            this.universalDeleteFileCommand.CommandTimeout += Event__CommandTimeout__DeleteFileCommand;
            Commands.Add(this.universalDeleteFileCommand);


            //создание команды UniversalMatrixBoardPingCommand
            this.universalMatrixBoardPingCommand = new UniversalMatrixBoardPingCommand();
            // Armed at once and never written by this class. Its handlers leave the state alone,
            // so it keeps accepting packets until a timeout, if it has one, sets it Finished.
            this.universalMatrixBoardPingCommand.SetState(CommandState.WaitingResponse);
            this.universalMatrixBoardPingCommand.CommandResponse += new
                CommandResponseEventHandler(Event__CommandResponse__UniversalMatrixBoardPingCommand);
            this.universalMatrixBoardPingCommand.CommandTimeout += new
                CommandTimeoutEventHandler(Event__CommandTimeout__UniversalMatrixBoardPingCommand);
            Commands.Add(this.universalMatrixBoardPingCommand);


            //создание команды UniversalMatrixWaitCommand
            this.universalMatrixWaitCommand = new UniversalMatrixWaitCommand();
            // Armed the same way as the ping command, for wait packets.
            this.universalMatrixWaitCommand.SetState(CommandState.WaitingResponse);
            this.universalMatrixWaitCommand.CommandResponse += new CommandResponseEventHandler(Event__CommandResponse__UniversalMatrixWaitCommand);
            this.universalMatrixWaitCommand.CommandTimeout += new CommandTimeoutEventHandler(Event__CommandTimeout__UniversalMatrixWaitCommand);
            Commands.Add(this.universalMatrixWaitCommand);


            //создание команды UniversalMatrixInfoMessageCommand
            this.universalMatrixInfoMessageCommand = new UniversalMatrixInfoMessageCommand();
            // Armed the same way again, for info messages.
            this.universalMatrixInfoMessageCommand.SetState(CommandState.WaitingResponse);
            this.universalMatrixInfoMessageCommand.CommandResponse += new CommandResponseEventHandler(Event__CommandResponse__UniversalMatrixInfoMessageCommand);
            this.universalMatrixInfoMessageCommand.CommandTimeout += new CommandTimeoutEventHandler(Event__CommandTimeout__UniversalMatrixInfoMessageCommand);
            Commands.Add(this.universalMatrixInfoMessageCommand);
        }

        private void Event__CommandTimeout__UniversalDataSampleCommand(ACommand sender)
        {
            OnCommmandResultObtained(CommandType.UniversalMatrixDataSampleCommand, CommandResultType.Timeout);
        }

        /// <summary>
        /// The state is not changed here, so the sample command stays waiting and every sample
        /// packet is reported in turn.
        /// </summary>
        private void Event__CommandResponse__UniversalDataSampleCommand(ACommand sender, object data)
        {
            OnCommmandResultObtained(CommandType.UniversalMatrixDataSampleCommand, CommandResultType.Response, data);
        }

        private void Event__CommandResponse__DeleteFileCommand(ACommand sender, object data)
        {
           // Finished lets the next DeleteFileData call through its guard.
           universalDeleteFileCommand.SetState(CommandState.Finished);
            OnCommmandResultObtained(CommandType.UniversalMatrixDeleteFileCommand, CommandResultType.Response, data);
        }

        private void Event__CommandTimeout__DeleteFileCommand(ACommand sender)
        {
            universalDeleteFileCommand.SetState(CommandState.Finished);
            OnCommmandResultObtained(CommandType.UniversalMatrixDeleteFileCommand, CommandResultType.Timeout);
        }

        private void Event__CommandResponse__WriteFileCommand(ACommand sender, object data)
        {
            // Finished has to be set first because ContinueSendFileData refuses to send while the
            // command is WaitingResponse.
            writeFileCommand.SetState(CommandState.Finished);

            // A true acknowledgement with bytes still left sends the next chunk; the result event
            // fires only after the last chunk. A false acknowledgement is reported as the response,
            // and any other answer as a timeout, so the write ends as failed.
            if(data is bool result)
            {
                if (result && writeFileCommand.BytesLeft > 0)
                {
                    ContinueSendFileData(false);
                }
                else
                {
                    // Reached on a false acknowledgement or when no bytes are left; either way the
                    // bool is the reported result.
                    OnCommmandResultObtained(CommandType.UniversalMatrixWriteFileCommand, CommandResultType.Response, data);
                }
            }
            else
            {
                Console.WriteLine("Some unexpexted error");
                OnCommmandResultObtained(CommandType.UniversalMatrixWriteFileCommand, CommandResultType.Timeout);
            }
        }

        private void Event__CommandTimeout__WriteFileCommand(ACommand sender)
        {
            writeFileCommand.SetState(CommandState.Finished);
            OnCommmandResultObtained(CommandType.UniversalMatrixWriteFileCommand, CommandResultType.Timeout);
        }

        private void Event__CommandResponse__ReadFileCommand(ACommand sender, object data)
        {           
            // A true result sends no event and leaves the command waiting, so following packets
            // are parsed by it again. A false result ends the read as a timeout, and any other
            // object is the data read and is reported as the response.
            if (data is bool result)
            {
                if(result)
                {
                    // дочитал, do nothing
                }
                else
                {
                    readFileCommand.SetState(CommandState.Finished);
                    OnCommmandResultObtained(CommandType.UniversalMatrixReadFileCommand, CommandResultType.Timeout);
                }
            }
            else
            {
                readFileCommand.SetState(CommandState.Finished);
                OnCommmandResultObtained(CommandType.UniversalMatrixReadFileCommand, CommandResultType.Response, data);
            }
        }

        private void Event__CommandTimeout__ReadFileCommand(ACommand sender)
        {
            readFileCommand.SetState(CommandState.Finished);
            OnCommmandResultObtained(CommandType.UniversalMatrixReadFileCommand, CommandResultType.Timeout);
        }

        /// <summary>
        /// Same chunked flow as the file write, but for the global configuration; a false answer is
        /// reported as the response and a non-bool answer as a timeout.
        /// </summary>
        private void Event__CommandResponse__WriteGlobalConfigurationCommand(ACommand sender, object data)
        {
            // As in the file write, Finished lets ContinueSendFileData send the next chunk.
            writeGlobalConfigurationCommand.SetState(CommandState.Finished);
            if (data is bool result)
            {
                if (result && writeGlobalConfigurationCommand.BytesLeft > 0)
                {
                    ContinueSendFileData(true);
                }
                else
                {
                    OnCommmandResultObtained(CommandType.UniversalMatrixWriteGlobalConfiguration, CommandResultType.Response, data);
                }
            }
            else
            {
                OnCommmandResultObtained(CommandType.UniversalMatrixWriteGlobalConfiguration, CommandResultType.Timeout);
            }
        }

        private void Event__CommandTimeout__WriteGlobalConfigurationCommand(ACommand sender)
        {
            writeGlobalConfigurationCommand.SetState(CommandState.Finished);
            OnCommmandResultObtained(CommandType.UniversalMatrixWriteGlobalConfiguration, CommandResultType.Timeout);
        }

        private void Event__CommandResponse__ReadGlobalConfigurationCommand(ACommand sender, object data)
        {
            // Same result handling as the file read, applied to the global configuration.
            if (data is bool result)
            {
                if (result)
                {
                    // дочитал, do nothing
                }
                else
                {
                    readGlobalConfigurationCommand.SetState(CommandState.Finished);
                    OnCommmandResultObtained(CommandType.UniversalMatrixReadGlobalConfiguration, CommandResultType.Timeout);
                }
            }
            else
            {
                readGlobalConfigurationCommand.SetState(CommandState.Finished);
                OnCommmandResultObtained(CommandType.UniversalMatrixReadGlobalConfiguration, CommandResultType.Response, data);
            }
        }

        private void Event__CommandTimeout__ReadGlobalConfigurationCommand(ACommand sender)
        {
            readGlobalConfigurationCommand.SetState(CommandState.Finished);
            OnCommmandResultObtained(CommandType.UniversalMatrixReadGlobalConfiguration, CommandResultType.Timeout, null);
        }

        private void Event__CommandResponse__StartCommand(ACommand sender, object data)
        {
            // Only SessionInfo data is reported, and other data is consumed with no event. The
            // state stays WaitingResponse until EnableDataSamplesProcessing,
            // DisableDataSamplesProcessing or a timeout sets it Finished.
            if (data is SessionInfo info)
            {
                OnCommmandResultObtained(CommandType.UniversalMatrixStartSessionCommand, CommandResultType.Response, info);
            }
        }

        /// <summary>
        /// After a start timeout the command is Finished, so a later SendStart can send again.
        /// </summary>
        private void Event__CommandTimeout__StartCommand(ACommand sender)
        {
            universalStartCommand.SetState(CommandState.Finished);
            OnCommmandResultObtained(CommandType.UniversalMatrixStartSessionCommand, CommandResultType.Timeout);
        }

        private void Event__CommandResponse__StopCommand(ACommand sender, object data)
        {
            // Finished lets the next SendStop through its guard.
            universalStopCommand.SetState(CommandState.Finished);
            OnCommmandResultObtained(CommandType.UniversalMatrixStopSessionCommand, CommandResultType.Response, data);
        }

        private void Event__CommandTimeout__StopCommand(ACommand sender)
        {
            universalStopCommand.SetState(CommandState.Finished);
            OnCommmandResultObtained(CommandType.UniversalMatrixStopSessionCommand, CommandResultType.Timeout);
        }

        private void Event__CommandResponse__UniversalMatrixInfoMessageCommand(ACommand sender, object data)
        {
            // Info, wait and ping results are passed on as they are, and none of their handlers
            // changes state.
            OnCommmandResultObtained(CommandType.UniversalMatrixInfoMessageCommand, CommandResultType.Response, data);
        }

        private void Event__CommandTimeout__UniversalMatrixInfoMessageCommand(ACommand sender)
        {
            OnCommmandResultObtained(CommandType.UniversalMatrixInfoMessageCommand, CommandResultType.Timeout);
        }

        private void Event__CommandResponse__UniversalMatrixWaitCommand(ACommand sender, object data)
        {
            OnCommmandResultObtained(CommandType.UniversalMatrixWaitCommand, CommandResultType.Response, data);
        }

        private void Event__CommandTimeout__UniversalMatrixWaitCommand(ACommand sender)
        {
            OnCommmandResultObtained(CommandType.UniversalMatrixWaitCommand, CommandResultType.Timeout);
        }

        private void Event__CommandResponse__UniversalMatrixBoardPingCommand(ACommand sender, object data)
        {
            OnCommmandResultObtained(CommandType.UniversalMatrixBoardPingCommand, CommandResultType.Response, data);
        }

        private void Event__CommandTimeout__UniversalMatrixBoardPingCommand(ACommand sender)
        {
            OnCommmandResultObtained(CommandType.UniversalMatrixBoardPingCommand, CommandResultType.Timeout);
        }

        /// <summary>
        /// Arms the start command without writing anything, so a start reply that comes without a
        /// SendStart is still accepted; its timer starts if it has a timeout.
        /// </summary>
        public void StartInWaitingMode()
        {
            universalStartCommand.SetState(CommandState.WaitingResponse);
        }

        public override void SendStart()
        {

            // A start that is already waiting makes the call do nothing, so repeated calls do not
            // send twice.
            if (universalStartCommand.State == CommandState.WaitingResponse)
            {
                return;
            }
            // Connect runs before every send; a failed connection is reported as
            // SourceEventType.Error and nothing is written.
            Source.Connect();
            if (!Source.IsConnected)
            {               
                OnSourceConnectionFinished(SourceEventType.Error);
                return;
            }
            // The command is armed before Write, so a reply that comes during or right after the
            // write finds it waiting.
            universalStartCommand.SetState(CommandState.WaitingResponse);
            Source.Write(universalStartCommand.ToByteArray());
        }

        public override void SendStop()
        {
            // Same guard, connect and arm-then-write order as SendStart.
            if (universalStopCommand.State == CommandState.WaitingResponse)
                return;
            Source.Connect();
            if (!Source.IsConnected)
            {               
                OnSourceConnectionFinished(SourceEventType.Error);
                return;
            }
            universalStopCommand.SetState(CommandState.WaitingResponse);
            Source.Write(universalStopCommand.ToByteArray());
        }

        /// <summary>
        /// With a value, each waiting command that has a timeout gets its deadline extended; with
        /// null, each such command's stopwatch restarts instead. Example: Timeout 500 and 1200 ms
        /// add 1200 / 500 + 1 = 3 periods, giving a deadline of 2000 ms. Commands that are not
        /// waiting are left as they are.
        /// </summary>
        public void ContinueCommandTimeouts(int? milliseconds)
        {
            foreach (ACommand command in this.Commands)
            {
                if (milliseconds.HasValue)
                {
                    command.IncreaseTimeoutTime(milliseconds.Value);
                }
                else
                {
                    command.RestartCommandStopwatch();
                }
            }
        }

        public override void EnableDataSamplesProcessing()
        {
            // Finishing the start command means its running timer raises no timeout. Arming the
            // sample command makes Parse accept sample packets.
            universalStartCommand.SetState(CommandState.Finished);
            universalDataSampleCommand.SetState(CommandState.WaitingResponse);
        }

        public override void DisableDataSamplesProcessing()
        {
            // With both commands Finished, sample packets are no longer taken by the sample
            // command.
            universalStartCommand.SetState(CommandState.Finished);
            universalDataSampleCommand.SetState(CommandState.Finished);
        }

        public void SendFileData(UniversalMatrixFileData universalMatrixFileData)
        {
            // GlobalSettings goes through the global-configuration write, and the four file types
            // go through the file write; any other FileType sends nothing.
            switch (universalMatrixFileData.FileType)
            {
                case DataContentType.GlobalSettings:
                {
                    if (writeGlobalConfigurationCommand.State == CommandState.WaitingResponse)
                        return;
                    Source.Connect();
                    if (!Source.IsConnected)
                    {
                        OnSourceConnectionFinished(SourceEventType.Error);
                        return;
                    }
                    // FileData is attached before the first ToByteArray, and later chunks sent by
                    // ContinueSendFileData use the same command.
                    writeGlobalConfigurationCommand.FileData = universalMatrixFileData;
                    writeGlobalConfigurationCommand.SetState(CommandState.WaitingResponse);
                    Source.Write(writeGlobalConfigurationCommand.ToByteArray());
                    break;
                }
                case DataContentType.Calibration:
                case DataContentType.Filter:
                case DataContentType.Wifi:
                case DataContentType.DeviceSettings:
                {
                    // The four file types share one write command, so a write of any one of them
                    // in progress blocks a new write of any file type.
                    if (writeFileCommand.State == CommandState.WaitingResponse)
                        return;
                    Source.Connect();
                    if (!Source.IsConnected)
                    {                        
                        OnSourceConnectionFinished(SourceEventType.Error);
                        return;
                    }
                    writeFileCommand.FileData = universalMatrixFileData;
                    writeFileCommand.SetState(CommandState.WaitingResponse);
                    Source.Write(writeFileCommand.ToByteArray());
                    break;
                }
            }
        }

        public void DeleteFileData(UniversalMatrixFileData universalMatrixFileData)
        {
            switch (universalMatrixFileData.FileType)
            {
                // Nothing is deleted for global settings.
                case DataContentType.GlobalSettings:
                {
                    break;
                }
                case DataContentType.Calibration:
                case DataContentType.Filter:
                case DataContentType.Wifi:
                case DataContentType.DeviceSettings:
                {
                    // As with writes, one delete command serves all four file types.
                    if (universalDeleteFileCommand.State == CommandState.WaitingResponse)
                        return;
                    Source.Connect();
                    if (!Source.IsConnected)
                    {                        
                        OnSourceConnectionFinished(SourceEventType.Error); return;
                    }
                    universalDeleteFileCommand.FileData = universalMatrixFileData;
                    universalDeleteFileCommand.SetState(CommandState.WaitingResponse);
                    Source.Write(universalDeleteFileCommand.ToByteArray());
                    break;
                }
            }
        }

        public void ReadFileData(UniversalMatrixFileData universalMatrixFileData)
        {
            switch (universalMatrixFileData.FileType)
            {
                // The global-configuration read is sent without FileData; only the file read takes
                // the argument.
                case DataContentType.GlobalSettings:
                {
                    if (readGlobalConfigurationCommand.State == CommandState.WaitingResponse)
                        return;
                    Source.Connect();
                    if (!Source.IsConnected)
                    {                        
                        OnSourceConnectionFinished(SourceEventType.Error);
                        return;
                    }
                    readGlobalConfigurationCommand.SetState(CommandState.WaitingResponse);
                    Source.Write(readGlobalConfigurationCommand.ToByteArray());
                    break;
                }
                case DataContentType.Calibration:
                case DataContentType.Filter:
                case DataContentType.Wifi:
                case DataContentType.DeviceSettings:
                {
                    // One read command serves all four file types.
                    if (readFileCommand.State == CommandState.WaitingResponse)
                        return;
                    Source.Connect();
                    if (!Source.IsConnected)
                    {                        
                        OnSourceConnectionFinished(SourceEventType.Error);
                        return;
                    }
                    readFileCommand.FileData = universalMatrixFileData;
                    readFileCommand.SetState(CommandState.WaitingResponse);
                    Source.Write(readFileCommand.ToByteArray());
                    break;
                }
            }
        }

        /// <summary>
        /// Sends the next chunk of a write in progress. Both write response handlers set their
        /// command Finished before calling, so the WaitingResponse guard passes on that path.
        /// </summary>
        private void ContinueSendFileData(bool isGlobalSettingsWriting)
        {
            if (isGlobalSettingsWriting)
            {
                if (writeGlobalConfigurationCommand.State == CommandState.WaitingResponse)
                    return;
            }
            else
            {
                if (writeFileCommand.State == CommandState.WaitingResponse)
                    return;
            }

            // If the connection fails partway through a write, Error is reported, the write
            // command stays Finished and no write result follows.
            Source.Connect();
            if (!Source.IsConnected)
            {
                OnSourceConnectionFinished(SourceEventType.Error);
                return;
            }

            if (isGlobalSettingsWriting)
            {
                // Each chunk rearms the timer and clears earlier extensions, so the time limit
                // applies to each chunk, not to the whole write.
                writeGlobalConfigurationCommand.SetState(CommandState.WaitingResponse);
                Source.Write(writeGlobalConfigurationCommand.ToByteArray());
            }
            else
            {
                writeFileCommand.SetState(CommandState.WaitingResponse);
                Source.Write(writeFileCommand.ToByteArray());
            }
        }
    }
}
