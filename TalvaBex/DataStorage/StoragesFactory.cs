/*
 * Builds the storage providers selected by the global save setting: file, database, or both.
 */
using System.Collections.Generic; 
using TalvaBex.DataStorage.DataBase;
using TalvaBex.DataStorage.File;
using TalvaBex.Enumerations;

namespace TalvaBex.DataStorage
{
    using Settings;

    public class StoragesFactory
    {
        public static IList<AStorage> Get()
        {
            List<AStorage> providers = new List<AStorage>();
            // With no application settings, or a save provider outside these three cases, the list
            // comes back empty.
            if (GlobalVariables.ApplicationSettings == null)
                return providers;

            switch (GlobalVariables.ApplicationSettings.Storage.SaveProvider)
            {
                case StorageType.File:
                    providers.Add(new FileStorage());
                    break;
                case StorageType.Database:
                    providers.Add(new DatabaseStorage());
                    break;
                case StorageType.DatabaseAndFile:
                    // File storage goes first, so it is opened and fed before the database.
                    providers.Add(new FileStorage());
                    providers.Add(new DatabaseStorage());
                    break;
            }

            return providers;
        }
    }
}
