/*
 * Keeps the active storage providers and fans each sample package out to them in list order. Open
 * gets providers from StoragesFactory, hooks each to ProgressStarted and opens it; Close closes
 * them and empties the list so a later Open starts fresh.
 */
using System.Collections.Generic;
using TalvaBex.FrameDataProcessing;
using TalvaBex.Process;

namespace TalvaBex.DataStorage
{
    public class StoragesManager
    {
        private IList<AStorage> Storages { get; set; }

        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Open copies this delegate's current value into each provider, so handlers must be
        /// attached before Open to reach them.
        /// </summary>
        public ProcessStartedEventHandler ProgressStarted;

        public StoragesManager()
        {
            this.Storages = new List<AStorage>();
        }

        public void Open()
        {
            IList<AStorage> storageProviders = StoragesFactory.Get();
            foreach (var storageProvider in storageProviders)
            {
                if (storageProvider != null)
                {
                    storageProvider.ProgressStarted += this.ProgressStarted;
                    storageProvider.Open();
                }

                // Null entries are kept; Close and ProcessPackage skip them.
                this.Storages.Add(storageProvider);
            }

            // Open does not clear Storages, so calling it again before Close appends a second set
            // of providers that each receive every package.
            this.IsInitialized = true;
        }

        public void Close()
        {
            foreach (var storage in this.Storages)
            {
                if (storage == null)
                    continue;
                storage.Close();
            }
            this.Clear();
            this.IsInitialized = false;
        }

        private void Clear()
        {
            this.Storages.Clear();
        }

        public void ProcessPackage(DataSamplePackage samplePackage)
        {
            foreach (var storage in this.Storages)
            {
                if (storage == null)
                    continue;
                storage.ProcessPackage(samplePackage);
            }
        }
    }
}
