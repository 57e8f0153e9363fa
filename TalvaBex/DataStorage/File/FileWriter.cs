/*
 * Background worker that writes queued sample packages as CSV rows, one row per sample, starting a
 * new numbered file every FileRows rows. The constructor starts the worker thread. DoWork polls
 * the queue while the state is Working; if the state then becomes Finishing, it drains the rest,
 * closes the current file and marks itself Finished. Each item is processed while at the head of
 * the queue and dequeued afterwards. The finished events are raised on every exit, including after
 * an exception.
 */
using System;
using System.IO;
using TalvaBex.DeviceSession;
using TalvaBex.Enumerations;
using TalvaBex.FrameDataProcessing;
using System.Threading;

namespace TalvaBex.DataStorage.File
{
    public delegate void FileWriterFinishedEventHandler(FileWriter writer);

    public class FileWriter : AStorageWriter
    {
        public event FileWriterFinishedEventHandler FileWriterFinished;

        /// <summary>
        /// The open file for the current chunk; null before the first sample and after the final
        /// close.
        /// </summary>
        private StreamWriter currentStreamWriter;

        private const string ProcessNameString = "Write Session to CSV File";
        /// <summary>
        /// Ids 0 and 0 give the plain name; module 1, stream 2 appends ", stream 1.2".
        /// </summary>
        public override string ProcessName
        {
            get
            {
                string name;
                if (AnalogModuleId == 0 && StreamId == 0)
                {
                    name = ProcessNameString;
                }
                else
                {
                    name = $"{ProcessNameString}, stream {AnalogModuleId}.{StreamId}";
                }
                return name;
            }
        }

        private const string CsvWriterVersionString = "2.0.0";
        public static string CsvFileWriterVersion { get { return CsvWriterVersionString; } }

        public int AnalogModuleId { get; }
        public int StreamId { get; }

        /// <summary>
        /// Creates the FileWriter object, which writes measurement file.
        /// </summary>
        /// <param name="folderName">Path to folder with CSV files</param>
        /// <param name="fileRows">Rows in one csv file</param>
        /// <param name="analogModuleId">Module id. If both values (analog module and stream id) are 0, ctrl file has the name "data".</param>
        /// <param name="streamId">Stream Id</param>
        public FileWriter(string folderName, int fileRows, int analogModuleId = 0, int streamId = 0)
            : base(folderName, fileRows)
        {
            this.AnalogModuleId = analogModuleId;
            this.StreamId = streamId;
            this.Worker.Start();
        }

        /// <summary>
        /// Number of the file currently open; it is used in the file name and compared with index /
        /// FileRows to detect a chunk boundary.
        /// </summary>
        private int fileCounter = 0;

        /// <summary>
        /// Builds the name from the module and stream ids, the file number and the matrix size of
        /// this stream's session. For example, module 1, stream 2, file 3 and a 32x16 matrix give
        /// 01.02-data_0003-(32x16).csv; with both ids 0 the name is data_0003-(32x16).csv.
        /// </summary>
        private string GetNewFileName()
        {
            string name;
            var width = GlobalVariables.SessionsCollection[this.AnalogModuleId, this.StreamId].MatrixWidth;
            var height = GlobalVariables.SessionsCollection[this.AnalogModuleId, this.StreamId].MatrixHeight;
            if (this.AnalogModuleId == 0 && this.StreamId == 0)
            {
                name = $"data_{this.fileCounter:0000}-({width}x{height}).csv";
            }
            else
            {
                name = $"{this.AnalogModuleId:00}.{this.StreamId:00}-data_{this.fileCounter:0000}-({width}x{height}).csv";
            }
            return Path.Combine(this.FolderName, name);
        }


