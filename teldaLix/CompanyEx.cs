/*
 * Holds a company record with its path, backup exclusion, data mode, cloud sync state, lock and
 * changeset counters, and turns it into text through Write. Write emits a begin marker, then each
 * of the twenty-two fields on its own line in declaration order, then an end marker.
 */
using System.IO;

namespace teldaLix
{
    public struct CompanyEx
    {
        public int m_Id;

        public string m_Path;
        public bool m_fBackupExclusion;
        public string m_Company;

        public int m_DataMode;

        public bool m_fCloudEnabled;
        public string m_CloudClientId;
        public int m_SyncSettings;
        public int m_PriorityLevel;

        public string m_LastCloudActivityTime;
        public string m_DataSyncState;
        public string m_FileSyncState;
        public string m_VerbSyncState;
        public bool m_fInitialCloudTransferComplete;

        /// <summary>
        /// Despite the flag-style prefix this is an int, so Write emits its number rather than True
        /// or False.
        /// </summary>
        public int m_fLockDown;
        public int m_OpInProgress;

        public int m_DataMajorVersion;

        public int m_ChangesetsNotComplete;
        public int m_ChangesetsNotUploaded;
        public int m_ChangesetsNotCommitted;

        public bool m_HasLock;
        public string m_LastClashOwner;

        /// <summary>
        /// No field names are written, so a value's meaning comes only from its position between
        /// the markers; adding, removing or reordering a line shifts every later value. The caller
        /// owns the stream, and nothing here flushes or closes it.
        /// </summary>
        public void Write(System.IO.StreamWriter stream)
        {
            stream.WriteLine("Begin - CompanyEx");

            stream.WriteLine(m_Id.ToString());
            // A null string field comes out as an empty line, so the line count between the
            // markers stays the same.
            stream.WriteLine(m_Path);
            stream.WriteLine(m_fBackupExclusion.ToString());
            stream.WriteLine(m_Company);
            stream.WriteLine(m_DataMode.ToString());
            stream.WriteLine(m_fCloudEnabled.ToString());
            stream.WriteLine(m_CloudClientId);
            stream.WriteLine(m_SyncSettings.ToString());
            stream.WriteLine(m_PriorityLevel.ToString());
            stream.WriteLine(m_LastCloudActivityTime);
            stream.WriteLine(m_DataSyncState);
            stream.WriteLine(m_FileSyncState);
            stream.WriteLine(m_VerbSyncState);
            stream.WriteLine(m_fInitialCloudTransferComplete.ToString());
            stream.WriteLine(m_fLockDown.ToString());
            stream.WriteLine(m_OpInProgress.ToString());
            stream.WriteLine(m_DataMajorVersion.ToString());
            stream.WriteLine(m_ChangesetsNotComplete.ToString());
            stream.WriteLine(m_ChangesetsNotUploaded.ToString());
            stream.WriteLine(m_ChangesetsNotCommitted.ToString());
            stream.WriteLine(m_HasLock.ToString());
            stream.WriteLine(m_LastClashOwner);

            stream.WriteLine("End - CompanyEx");
        }
    }
}
