/*
 * Builds a browsable tree of recorded sessions from LiteDB files, one data.db per subfolder of
 * Path, and loads a single file's settings and sessions. GetTree collects every session with the
 * file it came from via GetStorageSessions, sorts them by start time, then Push files each into a
 * year-and-month node and a day node beneath it. Day nodes keep their sessions in Tag rather than
 * Items. GetSessionInformation works on one file alone and reports failure by returning both
 * outputs as null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using LiteDB;
using TalvaBex.DeviceSession;
using TalvaBex.Models;
using TalvaBex.Settings;

namespace TalvaBex.Helpers
{
    public class DatabaseHelper
    {
        private const string DefaultDatabaseFileName = "data.db";
        public static string DefaultDatabaseName => DefaultDatabaseFileName;
        public string Path { get; set; }

        public DatabaseHelper(string path)
        {
            Path = path;
        }

        public List<SessionTreeItemModel> GetTree()
        {
            var storage = GetStorageSessions();
            // Sorting first means month and day nodes are created in chronological order, and each
            // day's Tag list stays ordered by start time.
            var sortedSessionsInFileTime = storage.FindAll(x => x != null).OrderBy(x => x.SessionModel.StartTime).ToList();
            return GroupSessions(sortedSessionsInFileTime);
        }

        public List<SessionsFileModel> GetStorageSessions()
        {
            var list = new List<SessionsFileModel>();
            // A missing folder yields an empty list rather than an error; only the immediate
            // subfolders are searched.
            if (Directory.Exists(Path))
            {
                var directories = Directory.GetDirectories(Path);
                foreach (var directory in directories)
                {
                    var file = System.IO.Path.Combine(directory, DefaultDatabaseFileName);
                    if (File.Exists(file))
                    {
                        // Any file that cannot be opened or read is skipped, though sessions
                        // already added from it before the failure stay in the list.
                        try
                        {
                            using var db = new LiteDatabase(file);
                            var sessions = db.GetCollection<SessionInfoModel>().FindAll();
                            if (sessions.Count() == 0) continue;
                            foreach (var session in sessions)
                            {
                                if (session == null) continue;
                                list.Add(new SessionsFileModel() { FileName = file, SessionModel = session });
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Relies on the input being sorted; it only appends, so the tree keeps the order of
        /// arrival.
        /// </summary>
        private List<SessionTreeItemModel> GroupSessions(List<SessionsFileModel> sortedSessions)
        {
            var group = new List<SessionTreeItemModel>();
            foreach (var session in sortedSessions)
            {
                Push(group, session);
            }

            return group;
        }

        /// <summary>
        /// A session starting on the 5th, a Tuesday, lands under the node named by its year and
        /// month, then under the day node "5, Tuesday", which is created on first use.
        /// </summary>
        private void Push(List<SessionTreeItemModel> tree, SessionsFileModel session)
        {
            var time = session.SessionModel.StartTime;
            var name = GetYearAndMonthString(time);
            if (tree.Find(x => (x.Name == name)) == null)
                tree.Add(new SessionTreeItemModel() { Name = name, Items = new List<SessionTreeItemModel>() });
            var yearMonthGroup = tree.Find(x => x.Name == name);
            name = GetDayString(time);
            if (yearMonthGroup.Items.Find(x => x.Name == name) == null)
                yearMonthGroup.Items.Add(new SessionTreeItemModel()
                { Name = name, Items = new List<SessionTreeItemModel>(), Tag = new List<SessionsFileModel>() });
            var dayGroup = yearMonthGroup.Items.Find(x => x.Name == name);
            (dayGroup.Tag as List<SessionsFileModel>).Add(session);
        }

        private string GetYearAndMonthString(DateTime date)
        {
            // The invariant culture gives English month names whatever the machine's locale.
            return $"{date.Year}, {date.ToString("MMMMM", CultureInfo.InvariantCulture)}";
        }

        private string GetDayString(DateTime date)
        {
            // Day names only need to be unique within one month, which the day number guarantees.
            return $"{date.Day}, {date.DayOfWeek}";
        }

        public static void GetSessionInformation(string fileName, out AppSettings appSettings, out SessionsCollection sessions)
        {
            try
            {
                using var db = new LiteDatabase(fileName);
                // The first record with a non-zero Id is used for the shared session information
                // and the settings.
                var generalInfo = (GeneralSessionsInfo)db.GetCollection<GeneralSessionsInfoModel>().FindOne(x => x.Id != 0);
                appSettings = (AppSettings)db.GetCollection<AppSettingsModel>().FindOne(x => x.Id != 0);
                var sessionList = db.GetCollection<SessionInfoModel>().FindAll();
                sessions = new SessionsCollection()
                { GeneralSessionsInfo = generalInfo };
                foreach (var session in sessionList)
                {
                    sessions.Add((SessionInfo)session);
                }
            }
            catch
            {
                // Both outputs are nulled together so callers can test either one for failure.
                appSettings = null;
                sessions = null;
            }
        }
    }
}
