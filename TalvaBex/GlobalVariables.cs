/*
 * Holds static state shared across the program: an OpenGL readiness flag, the application
 * settings, the session collection and the dispatcher used to reach a UI thread. The static
 * constructor creates the single SessionsCollection. The only assignment to SessionsCollection
 * shown here is in that constructor, and the Dispatcher setter ignores null.
 */
using System.Windows.Threading;
using TalvaBex.DeviceSession;
using TalvaBex.Settings;

namespace TalvaBex
{
    public class GlobalVariables
    {
        static GlobalVariables()
        {
            isOpenGlReady = false;
            SessionsCollection = new SessionsCollection();
        }

        private static bool isOpenGlReady;
        private static AppSettings applicationSettings;
        private static Dispatcher? dispatcher;

        public static bool IsOpenGlReady
        {
            get => isOpenGlReady;
            set => isOpenGlReady = value;
        }

        public static float SessionMinimalFrequency { get; set; }

        public static AppSettings ApplicationSettings
        {
            // Falls back lazily to AppSettings.Default on the first read, or after null was
            // assigned, and keeps that instance so later reads return the same object.
            get => applicationSettings ?? (applicationSettings = AppSettings.Default);
            set => applicationSettings = value;
        }

        public static GeneralSessionsInfo? GeneralSessionsInfo
        {
            get
            {
                GeneralSessionsInfo? result = null;
                // Any exception thrown while reading the collection's info is swallowed, and null
                // is returned instead.
                try
                {
                    result = SessionsCollection.GeneralSessionsInfo;
                }
                catch
                {
                }

                return result;
            }
            set
            {
                if (SessionsCollection == null)
                    return;

                SessionsCollection.GeneralSessionsInfo = value;
            }
        }

        public static Dispatcher Dispatcher
        {
            // With no dispatcher set, this returns the dispatcher of whichever thread reads the
            // property, so a read from a worker thread targets that thread, not the UI thread.
            get => dispatcher ?? Dispatcher.CurrentDispatcher;
            set
            {
                if (value == null)
                    return;

                dispatcher = value;
            }
        }

        public static SessionsCollection SessionsCollection { get; private set; }
        public static bool MarkPixelsOutOfRange { get; set; }

        public static bool IsDataCaptureEnabled { get; set; }
    }
}
