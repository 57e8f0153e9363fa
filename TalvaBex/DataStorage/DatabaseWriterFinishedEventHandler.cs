/*
 * Callback receiving the database writer that has finished.
 */
using TalvaBex.DataStorage.DataBase;

namespace TalvaBex.DataStorage
{
    public delegate void DatabaseWriterFinishedEventHandler(DatabaseWriter databaseWriter);
}
