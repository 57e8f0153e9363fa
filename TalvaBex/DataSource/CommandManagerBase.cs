/*
 * Links one data source to a list of commands. Each received package is offered to the commands in
 * the order they were added, and the first whose Parse accepts it ends the search. The source is
 * created from the connection settings and connected in the constructor. Derived managers add
 * commands, send requests and report results through CommmandResultObtained.
 */
using TalvaBex.DataSource.Commands;
using TalvaBex.Enumerations;
using TalvaBex.Interfaces;
using TalvaBex.Settings;
using System;
using System.Collections;
using System.Collections.Generic;

namespace TalvaBex.DataSource
{
    public abstract class CommandManagerBase : IDisposable
    {
        /// <summary>
        /// Single calls on this synchronized wrapper are locked; the order of Add calls is the
        /// order packages are offered in.
        /// </summary>
        protected readonly IList Commands =
            ArrayList.Synchronized(new List<ACommand>());

        protected IDataSource Source { get; set; }

        public event CommmandResultObtainedEventHandler CommmandResultObtained;
        public event SourceConnectionFinishedEventHandler SourceConnectionFinished;

        public CommandManagerBase(AppSettings appSettings)
        {
            Source = DataSourceFactory.Get(appSettings.Connection);
            Source.PackageReceived += Event__PackageReceived__DataSource;
            Source.Connect();
            if (!Source.IsConnected)
                SourceConnectionFinished?.Invoke(SourceEventType.Error, false);
            else
                SourceConnectionFinished?.Invoke(SourceEventType.Connected, false);
        }

        public abstract void SendStart();

        public abstract void SendStop();

        public abstract void EnableDataSamplesProcessing();

        public abstract void DisableDataSamplesProcessing();

        public void OnCommmandResultObtained(CommandType command, CommandResultType result, object args = null)
        {
            CommmandResultObtained?.Invoke(command, result, args);
        }

        public void OnSourceConnectionFinished(SourceEventType type, bool showMessage = false)
        {
            SourceConnectionFinished?.Invoke(type, showMessage);
        }

        private void Event__PackageReceived__DataSource(byte[] data)
        {
            // Count is reread on every pass, so a command added meanwhile is also tried.
            for (int i = 0; i < Commands.Count; i++)
            {
                var command = (ACommand)Commands[i];
                if (command.Parse(data))
                    return;
            }
        }

        public void Dispose()
        {
            if(Source != null)
            {
                // Unsubscribing before Dispose stops packages from reaching the commands once the
                // source is released.
                Source.PackageReceived -= Event__PackageReceived__DataSource;
                Source.Dispose();
            }
        }
    }
}
