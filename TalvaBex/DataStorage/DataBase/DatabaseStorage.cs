/*
 * Storage back end that writes a recording session into a new timestamped folder through a
 * DatabaseManager. Open must run before ProcessPackage or Close, because both dereference the
 * manager it creates. Open also subscribes to the manager's events before any package arrives, so
 * the lazily created writer picks up the finished handler. Progress reports from the manager are
 * raised again as this storage's own.
 */
using TalvaBex.DataStorage.DataBase;
using TalvaBex.FrameDataProcessing;
using TalvaBex.Interfaces;
using TalvaBex.Process;
using System;
using System.IO;

namespace TalvaBex.DataStorage.DataBase
{
    public class DatabaseStorage : AStorage
    {
        private DatabaseManager Database { get; set; }

        public DatabaseStorage() :
            base()
        { }

        public override void Open(string folder = null)
        {
            // The folder name has one-second resolution and a _db suffix, so a second Open within
            // the same second reuses the existing folder.
            this.FolderName = Path.Combine(Settings.Storage.Directory, DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_db");
            if (!Directory.Exists(this.FolderName)) Directory.CreateDirectory(this.FolderName);

            this.Database = new DatabaseManager(this.FolderName, Settings.Storage.RowsPerFile, Settings.Storage.UnsensibleBits);
            this.Database.DatabaseWriterFinished += this.Event__DatabaseWriterFinished__Database;
            this.Database.ProgressStarted += this.Event__ProgressStarted__Database;
        }

        public override void Close()
        {
            lock (this)
            {
                this.Database.Close();
            }
        }

        public override void ProcessPackage(DataSamplePackage samplePackage)
        {
            this.Database.Process(samplePackage);
        }

        private void Event__ProgressStarted__Database(IProgress progress)
        {
            // Passes the manager's progress on to this storage's subscribers.
            this.OnProgressStarted(progress);
        }

        private void Event__DatabaseWriterFinished__Database(DatabaseWriter writer)
        {
            lock (this)
            {
            }
        }
    }
}
