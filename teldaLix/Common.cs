using System;
using System.Linq;

namespace teldaLix
{
    public struct Settings
    {
        public bool DailyBackupEnabled;

        public string DailyBackupTime;

        public bool RegularBackupEnabled;

        public uint RegularBackupIntervalHours;

        public string RegularBackupStartingAt;

        public uint DeleteBackupsOlderThanDays;

        public uint DeleteCheckDataOlderThanDays;

        public char BackupDrive;

        public uint SpaceLimitGB;

        public bool LimitReached;
    };

    public struct Company
    {
        public uint Id;

        public string Path;

        public bool BackupEnabled;

        public string CompanyName;

        public string DataVersion;
    };

    public enum ServiceStatus
    {
        Unknown = 0,
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7,
        NotInstalled = 8,
    };

    public enum BackupRestoreNotification
    {
        BeginRestoreNotification = 0,
        BeginBackupNotification = 1,
        EndRestoreNotification = 2,
        EndBackupNotification = 3,
        RegisterBackupRestoreNotifications = 4,
        UnRegisterBackupRestoreNotifications = 5,
        PreBackupNotification = 6,
        PostRestoreNotification = 7,
        JobTimedOut = 8,
    };

    public enum ServiceCallResult
    {
        Unsupported = 0,
        Success = 1,
        ConnectionError = 2,
        AccessDenied = 3,
        DatabaseError = 4,
        NotConnected = 5,
        NotFound = 6,
        SettingsError = 7,
        ServiceError = 8,
        UnknownVersion = 9
    };

    public enum BackupState
    {
        NoCheckDataResult = 0,
        CheckDataNotRun = 1,
        RunWithErrors = 2,
        RunWithWarnings = 3,
        RunWithComments = 4,
        RunNoErrorsWarningsOrcomments = 5,
    };

    public enum ColumnName
    {
        Id = 0,
        CompanyName,
        DateAndTime,
        BackupPath,
        Size,
        Errors,
        Warnings,
        Comments,
        User,
        PcName,
        LoginTime,
        BackupEnabled,
        Path,
        CompanyId,
        DataMode,
        SnapshotId,
        ConnectionType,
        DataVersion,
        Deleted,
    };

    public enum FilterOperator
    {
        Equal = 0,
        NotEqual,
        GreaterThan,
        LessThan,
        GreaterOrEqualThan,
        LessOrEqualTo,
    };

    public struct SortCriterion
    {
        public ColumnName Column;
        public bool Descending;
    };

    public struct FilterCriterion
    {
        public ColumnName Column;
        public FilterOperator Operator;
        public string Value;
    };

    public struct Backup
    {
        public uint Id;
        public uint CompanyId;
        public string CompanyName;
        public string Time;
        public string BackupPath;
        public BackupState BackupStatus;
        public Int64 SizeBytes;
        public string DataVersion;
    };

    public struct CheckDataResult
    {
        public uint Id;
        public uint CompanyId;
        public string CompanyName;
        public string Time;
        public uint Errors;
        public uint Warnings;
        public uint Comments;
        public string DataVersion;
    };

    public struct User
    {
        public uint Id;
        public string UserName;
        public string Client;
        public string LoginTime;
        public string CompanyName;
        public string DataVersion;
    };

    public struct BackupFileTypes
    {
        public bool AccountsDataEnabled;
        public bool ReportsEnabled;
        public bool LayoutsEnabled;
        public bool AttachmentsEnabled;
        public bool ImagesEnabled;
        public bool ArchivesEnabled;
        public bool TmailDatabaseEnabled;
        public bool HmrcSubmissionsEnabled;
    };

    public enum eDebugHookType
    {
        Dbg_Unknown = 0,
        Dbg_AcquireLock,            // Company Open (project.db, backstage.db) / New Company / New Project
        Dbg_ReleaseLock,            // Company Close (project.db, backstage.db) / Clash on Replay Payload (rec.db, backstage.db)
        Dbg_RefreshLock,            // Refreshing client cloud acquired lock (to prevent lock expiry)
        Dbg_PushPayload,            // Client spawns visible changeset upload thread to push data
        Dbg_PushRebase,             // Client spawns silent changeset upload thread to push data after replaying changesets
        Dbg_PullPayload,            // Client spawns body upload thread to pull data
        Dbg_PullRebase,             // Client spawns body + prefix upload thread to pull data after Bulkmod/ImportBody
        Dbg_ReplayedChange,         // Replayed changeset (received by another client to build up their single-user data)
        Dbg_ReplayedTruncate,       // Replayed changeset tail-truncate (after previous changeset was found to have errors)
        Dbg_ReplayedRebase,         // Replayed Rebase changeset
        Dbg_FileError,              // Data diff rejected before upload (eg. missing _mtadd file)
        Dbg_FileOpen,               // Opened project.db/backstage.db (read-only or writable)
        Dbg_FileClose,              // Closed   project.db/backstage.db (read-only or writable)
        Dbg_FileWrite,              // Data diff of project.db/backstage.db has been written to disk
    };

    public enum Flags_DataService
    {
        FDS_WinFirewallRuleGood = 0x00000001,
    };

    public struct FileHash
    {
        public eDebugHookType type;
        public string host;
        public string datasetId;
        public string file;
        public string hash;
    };

    public struct DebugEvent
    {
        // eDebugHookType
        public eDebugHookType m_DebugHookType;
        // This is currently the company data file folder
        public string m_DataPath;
        // The internal UUID from projects.ini - all databases and attachments of same dataset share it (needed to locate close project.db if synth events delayed)
        public string m_DatasetId;
        // File that needs rewriting to learn about the sync state of the dataset
        public string m_File;
        // Scope for finding m_File during replay, may branch between last part of path and filename in m_DataPath
        public string m_Scope;
        // Company sync-state before this event
        public string m_SyncState;
        // New sync-state proposed/affected by this event
        public string m_NewSyncState;
        // Description, literally used for displaying a summary of what this debug event plans to achieve
        public string m_Description;
        public uint m_Position;
        public uint m_Size;
        public uint m_BytesWritten;
        // input into CreateFile
        public uint m_AccessMode;
        // input into CreateFile
        public uint m_ShareMode;
        // input into CreateFile
        public uint m_CreationDisposition;
        // input into CreateFile
        public uint m_FlagsAndAttributes;
        public bool m_fFileExistsCheck;
    };

    public enum DataServiceDiagResult
    {
        Success = 0,
        UnableToConnect = 1,
    };

    public enum AuthScheme
    {
        AuthScheme_None = 0,
        AuthScheme_ManagerUserRequired = 1 << 0,
        AuthScheme_WinLogonRequired = 1 << 1,
    };
}
