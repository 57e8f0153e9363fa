/*
 * Base for a request/response command to a board. A derived class supplies the command's type,
 * timeout, outgoing bytes and reply parser; this base tracks State and raises the response or
 * timeout event. Calling SetState(WaitingResponse) with a positive Timeout starts a background
 * timer task. Parse accepts packets only while the command is in that state. IncreaseTimeoutTime
 * and RestartCommandStopwatch act only on a waiting command that has a timeout, and both push its
 * deadline back.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using TalvaBex.Enumerations;

namespace TalvaBex.DataSource
{
    public abstract class ACommand
    {
        public const int MinimalBoardBufferSize = 32;

        /// <summary>
        /// Protocol command ids, protected so derived commands can use them. The calibration-table
        /// read request and its ADC-references response share one value.
        /// </summary>
        protected const int IdCommandStart = 0x01;

        protected const int IdCommandStop = 0x02;

        protected const int IdCommandDataSample = 0x04;

        protected const int IdCommandCanStart = 0x03;

        protected const int IdCommandCanStop = 0x05;

        protected const int IdCommandReadCanId = 0x06;

        protected const int IdCommandWriteCanId = 0x07;

        protected const int IdCommandWritePassiveMatrixDeviceSettings = 0x08;

        protected const int IdCommandReadPassiveMatrixDeviceSettings = 0x09;

        protected const int IdCommandReadFirmwareVersion = 0x0A;

        protected const int IdCommandStartWithoutParameters = 0x0B;

        protected const int IdCommandResetJsonSettings = 0x0C;

        protected const int IdCommandWriteJsonSettings = 0x0D;

        protected const int IdCommandApplyJsonSettings = 0x0E;

        protected const int IdCommandGetJsonConfigurationName = 0x0F;

        protected const int IdCommandWriteWiFiSettings = 0x10;

        protected const int IdCommandReadWiFiSettings = 0x11;

        protected const int IdCommandWriteFilterSettings = 0x12;

        protected const int IdCommandReadFilterSettings = 0x13;

        protected const int IdCommandResetCalibrationTable = 0x14;

        protected const int IdCommandWriteAdcReferenceValues = 0x15;

        protected const int IdCommandWritePixelsCalibrationTable = 0x16;

        protected const int IdCommandReadCalibrationTableRequest = 0x17;

        protected const int IdCommandReadCalibrationTableAdcReferencesResponse = 0x17;

        protected const int IdCommandReadCalibrationTablePixelsValues = 0x18;

        protected const int IdCommandReadCalibrationTableLastDataFrame = 0x19;

        protected const int IdCommandWriteCalibrationStatus = 0x1C;

        protected const int IdCommandReadCalibrationStatus = 0x1D;

        protected const int IdUniversalMatrixWriteGlobalConfiguration = 0x31;

        protected const int IdUniversalMatrixReadGlobalConfiguration = 0x32;

        protected const int IdUniversalMatrixStartSessionCommand = 0x33;

        protected const int IdUniversalMatrixDataSampleCommand = 0x34;

        protected const int IdUniversalMatrixStopSessionCommand = 0x35;

        protected const int IdUniversalMatrixWriteFileCommand = 0x36;

        protected const int IdUniversalMatrixReadFileCommand = 0x37;
        protected const int IdUniversalMatrixDeleteFileCommand = 0x38;
        protected const int IdUniversalMatrixBoardPingCommand = 0x39;
        protected const int IdUniversalMatrixWaitCommand = 0x40;
        protected const int IdUniversalMatrixInfoMessageCommand = 0x41;

        public abstract CommandType Type { get; }
        public abstract int Timeout { get; set; }

        public event CommandResponseEventHandler CommandResponse;
        public event CommandTimeoutEventHandler CommandTimeout;

        /// <summary>
        /// A zero or negative Timeout means no time limit: SetState starts no timer and the two
        /// extension methods do nothing.
        /// </summary>
        public bool HasTimout => Timeout > 0;

        public CommandState State { get; protected set; } = CommandState.Created;
        /// <summary>
        /// Number of extra Timeout periods added to the current wait; the timer's deadline is
        /// Timeout * (1 + WaitCounter).
        /// </summary>
        private int WaitCounter { get; set; } = 0;

        public void RestartCommandStopwatch()
        {
            if (HasTimout && State == CommandState.WaitingResponse)
            {
                // Restarting makes the running timer count its whole window, extensions included,
                // again from now.
                stopwatch.Restart();
            }
        }

        public void IncreaseTimeoutTime(int milliseconds)
        {
            if (HasTimout && State == CommandState.WaitingResponse)
            {
                // Adds enough whole periods to cover the given time, plus one. With Timeout 1000,
                // a call with 2500 adds 2500 / 1000 + 1 = 3 periods, which moves the deadline from
                // 1000 to 4000 ms.
                WaitCounter += milliseconds / Timeout + 1;
            }
        }

        public void SetState(CommandState commandState)
        {
            if (commandState == CommandState.WaitingResponse && HasTimout)
            {
                // Each wait starts without the extensions of an earlier one.
                WaitCounter = 0;
                Task.Run(() =>
                {
                    stopwatch.Restart();

                    // The condition is reread on every pass, so extensions made during the wait
                    // take effect. Each pass sleeps a full Timeout, so expiry can be noticed up to
                    // one Timeout late.
                    while (stopwatch.ElapsedMilliseconds < Timeout * (1 + WaitCounter))
                    {
                        System.Threading.Thread.Sleep(Timeout);
                    }

                    // If the state was changed during the wait, for example to Finished by a
                    // response handler, no timeout is raised.
                    if (State == CommandState.WaitingResponse)
                    {
                        // Finished before the event, so a reply arriving meanwhile is not parsed
                        // as well.
                        State = CommandState.Finished;
                        CommandTimeout?.Invoke(this);
                        WaitCounter = 0;
                    }
                });
            }

            // The state is assigned after the timer task is queued, and the task reads State only
            // once its wait ends.
            State = commandState;
        }

        public bool Parse(byte[] data)
        {
            // Packets are ignored unless the command is waiting. Parse itself leaves State
            // unchanged, so ending the wait is up to whoever handles the response.
            if (State == CommandState.WaitingResponse && data.Length != 0)
            {
                if (ParseResponse(data, out object result))
                {
                    CommandResponse?.Invoke(this, result);
                    // True tells the caller the packet was consumed, so it is not offered to other
                    // commands.
                    return true;
                }
            }

            return false;
        }

        public abstract byte[] ToByteArray();
        protected abstract bool ParseResponse(byte[] data, out object result);

        /// <summary>
        /// One stopwatch per command. It is restarted at each wait and shared by
        /// RestartCommandStopwatch and the timer task.
        /// </summary>
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();
    }
}
