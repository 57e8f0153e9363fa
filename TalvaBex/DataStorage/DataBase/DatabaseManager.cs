/*
 * Feeds sample packages into a single DatabaseWriter that is created on the first Process call, so
 * no database file is opened until data arrives. When the writer is created, its finished event is
 * wired to this manager's own subscribers and to a handler that closes the writer. The writer is
 * then announced as a started progress. Close forwards to the writer only if one was created.
 */
using TalvaBex.FrameDataProcessing;
using TalvaBex.Process;

namespace TalvaBex.DataStorage.DataBase
{
    public class DatabaseManager : AStorageManager
    {
        public event DatabaseWriterFinishedEventHandler DatabaseWriterFinished;

        private DatabaseWriter DatabaseWriter { get; set; }
        private int UnsensibleBits { get; set; }

        /// <summary>
        /// rowsPerFile goes to the base class only; unsensibleBits is kept for the writer's frame
        /// comparison filter.
        /// </summary>
        public DatabaseManager(string folder, int rowsPerFile, int unsensibleBits) : base(folder, rowsPerFile)
        {
            this.UnsensibleBits = unsensibleBits;
        }

        public override void Process(DataSamplePackage samplePackage)
        {
            this.GetDatabaseWriter().Insert(samplePackage);
        }

        private DatabaseWriter GetDatabaseWriter()
        {
            if (this.DatabaseWriter == null)
            {
                var databaseWriter = new DatabaseWriter(this.Folder, UnsensibleBits);
                // Adds the delegate that the manager's event holds at this moment, so handlers
                // subscribed to the manager after the writer exists are not called.
                databaseWriter.DatabaseWriterFinished += this.DatabaseWriterFinished;
                databaseWriter.DatabaseWriterFinished += (database) =>
                {
                    database?.Close();
                };
                // Progress is announced before the writer is stored, so it is reported exactly
                // once.
                this.OnProgressStarted(databaseWriter);
                this.DatabaseWriter = databaseWriter;
            }
            return this.DatabaseWriter;
        }

        public override void Close()
        {
            this.DatabaseWriter?.Close();
        }
    }
}
