/*
 * Base for hubs that receive sample packages: ProcessPackage stores the latest package for derived
 * classes to read, while Start and Stop bracket a recording run.
 */
using System;
using TalvaBex.FrameDataProcessing;

namespace TalvaBex.DataHub
{
    public abstract class AHub
    {

        #region Properties
        protected DataSamplePackage CurrentDataSample { get; set; }

        public void ProcessPackage(DataSamplePackage samplePackage)
        {
            CurrentDataSample = samplePackage;
        }
        #endregion

        #region Abstracts
        public abstract void Start(DateTime start);

        public abstract void Stop();
        #endregion
    }
}
