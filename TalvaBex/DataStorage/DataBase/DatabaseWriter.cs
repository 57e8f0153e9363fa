/*
 * Background worker that drains queued sample packages into a LiteDB file inside the session
 * folder, storing one measurement row per sample and one matrix state row per distinct frame. The
 * worker thread starts in the constructor and runs DoWork, which polls the queue until the state
 * becomes Finishing. It then drains what is left and appends session, device and app settings
 * records before the database is disposed. Each item is processed while it is still at the head of
 * the queue and dequeued afterwards, because Process reads it with Peek. The finished events are
 * raised in every outcome, including after an exception.
 */
using System;
using System.IO;
using System.Linq;
using LiteDB;
using TalvaBex.DeviceSession;
using TalvaBex.Enumerations;
using TalvaBex.FrameDataProcessing;
using TalvaBex.Helpers;
using TalvaBex.Models;

namespace TalvaBex.DataStorage.DataBase
{
    public delegate void DatabaseWriterFinishedEventHandler(DatabaseWriter writer);
    public class DatabaseWriter : AStorageWriter
    {
        public event DatabaseWriterFinishedEventHandler DatabaseWriterFinished;

        private const string ProcessNameString = "Write Session to Database storage";
        public override string ProcessName { get { return ProcessNameString; } }

        private const string DatabaseWriterVersionString = "2.0.0";
        public static string DatabaseWriterVersion { get { return DatabaseWriterVersionString; } }

        private DataFilter Filter { get; set; }
        /// <summary>
        /// The last stored measurement; its state id is reused when the next frame compares equal
        /// to LastData.
        /// </summary>
        private MeasurementModel LastMeasurement { get; set; }
        private uint[] LastData { get; set; }

        /// <summary>
        /// int.MaxValue is passed as the base row limit, so this writer does not split its output
        /// by row count. unsensibleBits sets how tolerant the frame comparison is.
        /// </summary>
        public DatabaseWriter(string folderName, int unsensibleBits) : base(folderName, int.MaxValue)
        {
            this.Filter = new DataFilter(unsensibleBits);
            this.Worker.Start();
        }

        private string DatabaseFilename
        {
            get
            {
                return Path.Combine(this.FolderName, DatabaseHelper.DefaultDatabaseName);
            }
        }

        public override void DoWork()
        {
            try
            {
                // One database stays open for the whole run and is disposed before the state is
                // set to Finished.
                using (var database = new LiteDatabase(this.DatabaseFilename))
                {
                    var measurements = database.GetCollection<MeasurementModel>();
                    var states = database.GetCollection<MatrixStateModel>();
                    // Polls until another thread sets Finishing, handling items in arrival order.
                    // A null entry is dequeued without being processed or counted in index.
                    while (this.DataProcessingState != DataProcessingState.Finishing)
                    {
                        while (this.DataQueue.Count > 0)
                        {
                            if (this.DataQueue.Peek() != null)
                            {
                                this.Process(measurements, states);
                                this.CalculateProgress();
                                this.index++;
                            }
                            this.DataQueue.Dequeue();
                        }
                        // Items that arrived during the drain get a 10 ms pause instead of the
                        // full WorkerSleepDelay.
                        if (this.DataQueue.Count > 0)
                        {
                            System.Threading.Thread.Sleep(10);
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(WorkerSleepDelay);
                        }
                    }
                    // Final drain after polling stops. Progress is recalculated once at the end
                    // instead of after each item.
                    if (this.DataProcessingState == DataProcessingState.Finishing)
                    {
                        while (this.DataQueue.Count > 0)
                        {
                            if (this.DataQueue.Peek() != null)
                            {
                                this.Process(measurements, states);
                                this.index++;
                            }
                            this.DataQueue.Dequeue();
                        }
                        this.CalculateProgress();

                        var sessions = database.GetCollection<GeneralSessionsInfoModel>();
                        var deviceSessions = database.GetCollection<SessionInfoModel>();
                        var appSettings = database.GetCollection<AppSettingsModel>();
                        GeneralSessionsInfoModel generalSession = null;
                        AppSettingsModel appSetting = null;
                        // One device session record is inserted for each non-null session every
                        // time a writer finishes. The general session and app settings records
                        // below are inserted only while their collections are empty, so they are
                        // written once per database file.
                        foreach (SessionInfo item in GlobalVariables.SessionsCollection)
                        {
                            if (item is null) continue;
                            var deviceSessionModel = (SessionInfoModel)item;
                            deviceSessions.Insert(deviceSessionModel);
                        }
                        if (sessions.Count() == 0)
                        {
                            generalSession = (GeneralSessionsInfoModel)GlobalVariables.GeneralSessionsInfo;
                            sessions.Insert(generalSession);
                        }
                        if (appSettings.Count() == 0)
                        {
                            appSetting = (AppSettingsModel)GlobalVariables.ApplicationSettings;
                            appSettings.Insert(appSetting);
                        }
                    }

                }
                // Reached only when the run ends without an exception; otherwise only the finally
                // block runs.
                this.DataQueue.Clear();
                this.DataProcessingState = DataProcessingState.Finished;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"\n{DateTime.Now} Database writer thread exception: {ex.Message}");
            }
            finally
            {
                // Raised on success and on failure; DatabaseManager hooks this event to close the
                // writer.
                this.DatabaseWriterFinished?.Invoke(this);
                this.OnProcessFinished(this);
            }
        }

        /// <summary>
        /// Converts the head package into a sample, waits for its data to be ready, then stores it.
        /// Example: frames A, A2 and B, where A2 differs from A only in the insensitive bits, give
        /// three measurements but two states: A2 reuses A's state id and B gets a new one. Errors
        /// are logged and swallowed so that one bad package does not stop the worker, and the
        /// caller still dequeues it.
        /// </summary>
        private void Process(LiteCollection<MeasurementModel> measurements, LiteCollection<MatrixStateModel> states)
        {
            try
            {
                var sample = ((DataSamplePackage)this.DataQueue.Peek()).ToDataSample();
                if (sample != null)
                {
                    // Waits in 10 ms steps with no timeout, so a sample that never becomes ready
                    // holds the worker here.
                    while (!sample.IsDataReady)
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                    var measurement = new MeasurementModel()
                    {
                        AnalogModuleId = sample.AnalogModuleId,
                        StreamId = sample.StreamId,
                        TimestampMiliseconds = sample.TimestampMilliseconds
                    };
                    // Filter.Equal compares against the last stored raw frame using the configured
                    // number of insensitive bits, so small changes can count as equal and reuse
                    // the last state id.
                    if (this.LastData != null && this.Filter.Equal(this.LastData, sample.RawData))
                    {
                        measurement.MatrixStateId = this.LastMeasurement.MatrixStateId;
                    }
                    else
                    {
                        var state = new MatrixStateModel
                        {
                            Data = sample.Package
                        };
                        states.Insert(state);
                        // Reads the id that the Insert call assigned to the new state.
                        measurement.MatrixStateId = state.Id;
                        // Comparison is against the frame that was stored, not a deduplicated
                        // one, so slow drift cannot keep reusing an old state.
                        this.LastData = sample.RawData;
                    }
                    measurements.Insert(measurement);

                    // Updated for every stored sample, so a reused state id is carried forward
                    // unchanged.
                    this.LastMeasurement = measurement;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"\n{DateTime.Now} Database writer package processing error {ex.Message}");
            }
        }
    }
}
