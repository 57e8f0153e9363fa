/*
 * Saves the latest sample as a PNG file at a fixed timer interval while running. Start picks a
 * fresh timestamped folder under the configured directory and starts the timer. On each tick, the
 * timer takes the package most recently stored by ProcessPackage, renders it through the hub
 * helper and writes it as a file named by its millisecond timestamp. Stop halts the timer and
 * leaves the folder in place.
 */
using System;
using System.Threading.Tasks;
using System.Timers;
using System.IO;

using TalvaBex.Helpers;
using TalvaBex.Settings;

namespace TalvaBex.DataHub
{
    public class FolderHub : AHub
    {
        #region Properties
        private AppSettings Settings { get; set; }
        private string FolderName { get; set; }
        private Timer HubTimer { get; set; }
        private readonly HubHelper hubHelper = new HubHelper();
        #endregion

        #region Ctor
        public FolderHub()
        {
            Settings = GlobalVariables.ApplicationSettings;
            // The configured interval goes straight to System.Timers.Timer, so it is taken as
            // milliseconds.
            HubTimer = new Timer(Settings.Hub.Interval);
            HubTimer.Elapsed += Event__Elapsed__Timer;
        }
        #endregion

        #region Events
        private void Event__Elapsed__Timer(object sender, ElapsedEventArgs args)
        {
            // The work runs off the timer thread. Any exception, including one from a tick that
            // fires before any package has arrived, is swallowed, and that tick writes nothing.
            Task.Run(() =>
            {
                try
                {
                    // One read of the shared package, so the image and its file name come from the
                    // same frame even when a new package arrives meanwhile.
                    var sample = CurrentDataSample;
                    using var bmp = hubHelper.GetBitmap(sample);
                    // If there is no image for this package, no file is written on this tick.
                    if (bmp == null) return;
                    string fileName = Path.Combine(FolderName, $"{sample.ToDataSample().TimestampMilliseconds}.png");
                    using var fs = File.Create(fileName);
                    bmp.SaveAsPng(fs);
                    fs.Close();
                }
                catch { }
            });
        }
        #endregion

        #region Overrides
        public override void Start(DateTime start)
        {
            int copyNum = 0;
            do
            {
                // The folder is named by the start time in yyyyMMdd_HHmmss plus _png. If that name
                // exists, the loop tries _png(1), _png(2) and so on until it finds a free name.
                FolderName = Path.Combine(Settings.Hub.Directory, start.ToString("yyyyMMdd_HHmmss") + "_png" + (copyNum > 0 ? $"({copyNum})" : ""));
                ++copyNum;
            }
            while (Directory.Exists(FolderName));

            Directory.CreateDirectory(FolderName);
            HubTimer.Start();
        }

        public override void Stop()
        {
            HubTimer.Stop();
        }
        #endregion
    }
}
