/*
 * Owns the set of running hubs for one run. Start asks the factory for the enabled hubs, starts
 * each with one shared start time and keeps them. ProcessPackage hands each incoming package to
 * every kept hub. Stop stops them all and empties the list, so a later Start begins from nothing.
 */
using System;
using System.Collections.Generic;
using TalvaBex.FrameDataProcessing;

namespace TalvaBex.DataHub
{
    public class HubManager
    {
        #region Properties
        public bool IsInitialized { get; private set; }
        private IList<AHub> Hubs { get; set; }
        #endregion

        #region Ctor
        public HubManager()
        {
            Hubs = new List<AHub>();
        }
        #endregion

        #region Methods
        public void Start()
        {
            // One timestamp is taken for the whole run, so every hub receives the same start time.
            var startTime = DateTime.Now;
            var hubs = HubFactory.Get();
            foreach (var hub in hubs)
            {
                if (hub == null)
                {
                    continue;
                }

                hub.Start(startTime);

                // A hub is kept only after its Start has run, so packages are passed on to started
                // hubs.
                Hubs.Add(hub);
            }
            IsInitialized = true;
        }

        private void Clear()
        {
            Hubs.Clear();
        }

        public void Stop()
        {
            foreach (var hub in Hubs)
            {
                if (hub == null)
                {
                    continue;
                }

                hub.Stop();
            }
            Clear();
            IsInitialized = false;
        }

        public void ProcessPackage(DataSamplePackage samplePackage)
        {
            foreach (var hub in Hubs)
            {
                hub?.ProcessPackage(samplePackage);
            }
        }
        #endregion
    }
}
