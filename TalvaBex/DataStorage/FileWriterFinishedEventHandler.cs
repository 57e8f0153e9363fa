/*
 * Callback receiving the file writer that has finished.
 */
using TalvaBex.DataStorage.File;

namespace TalvaBex.DataStorage
{
    public delegate void FileWriterFinishedEventHandler(FileWriter fileWriter);

}