        public override void DoWork()
        {
            try
            {
                // Runs only while the state is exactly Working; any other state ends polling, and
                // the drain below runs only for Finishing.
                while (this.DataProcessingState == DataProcessingState.Working)
                {
                    while (this.DataQueue.Count > 0)
                    {
                        if (this.DataQueue.Peek() != null)
                        {
                            // Chunk number of the next row. With FileRows 1000, index 0 to 999 map
                            // to file 0 and index 1000 maps to file 1.
                            var csvFileCounter = this.index / this.FileRows;

                            if (this.currentStreamWriter == null)
                            {
                                // The first file takes its number from index instead of starting
                                // at 0.
                                this.fileCounter = csvFileCounter;
                                var filename = this.GetNewFileName();
                                if (System.IO.File.Exists(filename))
                                {
                                    // An existing file with the same name ends the whole worker
                                    // through the outer catch instead of being overwritten; the
                                    // finally block still raises the finished events.
                                    throw new Exception("File already exists");
                                }
                                this.currentStreamWriter = new StreamWriter(filename);
                            }
                            else if (csvFileCounter != this.fileCounter)
                            {
                                this.currentStreamWriter?.Close();
                                this.currentStreamWriter?.Dispose();
                                // Advances by one instead of jumping to csvFileCounter, which
                                // matches as long as index grows by one per row.
                                this.fileCounter++;
                                var filename = this.GetNewFileName();
                                if (System.IO.File.Exists(filename))
                                {
                                    throw new Exception("File already exists");
                                }
                                this.currentStreamWriter = new StreamWriter(filename);
                            }

                            try
                            {
                                var samplePackage = (this.DataQueue.Peek() as DataSamplePackage);
                                var dataSample = samplePackage.ToDataSample();
                                if (dataSample != null)
                                {
                                    // Waits in 1 ms steps until the data is ready, but stops
                                    // waiting once Finishing is set and then writes the sample as
                                    // it is.
                                    while (!dataSample.IsDataReady && this.DataProcessingState != DataProcessingState.Finishing)
                                    {
                                        Thread.Sleep(1);
                                    }
                                    this.currentStreamWriter?.WriteLine(dataSample.ToString());
                                    // Flushing after each row keeps the file current on disk at
                                    // the cost of one write per sample.
                                    this.currentStreamWriter?.Flush();
                                    this.CalculateProgress();
                                }
                                // index advances even when ToDataSample returns null, so such a
                                // package still uses a row slot for chunking; an exception before
                                // this line leaves index unchanged.
                                this.index++;
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("DataSample to string conversion error in FileWriter: " + ex.Message);
                            }
                        }
                        this.DataQueue.Dequeue();
                    }
                    // Items that arrived during the drain get a 1 ms pause instead of the full
                    // WorkerSleepDelay.
                    if (this.DataQueue.Count > 0)
                    {
                        System.Threading.Thread.Sleep(1);
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(WorkerSleepDelay);
                    }
                }
                // Final drain with the same file rotation. A sample that is not ready gets a
                // single 10 ms wait and is then written regardless, and progress is recalculated
                // once at the end.
                if (this.DataProcessingState == DataProcessingState.Finishing)
                {
                    while (this.DataQueue.Count > 0)
                    {
                        if (this.DataQueue.Peek() != null)
                        {
                            var csvFileCounter = this.index / this.FileRows;

                            if (this.currentStreamWriter == null)
                            {
                                this.fileCounter = csvFileCounter;
                                var filename = this.GetNewFileName();
                                if (System.IO.File.Exists(filename)) throw new Exception("File already exists");
                                this.currentStreamWriter = new StreamWriter(filename);
                            }
                            else if (csvFileCounter != this.fileCounter)
                            {
                                this.currentStreamWriter?.Close();
                                this.currentStreamWriter?.Dispose();
                                this.fileCounter++;
                                var filename = this.GetNewFileName();
                                if (System.IO.File.Exists(filename)) throw new Exception("File already exists");
                                this.currentStreamWriter = new StreamWriter(filename);
                            }

                            try
                            {
                                var samplePackage = (this.DataQueue.Peek() as DataSamplePackage);
                                var dataSample = samplePackage.ToDataSample();
                                if (dataSample != null)
                                {
                                    if (!dataSample.IsDataReady)
                                    {
                                        System.Threading.Thread.Sleep(10);
                                    }
                                    this.currentStreamWriter?.WriteLine(dataSample.ToString());
                                    this.currentStreamWriter?.Flush();
                                }
                                this.index++;
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("DataSample to string conversion error " + ex.Message);
                            }
                        }
                        this.DataQueue.Dequeue();
                    }
                    this.CalculateProgress();
                }

                // Reached only without an exception; this releases the last file and resets the
                // writer to null.
                this.DataQueue.Clear();
                this.currentStreamWriter?.Close();
                this.currentStreamWriter?.Dispose();
                this.currentStreamWriter = null;
                this.DataProcessingState = DataProcessingState.Finished;
            }
            catch (Exception ex)
            {
                Console.WriteLine("File writer exception: " + ex.Message);
            }
            finally
            {
                // Raised on success and on failure, before the base class reports the process as
                // finished.
                this.FileWriterFinished?.Invoke(this);
                this.OnProcessFinished(this);
            }
        }
    }
}
