/*
 * Defines the abstract bases for data storage. Storages take sample packages and raise a
 * progress-started event. Managers carry a target folder and a row limit per file. Writers queue
 * packages from the caller's thread for a background worker: Insert enqueues and counts into
 * Total, the derived DoWork consumes the queue and advances index, and CalculateProgress turns
 * index over Total into percent events. Close only sets the state to Finishing, and the
 * constructor creates the Worker thread without starting it.
 */
using TalvaBex.FrameDataProcessing;
using TalvaBex.Process;
using System.Threading;
using TalvaBex.Enumerations;
using System.Collections;
using TalvaBex.Interfaces;

namespace TalvaBex.DataStorage
{
    using System.Collections.Generic;
    using DataStorage.DataBase;
    using DataStorage.File;
    using Settings;

    public abstract class AStorage
    {
        public event ProcessStartedEventHandler ProgressStarted;
        protected AppSettings Settings { get; set; }
        public abstract void Open(string folder = null);
        
        public abstract void Close();

        protected string FolderName { get; set; }

        public abstract void ProcessPackage(DataSamplePackage samplePackage);

        public AStorage()
        {
            // Each storage takes the global settings reference once, at construction, so replacing
            // GlobalVariables.ApplicationSettings later does not reach an existing storage.
            this.Settings = GlobalVariables.ApplicationSettings;
        }

        protected void OnProgressStarted(IProgress progress)
        {
            // With no subscribers the event is null and nothing is raised.
            this.ProgressStarted?.Invoke(progress);
        }
    }

    public abstract class AStorageManager
    {
        public event ProcessStartedEventHandler ProgressStarted;
        protected string Folder { get; set; }
        protected int RowsPerFile { get; set; }

        public abstract void Process(DataSamplePackage samplePackage);
        public abstract void Close();

        public AStorageManager(string folder, int rowsPerFile)
        {
            this.Folder = folder;
            this.RowsPerFile = rowsPerFile;
        }

        protected void OnProgressStarted(IProgress sender)
        {
            this.ProgressStarted?.Invoke(sender);
        }
    }

    public abstract class AStorageWriter : IProgress
    {
        public event ProcessProgressEventHandler ProcessProgress;
        public event ProcessFinishedEvendHandler ProcessFinished;

        public string FolderName { get; set; }
        protected int FileRows { get; set; }
        protected Queue DataQueue { get; set; }
        protected Thread Worker { get; set; }
        public int Total { get; protected set; }
        protected int Progress { get; set; }
        protected DataProcessingState DataProcessingState { get; set; }
        public abstract string ProcessName { get; }
        
        public abstract void DoWork();

        /// <summary>
        /// Count of packages handled so far, advanced by the derived DoWork and read by
        /// CalculateProgress as the numerator.
        /// </summary>
        protected int index = 0;

        public AStorageWriter(string folderName, int fileRows)
        {
            FolderName = folderName;
            FileRows = fileRows;

            // Synchronized, since Insert runs on the producer's thread while DoWork peeks and
            // dequeues on the worker.
            DataQueue = Queue.Synchronized(new Queue());
            DataProcessingState = DataProcessingState.Working;
            // The thread only runs DoWork once it is started; nothing here starts it.
            Worker = new Thread(DoWork) {Priority = ThreadPriority.Normal};
        }

        protected const int WorkerSleepDelay = 50;


        public void Insert(DataSamplePackage samplePackage)
        {
            // Null packages are dropped and are not counted in Total.
            if (samplePackage == null)
                return;
            DataQueue.Enqueue(samplePackage);
            // Total counts every accepted package and is the denominator for progress.
            Total++;
        }

        protected void OnProcessFinished(IProgress sender)
        {
            this.ProcessFinished?.Invoke(sender);
        }

        protected void OnProcessProgress(IProgress sender, int progress)
        {
            this.ProcessProgress?.Invoke(sender, progress);
        }

        /// <summary>
        /// Progress is calculated in percent for data processing process
        /// and is used to show progress bar.
        /// Based on Total and index.
        /// index - is calculated in overridden method.
        /// </summary>
        protected void CalculateProgress()
        {
            try
            {
                int progress;
                if (Total == 0)
                {
                    progress = 0;
                }
                else
                {
                    // For example, index 48 with Total 200 gives 24, while index 50 gives 25.
                    progress = 100 * index / Total;
                }
                // Only multiples of 4 percent are reported, so 25 is dropped and 24 goes on, which
                // limits progress events to about 26 per run.
                if (progress % 4 != 0)
                    return;
                // A percentage equal to the last reported one raises no second event.
                if (Progress != progress)
                {
                    Progress = progress;
                    OnProcessProgress(this, progress);
                }
            }
            catch { }
        }

        public void Close()
        {
            // This does not stop the thread; it only sets the state, and DoWork decides when
            // writing ends.
            DataProcessingState = DataProcessingState.Finishing;
        }
    }
}
