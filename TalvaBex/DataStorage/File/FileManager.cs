/*
 * Sends incoming sample packages to one file writer per analog module and stream pair. Writers are
 * created on first use and kept in a static dictionary shared by every instance. Process drops
 * packages whose pair has no entry in the global sessions collection. A writer removes itself from
 * the dictionary when it reports it has finished. Close closes each writer and writes a session
 * text file into that writer's folder unless one already exists.
 */
namespace TalvaBex.DataStorage.File;

public class FileManager : AStorageManager
{
    #region Constructors

    public FileManager(string folder,
                       int rowsPerFile)
        : base(folder, rowsPerFile)
    {

    }

    public event FileWriterFinishedEventHandler FileWriterFinished;

    #endregion
    #region Methods

    public override void Process(FrameDataProcessing.DataSamplePackage samplePackage)
    {
        var analogModuleId = samplePackage.AnalogModuleId;
        var streamId = samplePackage.StreamId;
        var session = GlobalVariables.SessionsCollection[analogModuleId, streamId];
        if (session is null)
            return;
        GetFileWriter(analogModuleId, streamId).Insert(samplePackage);
    }

    #endregion

    #region Fields

    private static readonly System.Collections.Concurrent.ConcurrentDictionary<int, FileWriter> FileWriters = new();

    #endregion

    #region Private members

    private FileWriter GetFileWriter(int analogModuleId, int streamId)
    {
        // Packs the pair into one key, for example module 3 and stream 7 give 3007.
        var fileKey = analogModuleId * 1000 + streamId;
        // The check and the add run under one lock, so two threads never both create a writer for
        // the same key.
        lock (FileWriters)
        {
            if (!FileWriters.ContainsKey(fileKey))
            {
                var fileWriter = new FileWriter(Folder, RowsPerFile, analogModuleId, streamId);
                // Closes the writer and drops the key captured at creation, so the next package
                // for this pair creates a new writer.
                fileWriter.FileWriterFinished += (fileWriter) =>
                {
                    fileWriter?.Close();
                    FileWriters.TryRemove(fileKey, out fileWriter);
                };

                OnProgressStarted(fileWriter);

                FileWriters.TryAdd(fileKey, fileWriter);
            }
        }
        return FileWriters[fileKey];
    }

    public override void Close()
    {
        foreach (var fileWriter in FileWriters.Values)
        {
            // Errors are swallowed so one failing writer does not stop the rest from being closed.
            try
            {
                fileWriter?.Close();

                var analogModuleId = fileWriter.AnalogModuleId;
                var streamId = fileWriter.StreamId;
                var sessionInfo = GlobalVariables.SessionsCollection[analogModuleId, streamId];
                if (sessionInfo is null)
                    continue;

                string fileName;
                // Module 0 and stream 0 give "session.txt", while module 2 and stream 5 give
                // "02.05-session.txt".
                if (analogModuleId == 0 && streamId == 0)
                    fileName = "session.txt";
                else
                    fileName = $"{analogModuleId:00}.{streamId:00}-session.txt";

                var folderName = fileWriter.FolderName;

                fileName = System.IO.Path.Combine(folderName, fileName);
                // An existing session file is left as it is.
                if (System.IO.File.Exists(fileName))
                    continue;

                var contents = sessionInfo.ToString();
                System.IO.File.WriteAllText(fileName, contents, System.Text.Encoding.UTF8);
            }
            catch { }
        }
    }
    #endregion
}
