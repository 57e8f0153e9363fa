/*
 * Maps the stored settings record to the runtime AppSettings and back through two explicit casts
 * that carry the Storage, Hub, View and Connection groups across unchanged.
 */
using TalvaBex.Settings;

namespace TalvaBex.Models
{
    public class AppSettingsModel
    {
        /// <summary>
        /// Record key; neither cast reads or writes it.
        /// </summary>
        public int Id { get; set; }
        public StorageSettings Storage { get; set; }
        public HubSettings Hub { get; set; }
        public ViewSettings View { get; set; }
        public ConnectionSettings Connection { get; set; }

        /// <summary>
        /// Only the references are copied, so both objects share the same settings instances; Id is
        /// not carried across.
        /// </summary>
        public static explicit operator AppSettings(AppSettingsModel appSettingsModel)
        {
            return new AppSettings()
            {
                Storage = appSettingsModel.Storage,
                Hub = appSettingsModel.Hub,
                View = appSettingsModel.View,
                Connection = appSettingsModel.Connection
            };
        }

        public static explicit operator AppSettingsModel(AppSettings appSettings)
        {
            // The new model keeps Id at 0, and a null appSettings throws NullReferenceException on
            // the first property read.
            return new AppSettingsModel()
            {
                Storage = appSettings.Storage,
                Hub = appSettings.Hub,
                View = appSettings.View,
                Connection = appSettings.Connection
            };
        }
    }
}
