/*
 * Holds the service's switches for logging categories, UDP, traffic encryption, request timeout,
 * crash dumps, client notifications, backup and restore logging, and snapshot retention. Write
 * turns them into text. Unlike the other dump structs, each line names its setting, then a space,
 * then the value, so a line can be read by its name rather than only by its position.
 */
using System.IO;

namespace teldaLix
{
    public struct DataServiceRegSettings
    {
        public bool m_DataServiceLoggingEnabled;
        public bool m_LogErrors;
        public bool m_LogWarnings;
        public bool m_LogInformation;
        public bool m_LogVerbose;
        public bool m_LogGeneral;
        public bool m_LogCloud;
        public bool m_LogHttpRequest;
        public bool m_LogVerbQueue;
        public bool m_LogBackgroundTasks;
        public bool m_LogFileIO;
        public bool m_DisableLogFileTruncation;

        public bool m_ControlServiceLoggingEnabled;
        public bool m_DisableUdp;
        public bool m_DisableTrafficEncryption;

        public bool m_RequestTimeoutEnabled;
        /// <summary>
        /// Stored apart from m_RequestTimeoutEnabled, so a value here is kept and written even
        /// while that flag is false.
        /// </summary>
        public int m_RequestTimeoutMs;

        public bool m_DisableCrashDumps;

        public bool m_DisableClientNotifications;

        public bool m_EnableBackupLogging;
        public bool m_EnableRestoreLogging;

        public bool m_RetainSnapshots;

        /// <summary>
        /// Booleans come out as True or False from bool.ToString, so a line reads like LogErrors
        /// True; RequestTimeoutMs is the only numeric value. Each label is typed by hand and drops
        /// the m_ prefix, so renaming a field leaves the output unchanged unless its label string
        /// is edited too.
        /// </summary>
        public void Write(System.IO.StreamWriter stream)
        {
            stream.WriteLine("Begin - DataServiceRegSettings");

            stream.WriteLine("DataServiceLoggingEnabled " + m_DataServiceLoggingEnabled.ToString());
            stream.WriteLine("LogErrors " + m_LogErrors.ToString());
            stream.WriteLine("LogWarnings " + m_LogWarnings.ToString());
            stream.WriteLine("LogInformation " + m_LogInformation.ToString());
            stream.WriteLine("LogVerbose " + m_LogVerbose.ToString());
            stream.WriteLine("LogGeneral " + m_LogGeneral.ToString());
            stream.WriteLine("LogCloud " + m_LogCloud.ToString());
            stream.WriteLine("LogHttpRequest " + m_LogHttpRequest.ToString());
            stream.WriteLine("LogVerbQueue " + m_LogVerbQueue.ToString());
            stream.WriteLine("LogBackgroundTasks " + m_LogBackgroundTasks.ToString());
            stream.WriteLine("LogFileIO " + m_LogFileIO.ToString());
            stream.WriteLine("DisableLogFileTruncation " + m_DisableLogFileTruncation.ToString());

            stream.WriteLine("ControlServiceLoggingEnabled " + m_ControlServiceLoggingEnabled.ToString());
            stream.WriteLine("DisableUdp " + m_DisableUdp.ToString());
            stream.WriteLine("DisableTrafficEncryption " + m_DisableTrafficEncryption.ToString());

            stream.WriteLine("RequestTimeoutEnabled " + m_RequestTimeoutEnabled.ToString());
            stream.WriteLine("RequestTimeoutMs " + m_RequestTimeoutMs.ToString());

            stream.WriteLine("DisableCrashDumps " + m_DisableCrashDumps.ToString());

            stream.WriteLine("DisableClientNotifications " + m_DisableClientNotifications.ToString());

            stream.WriteLine("EnableBackupLogging " + m_EnableBackupLogging.ToString());
            stream.WriteLine("EnableRestoreLogging " + m_EnableRestoreLogging.ToString());

            stream.WriteLine("RetainSnapshots " + m_RetainSnapshots.ToString());

            stream.WriteLine("End - DataServiceRegSettings");
        }
    }
}
