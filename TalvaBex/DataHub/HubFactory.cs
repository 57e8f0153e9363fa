/*
 * Builds the list of hubs from the global application settings. It adds a folder, image and JSON
 * hub for each one whose status is Enabled, in that order, and returns an empty list when no
 * settings are loaded.
 */
using System.Collections.Generic;

using TalvaBex.Enumerations;
using TalvaBex.Settings;

namespace TalvaBex.DataHub
{
    public class HubFactory
    {
        public static IList<AHub> Get()
        {
            var hubs = new List<AHub>();
            var settings = GlobalVariables.ApplicationSettings;
            if (settings == null)
            {
                return hubs;
            }

            if (settings.Hub.FolderHubStatus == HubStatus.Enabled)
            {
                hubs.Add(new FolderHub());
            }

            if (settings.Hub.ImageHubStatus == HubStatus.Enabled)
            {
                hubs.Add(new ImageHub());
            }

            if (settings.Hub.JsonHubStatus == HubStatus.Enabled)
            {
                hubs.Add(new JsonHub());
            }

            return hubs;
        }
    }
}
