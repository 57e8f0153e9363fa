/*
 * Base class for a device client. It holds protected command, storage and hub managers that this
 * class never assigns, and drives the device state through Start and Stop. It republishes state
 * changes, session changes and data packages as WeakReferenceMessenger messages sent inside
 * GlobalVariables.Dispatcher.Invoke, so recipients run on that dispatcher's thread. Start resets
 * the shared session information in GlobalVariables before sending the start command, and Dispose
 * releases whichever managers are set.
 */
using System;
using TalvaBex.DataSource;
using TalvaBex.Enumerations;
using TalvaBex.DataStorage;
using TalvaBex.DataHub;
using CommunityToolkit.Mvvm.Messaging;
using TalvaBex.Messages;
using TalvaBex.FrameDataProcessing;
using TalvaBex.Process;
using TalvaBex.Interfaces;

namespace TalvaBex
{
	public abstract class MatrixClient : IDisposable
	{
        protected CommandManagerBase? commandManager;
        protected StoragesManager? storageManager;
        protected HubManager? hubManager;

        #region Events
        public event MatrixClientMessageEventHandler? MatrixClientMessage;
        public event ProcessStartedEventHandler? ProgressStarted;
        #endregion

        /// <summary>
        /// Abstract hook for subclasses to react to a command result; nothing in this class calls
        /// it.
        /// </summary>
        protected abstract void OnCommmandObtainedResult(CommandType command, CommandResultType result, object? args = null);

        #region Protected methods
        protected void ClearSessionsInfo()
        {
            // Empties the shared collection and resets its extra data, its general info and the
            // application settings to defaults, so a new start carries no data from an earlier
            // session.
            GlobalVariables.SessionsCollection.Clear();
			GlobalVariables.SessionsCollection.ExtraData = null;
			GlobalVariables.SessionsCollection.GeneralSessionsInfo = null;
            GlobalVariables.ApplicationSettings = Settings.AppSettings.Default;
        }
        #endregion

        #region Protected properties

        protected bool ReadOnlyNecessaryData { get; set; }
        #endregion

        #region Public methods
        public void ShowStatusMessage(string statusMessage, string title, MessageOutputLevel messagesOutputLevel = MessageOutputLevel.StatusLine)
		{
            MatrixClientMessage?.Invoke(statusMessage, title, messagesOutputLevel);
        }
        #endregion

        #region Public properties
        public DeviceState State
        {
            get
            {
                return state;
            }
            protected set
            {
                // Only a real change is broadcast. Dispatcher.Invoke blocks the setting thread
                // until the message has been delivered on the dispatcher thread.
                if (value != state)
                {
                    state = value;
                    GlobalVariables.Dispatcher.Invoke(() =>
                    {
                        WeakReferenceMessenger.Default.Send(new DeviceStateChangedMessage(state));
                    });
                }
            }
        }

        public string? FirmwareVersion { get; protected set; } = null;

		private DeviceState state = DeviceState.Stopped;
        #endregion

        #region Constructors

        public MatrixClient()
        {
        }
        #endregion

        #region Public methods
        public virtual void Start()
        {
            // Start is ignored unless the device is fully stopped, so a repeated call sends no
            // second start command. commandManager must be assigned before this point, because the
            // null-forgiving call comes after State has already become Starting.
            if (State != DeviceState.Stopped)
                return;

            State = DeviceState.Starting;
            ClearSessionsInfo();
            commandManager!.SendStart();
        }

        public void Stop()
        {
            // Acts only in Started or Starting. In Stopping or Stopped it does nothing, so no
            // duplicate stop command is sent.
            if (State == DeviceState.Started || State == DeviceState.Starting)
            {
                State = DeviceState.Stopping;
                commandManager!.SendStop();
            }
        }
        #endregion

        #region Protected methods
        protected void OnSourceConnectionFinished(SourceEventType type, bool showMessage = false)
		{
			switch (type)
			{
				case SourceEventType.Connected:
					ShowStatusMessage("Port Opened", String.Empty);
					break;

				// An error returns the client to Stopped so Start can run again. showMessage only
				// raises the output from the status line to a UI window, and event types other
				// than Connected and Error are ignored.
				case SourceEventType.Error:
					if (showMessage)
					{
						ShowStatusMessage("Port Error", "Error", MessageOutputLevel.UIWindow);
					}
					else
					{
						ShowStatusMessage("Port Error", "Error");
					}

					State = DeviceState.Stopped;
					break;
			}
		}

        public void OnProgressStarted(IProgress progress)
        {
            ProgressStarted?.Invoke(progress);
        }

		protected void OnSessionStarted()
        {
            GlobalVariables.Dispatcher.Invoke(() =>
            {
                WeakReferenceMessenger.Default.Send(new SessionCollectionChangedMessage(GlobalVariables.SessionsCollection));
            });
        }

        protected void OnMatrixSamplePackageReceived(DataSamplePackage samplePackage)
        {
            // Each package is forwarded synchronously on the dispatcher thread, so the caller
            // waits until all recipients have handled it.
            GlobalVariables.Dispatcher.Invoke(() =>
            {
                WeakReferenceMessenger.Default.Send(new NewDataSamplePackagesMessage(samplePackage));
            });
        }
        #endregion

        #region IDisposable
        public void Dispose()
        {
            // Closes the storage, removes the delegates currently attached to ProgressStarted from
            // the storage manager's event and stops the hub; each null manager is skipped.
            commandManager?.Dispose();

            if (storageManager != null)
            {
                storageManager.Close();
                storageManager.ProgressStarted -= ProgressStarted;
            }

            hubManager?.Stop();
        }

        #endregion
    }
}
