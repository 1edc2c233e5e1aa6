/*
 * Wraps two native admin libraries, one for major version 21 and one for 22, behind an instance
 * API. Each call marshals its strings to ANSI heap buffers, calls the matching export, frees the
 * buffers and turns the integer code into a ServiceCallResult. A successful Connect or Connect_Raw
 * records _majorVersion, and the version-aware methods read it to pick the 21 or 22 export; every
 * other native call goes to the 22 library. List queries pass the native side a function pointer
 * to a private callback, which appends each record to a private cache; the public method then
 * copies that cache out after the native call returns. Sort, filter and id criteria are staged in
 * the native library by separate calls before the query or flush that uses them, and are cleared
 * again afterwards.
 */
namespace teldaLix
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// One instance holds the version chosen at connect time, the delegates handed to native code
    /// and the caches those delegates fill. The _v21 and _v22 externs bind the same entry point
    /// names in two different DLLs, and the suffix tells which DLL a call goes to.
    /// </summary>
    public class AdminClient
    {
        // Import some DLL functions from the core library

        [DllImport("sg50AdminDll.dll", EntryPoint = "ADMSetProxy")]
        static extern int ADMSetProxy_v21(bool fUseProxy, IntPtr proxyAddress, IntPtr domain, IntPtr username, IntPtr password);

        /// <summary>
        /// Returns no data directly. GetProxySettings passes a pointer to _GetProxySettingsDelegate
        /// here when _majorVersion is 21, so the values arrive through GetProxySettingsCallback.
        /// </summary>
        [DllImport("sg50AdminDll.dll", EntryPoint = "AdminGetProxySettings")]
        static extern int AdminGetProxySettings_v21(IntPtr callback);

        /// <summary>
        /// Used only by Connect_Raw, when the caller asks for major version 21.
        /// </summary>
        [DllImport("sg50AdminDll.dll", EntryPoint = "AdminConnect_Raw")]
        static extern int AdminConnect_Raw_v21(IntPtr host, IntPtr appName);

        [DllImport("sg50AdminDll.dll", EntryPoint = "AdminDisconnect")]
        static extern void AdminDisconnect_v21();

        [DllImport("sg50AdminDll.dll", EntryPoint = "SelectConnection")]
        static extern void SelectConnection_v21(int id);

        [DllImport("sg50AdminDll.dll", EntryPoint = "UnloadConnection")]
        static extern void UnloadConnection_v21(int id);

        /// <summary>
        /// The two AdminIsConnected imports share an entry point name but load different DLLs;
        /// IsConnected picks one by _majorVersion.
        /// </summary>
        [DllImport("sg50AdminDll.dll", EntryPoint = "AdminIsConnected")]
        static extern bool AdminIsConnected_v21();

        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "AdminIsConnected")]
        static extern bool AdminIsConnected_v22();

        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "AdminSilenceUi")]
        static extern void AdminSilenceUi_v22();

        /// <summary>
        /// The non-raw connect is imported only from the 22 library, so Connect always records
        /// version 22 when it succeeds.
        /// </summary>
        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "AdminConnect")]
        static extern int AdminConnect_v22(IntPtr host, IntPtr appName);

        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "AdminConnect_Raw")]
        static extern int AdminConnect_Raw_v22(IntPtr host, IntPtr appName);

        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "AdminDisconnect")]
        static extern void AdminDisconnect_v22();

        /// <summary>
        /// Rows come back through the callback pointer for the object type named by the ANSI
        /// string. startId and count are passed through unchanged, and totalCount is written back
        /// through ref.
        /// </summary>
        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "AdminQueryData")]
        static extern int AdminQueryData_v22(IntPtr callback, IntPtr type, UInt32 startId, UInt32 count, ref UInt32 totalCount);

        /// <summary>
        /// Sort and filter criteria live in the native library between calls. SetSortsAndFilters
        /// adds them, and both QueryData and GetCount clear them again after their own native call.
        /// </summary>
        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "AdminClearSortCriteria")]
        static extern int AdminClearSortCriteria_v22();

        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "AdminClearFilterCriteria")]
        static extern int AdminClearFilterCriteria_v22();

        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "AdminAddSortCriterion")]
        static extern int AdminAddSortCriterion_v22(UInt32 column, bool descending);

        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "AdminAddFilterCriterion")]
        static extern int AdminAddFilterCriterion_v22(UInt32 column, UInt32 op, IntPtr value);

        /// <summary>
        /// Applies the ids staged with AdminAddId_v22, each paired with its flag, as
        /// SetBackupEnabled does.
        /// </summary>
        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "AdminFlushBackupEnabled")]
        static extern int AdminFlushBackupEnabled_v22();

        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "AdminGetSettings")]
        static extern int AdminGetSettings_v22(IntPtr callback);

        /// <summary>
        /// The signed ints and the char mirror the Settings fields that SetSettings casts down from
        /// unsigned values. The argument order must match the order SetSettings passes.
        /// </summary>
        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "AdminSetSettings")]
        static extern int AdminSetSettings_v22(bool dailyBackupEnabled, IntPtr dailyBackupTime, bool regularBackupEnabled, int regularBackupIntervalHours, IntPtr dailyBackupStartingAt, int deleteBackupsOlderThanDays, int deleteCheckDataOlderThanDays, char backupDrive, int spaceLimitGB);

        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "AdminSetConnectionClosedCallback")]
        static extern void AdminSetConnectionClosedCallback_v22(IntPtr callback);

        /// <summary>
        /// Deletes using the staged id list; the bool is DeleteData's idsSelected, passed straight
        /// through.
        /// </summary>
        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "AdminDeleteDataFlush")]
        static extern int AdminDeleteDataFlush_v22(IntPtr type, bool idsSelected);

        /// <summary>
        /// Appends one id and flag to a staging list inside the native library. DeleteData and
        /// SetBackupEnabled share this list, which is why each clears it before staging.
        /// </summary>
        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "AdminAddId")]
        static extern void AdminAddId_v22(UInt32 id, bool flag);

        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "AdminClearIds")]
        static extern void AdminClearIds_v22();

        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "AdminGetCount")]
        static extern int AdminGetCount_v22(IntPtr type, ref UInt32 count);

        /// <summary>
        /// Eight ref bools in a fixed order. GetBackupTypeSettings binds them to BackupFileTypes
        /// fields by position, so both lists must stay in step.
        /// </summary>
        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "AdminGetBackupTypeSettings")]
        static extern int AdminGetBackupTypeSettings_v22(ref bool accountsDataEnabled, ref bool reportsEnabled, ref bool layoutsEnabled, ref bool attachmentsEnabled, ref bool imaginesEnabled, ref bool archivesEnabled, ref bool tmailDatabaseEnabled, ref bool hmrcSubmissionsEnabled);

        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "AdminSetBackupTypeSettings")]
        static extern int AdminSetBackupTypeSettings_v22(bool accountsDataEnabled, bool reportsEnabled, bool layoutsEnabled, bool attachmentsEnabled, bool imaginesEnabled, bool archivesEnabled, bool tmailDatabaseEnabled, bool hmrcSubmissionsEnabled);

        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "AdminGetTotalBackupBytes")]
        static extern int AdminGetTotalBackupBytes_v22(ref long bytes);

        /// <summary>
        /// Fills a byte buffer owned by the caller, up to the given length; GetServerFixedDrives
        /// passes 26.
        /// </summary>
        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "AdminGetServerDrives")]
        static extern int AdminGetServerDrives_v22(IntPtr driveBuffer, int length);

        /// <summary>
        /// The version constants are compared with _majorVersion and with Connect_Raw's
        /// majorVersion argument.
        /// </summary>
        private const int V22 = 22;
        private const int V21 = 21;
        /// <summary>
        /// Serialises the methods that clear and refill the shared caches below. Without it, two
        /// threads could interleave the Clear, the native call and the copy-out on the same cache.
        /// </summary>
        private object _lock = new object();
        /// <summary>
        /// Reused across GetServerFixedDrives calls and not cleared between them; its 26 slots
        /// match the buffer length passed to the native drive query.
        /// </summary>
        private byte[] _driveArray = new byte[26];
        /// <summary>
        /// QueryCallback fills these four caches while AdminQueryData_v22 runs, and QueryData reads
        /// them back. QueryData clears all four before each query.
        /// </summary>
        private List<User> _users = new List<User>();
        private List<Company> _companies = new List<Company>();
        private List<Backup> _backups = new List<Backup>();
        private List<CheckDataResult> _checkDataResults = new List<CheckDataResult>();
        /// <summary>
        /// Written field by field by GetSettingsCallback; GetSettings hands it out only on Success.
        /// </summary>
        private Settings _settings = new Settings();
        /// <summary>
        /// These delegates are created once in the constructor and kept in fields so they stay
        /// reachable while native code holds function pointers made from them. A pointer from
        /// GetFunctionPointerForDelegate does not by itself keep its delegate alive.
        /// </summary>
        private QueryCallbackDelegate _QueryCallbackDelegate;
        private GetSettingsDelegate _GetSettingsDelegate;
        private ConnectionClosedDelegate _ConnectionClosedDelegate;
        /// <summary>
        /// The native trampoline and the caller's handler share this signature, and the connection
        /// id arrives by ref.
        /// </summary>
        public delegate void ConnectionClosedDelegate(ref Int64 connectionId);
        /// <summary>
        /// The caller's handler, set by SetConnectionClosedCallback; ConnectionClosedCallback
        /// forwards to it.
        /// </summary>
        private ConnectionClosedDelegate _UserconnectionClosedDelegate;
        private ProxySettings _proxySettings = new ProxySettings();
        private GetProxySettingsDelegate _GetProxySettingsDelegate;


        /// <summary>
        /// Filled by OnGetRegSettings during GetDataServiceRegSettings_v22 and handed out only when
        /// that call succeeds.
        /// </summary>
        private DataServiceRegSettings _dataServiceRegSettings = new DataServiceRegSettings();
        private GetRegSettingsDelegate _GetRegSettingsDelegate;
        /// <summary>
        /// Each list below pairs with a delegate field whose callback appends one entry per native
        /// invocation. The public getter clears the list before its native call.
        /// </summary>
        private List<ServerThread> _serverThreads = new List<ServerThread>();
        private GetServerThreadStatusDelegate _GetServerThreadStatusDelegate;
        private List<DataServiceConnection> _dataServiceConnections = new List<DataServiceConnection>();
        private GetDataServiceConnectionsDelegate _GetDataServiceConnectionsDelegate;
        private List<CompanyEx> _companiesEx = new List<CompanyEx>();
        private GetCompaniesExDelegate _GetCompaniesExDelegate;
        private List<FileSession> _fileSessions = new List<FileSession>();
        private QueryFileSessionsDelegate _QueryFileSessionsDelegate;
        private List<MemUsage> _memUsage = new List<MemUsage>();
        private GetMemoryUsageDelegate _GetMemoryUsageDelegate;
        private List<ServiceCallStat> _ServiceCallStats = new List<ServiceCallStat>();
        private GetServiceCallCountDelegate _GetServiceCallCountDelegate;
        /// <summary>
        /// Single-value results. GetServiceCallName and GetServiceInfo return whatever the last
        /// callback stored here.
        /// </summary>
        private string _serviceCallName = "";
        private GetServiceCallNameDelegate _GetServiceCallNameDelegate;
        private string _dataServiceInfo = "";
        private GetDataServiceInfoDelegate _GetDataServiceInfoDelegate;

        /// <summary>
        /// Appended to by OnQueryCrashDumpsCallback and copied out by QueryDumpFiles.
        /// </summary>
        private List<string> _crashDumps = new List<string>();
        private QueryCrashDumpsDelegate _QueryCrashDumpsDelegate;

        /// <summary>
        /// Collects FileHash records between end-of-set markers in OnHashCallback, and is replaced
        /// by a new list after each set is handed on.
        /// </summary>
        private List<FileHash> _hashes = new List<FileHash>();
        private DebugEventDelegate _DebugEventDelegate;
        private DebugEventConnectionLostDelegate _DebugEventConnectionLostDelegate;
        /// <summary>
        /// Keeps each caller-supplied notification delegate reachable, keyed by the observer id the
        /// native side returned, until UnregisterBackupRestoreNotifications removes it.
        /// </summary>
        private Dictionary<UInt32, BackupRestoreNotificationDelegate> _BackupRestoreNotificationDelegates = new Dictionary<UInt32, BackupRestoreNotificationDelegate>();
        private DebugEventCallbackDelegate _DebugEventCallbackDelegate;
        private HashCallbackDelegate _HashCallbackDelegate;
        /// <summary>
        /// Zero until a connect succeeds. While it is zero, IsConnected returns false, Disconnect
        /// does nothing, and the proxy methods make no native call and report UnknownVersion.
        /// </summary>
        private int _majorVersion;

        /// <summary>
        /// Binds each private callback to its delegate field once, so every native call gets a
        /// pointer to the same long-lived delegate. The caller-supplied debug and notification
        /// handlers are set later by their registration methods.
        /// </summary>
        public AdminClient()
        {
            _QueryCallbackDelegate = new QueryCallbackDelegate(QueryCallback);
            _GetSettingsDelegate = new GetSettingsDelegate(GetSettingsCallback);
            _GetProxySettingsDelegate = new GetProxySettingsDelegate(GetProxySettingsCallback);
            _ConnectionClosedDelegate = new ConnectionClosedDelegate(ConnectionClosedCallback);
            _GetRegSettingsDelegate = new GetRegSettingsDelegate(OnGetRegSettings);
            _GetServerThreadStatusDelegate = new GetServerThreadStatusDelegate(OnGetServerThreadStatusCallback);
            _GetDataServiceConnectionsDelegate = new GetDataServiceConnectionsDelegate(OnGetDataServiceConnectionsCallback);
            _GetCompaniesExDelegate = new GetCompaniesExDelegate(OnGetCompaniesExCallback);
            _QueryFileSessionsDelegate = new QueryFileSessionsDelegate(OnQueryFileSessionsCallback);
            _GetMemoryUsageDelegate = new GetMemoryUsageDelegate(OnGetMemoryUsageCallback);
            _GetServiceCallCountDelegate = new GetServiceCallCountDelegate(OnGetServiceCallCountCallback);
            _GetServiceCallNameDelegate = new GetServiceCallNameDelegate(OnGetServiceCallNameCallback);
            _GetDataServiceInfoDelegate = new GetDataServiceInfoDelegate(OnGetDataServiceInfoCallback);
            _QueryCrashDumpsDelegate = new QueryCrashDumpsDelegate(OnQueryCrashDumpsCallback);
            _DebugEventCallbackDelegate = new DebugEventCallbackDelegate(OnDebugEventCallback);
            _HashCallbackDelegate = new HashCallbackDelegate(OnHashCallback);
        }

        /// <summary>
        /// Asks the library that connected. With _majorVersion at 0, or any value other than 21 and
        /// 22, it answers false without calling native code.
        /// </summary>
        public bool IsConnected()
        {
            if (_majorVersion == V21) return AdminIsConnected_v21();
            if (_majorVersion == V22) return AdminIsConnected_v22();
            return false;
        }

        /// <summary>
        /// Does not check _majorVersion; it always calls the 22 library and can run before any
        /// connect.
        /// </summary>
        public void SilenceUi()
        {
            AdminSilenceUi_v22();
        }

        /// <summary>
        /// Both strings get ANSI buffers that are freed as soon as the native call returns. Version
        /// 22 is recorded only on success, so a failed connect leaves any earlier _majorVersion in
        /// place.
        /// </summary>
        public ServiceCallResult Connect(string host, string appName)
        {
            IntPtr hostPtr = Marshal.StringToHGlobalAnsi(host);
            IntPtr appNamePtr = Marshal.StringToHGlobalAnsi(appName);
            int iResult = AdminConnect_v22(hostPtr, appNamePtr);
            Marshal.FreeHGlobal(hostPtr);
            Marshal.FreeHGlobal(appNamePtr);
            if (iResult == (int)ServiceCallResult.Success)
            {
                _majorVersion = V22;
            }
            return ToServiceCallResult(iResult);
        }

        /// <summary>
        /// Lets the caller choose the library. A majorVersion of 21 or 22 selects the matching raw
        /// export; any other number skips native code and converts the UnknownVersion start value.
        /// Example: majorVersion 22 with a native result of 1 maps to Success and sets
        /// _majorVersion to 22. With majorVersion 20, no export is called and _majorVersion is left
        /// unchanged.
        /// </summary>
        public ServiceCallResult Connect_Raw(string host, int majorVersion, string appName)
        {
            IntPtr hostPtr = Marshal.StringToHGlobalAnsi(host);
            IntPtr appNamePtr = Marshal.StringToHGlobalAnsi(appName);
            int iResult = (int)ServiceCallResult.UnknownVersion;
            if (majorVersion == V21)
            {
                iResult = AdminConnect_Raw_v21(hostPtr, appNamePtr);
            }
            if( majorVersion == V22 )
            {
                iResult = AdminConnect_Raw_v22(hostPtr, appNamePtr);
            }
            // The buffers are freed on every path, including the one where no export was called.
            Marshal.FreeHGlobal(hostPtr);
            Marshal.FreeHGlobal(appNamePtr);
            if (iResult == (int)ServiceCallResult.Success)
            {
                _majorVersion= majorVersion;
            }
            return ToServiceCallResult(iResult);
        }

        /// <summary>
        /// Calls the disconnect of the library recorded at connect time. _majorVersion stays as it
        /// was, so a later IsConnected still asks that same library.
        /// </summary>
        public void Disconnect()
        {
            if (_majorVersion == V21) AdminDisconnect_v21();
            if (_majorVersion == V22) AdminDisconnect_v22();
        }

        /// <summary>
        /// Handler supplied by the caller. Its function pointer goes to native code directly, so
        /// the instance must stay reachable, and _BackupRestoreNotificationDelegates provides that.
        /// </summary>
        public delegate void BackupRestoreNotificationDelegate(string dataPath, BackupRestoreNotification notification);

        /// <summary>
        /// The delegate is stored under whatever id the native call wrote into observerId, whether
        /// or not the call succeeded. If that id is already in the dictionary, the older delegate
        /// is replaced and no longer held there. Not locked.
        /// </summary>
        public ServiceCallResult RegisterBackupRestoreNotifications(BackupRestoreNotificationDelegate backupRestoreNotificationDelegate, ref UInt32 observerId)
        {
            IntPtr function = Marshal.GetFunctionPointerForDelegate(backupRestoreNotificationDelegate);
            int iResult = AdminRegisterBackupRestoreNotifications_v22(function, ref observerId);
            _BackupRestoreNotificationDelegates[observerId] = backupRestoreNotificationDelegate;
            return ToServiceCallResult(iResult);
        }

        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "AdminRegisterBackupRestoreNotifications")]
        static extern int AdminRegisterBackupRestoreNotifications_v22(IntPtr pCallback, ref UInt32 observerId);

        /// <summary>
        /// Removes the stored delegate after the native unregister returns, whatever its result.
        /// Removing an id that was never stored is a no-op for Dictionary.Remove.
        /// </summary>
        public ServiceCallResult UnregisterBackupRestoreNotifications(UInt32 observerId)
        {
            int iResult = AdminUnregisterBackupRestoreNotifications_v22(observerId);
            _BackupRestoreNotificationDelegates.Remove(observerId);
            return ToServiceCallResult(iResult);
        }

        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "AdminUnregisterBackupRestoreNotifications")]
        static extern int AdminUnregisterBackupRestoreNotifications_v22(UInt32 observerId);
        
        /// <summary>
        /// Serves all four record kinds. The simple name of T, for example "Backup" for
        /// QueryData&lt;Backup&gt;, is both the type string sent to native code and the tag
        /// QueryCallback matches on, so T's class name must equal that tag. A T with any other name
        /// gets an empty items list even on Success.
        /// </summary>
        public ServiceCallResult QueryData<T>(UInt32 startId, UInt32 count, ref List<T> items, ref UInt32 totalCount, List<SortCriterion> sortCriteria, List<FilterCriterion> filterCriteria)
        {
            lock (_lock)
            {
                // Every cache is cleared, not only the one for T, so none of them keeps rows from
                // an earlier query.
                _users.Clear();
                _companies.Clear();
                _backups.Clear();
                _checkDataResults.Clear();
                // items is emptied before anything can fail, so an early return leaves it empty
                // rather than holding old rows.
                items.Clear();
                // Replaces the native sort and filter state with these lists; a null list just
                // leaves that kind cleared.
                SetSortsAndFilters(sortCriteria, filterCriteria);
                IntPtr type = Marshal.StringToHGlobalAnsi(typeof(T).Name);
                // Uses the field delegate, so the pointer stays valid for the whole native call
                // and any later use by the native side.
                IntPtr del = Marshal.GetFunctionPointerForDelegate(_QueryCallbackDelegate);
                int iResult = AdminQueryData_v22(del, type, startId, count, ref totalCount);
                Marshal.FreeHGlobal(type);
                ServiceCallResult result = ToServiceCallResult(iResult);
                // The criteria are cleared even when the query failed, so they cannot carry into
                // the next QueryData or GetCount.
                AdminClearSortCriteria_v22();
                AdminClearFilterCriteria_v22();
                if (result != ServiceCallResult.Success)
                    return result;
                // The branches match on the simple class name rather than on type identity.
                // Convert.ChangeType turns each cached object into the T that items holds.
                if (typeof(T).Name == typeof(Backup).Name)
                {
                    foreach (Backup backup in _backups)
                        items.Add((T)Convert.ChangeType(backup, typeof(T)));
                }
                if (typeof(T).Name == typeof(CheckDataResult).Name)
                {
                    foreach (CheckDataResult cdr in _checkDataResults)
                        items.Add((T)Convert.ChangeType(cdr, typeof(T)));
                }
                if (typeof(T).Name == typeof(User).Name)
                {
                    foreach (User user in _users)
                        items.Add((T)Convert.ChangeType(user, typeof(T)));
                }
                if (typeof(T).Name == typeof(Company).Name)
                {
                    foreach (Company company in _companies)
                        items.Add((T)Convert.ChangeType(company, typeof(T)));
                }
                return result;
            }
        }

        /// <summary>
        /// Every id is staged with a false flag, then a delete is flushed for the type named by T.
        /// The staging list is cleared before, so ids left by SetBackupEnabled or an earlier call
        /// do not join this batch, and cleared after, so this batch does not stay behind. An empty
        /// ids list still reaches the flush, with idsSelected passed through.
        /// </summary>
        public ServiceCallResult DeleteData<T>(List<UInt32> ids, bool idsSelected)
        {
            lock (_lock)
            {
                AdminClearIds_v22();
                foreach (UInt32 id in ids)
                    AdminAddId_v22(id, false);
                IntPtr objectType = Marshal.StringToHGlobalAnsi(typeof(T).Name);
                int iResult = AdminDeleteDataFlush_v22(objectType, idsSelected);
                Marshal.FreeHGlobal(objectType);
                AdminClearIds_v22();
                return ToServiceCallResult(iResult);
            }
        }

        /// <summary>
        /// Applies only filters: passing null sorts just clears the native sort list. The count for
        /// the type named by T is written through ref, and both criteria lists are cleared before
        /// returning, whatever the result.
        /// </summary>
        public ServiceCallResult GetCount<T>(List<FilterCriterion> filterCriteria, ref UInt32 count)
        {
            lock (_lock)
            {
                SetSortsAndFilters(null, filterCriteria);
                IntPtr objectType = Marshal.StringToHGlobalAnsi(typeof(T).Name);
                ServiceCallResult result = ToServiceCallResult(AdminGetCount_v22(objectType, ref count));
                Marshal.FreeHGlobal(objectType);
                AdminClearSortCriteria_v22();
                AdminClearFilterCriteria_v22();
                return result;
            }

        }

        /// <summary>
        /// GetSettingsCallback writes into _settings while AdminGetSettings_v22 runs. Only on
        /// Success is the caller's settings replaced by _settings; otherwise it keeps its incoming
        /// value.
        /// </summary>
        public ServiceCallResult GetSettings(ref Settings settings)
        {
            lock (_lock)
            {
                IntPtr function = Marshal.GetFunctionPointerForDelegate(_GetSettingsDelegate);
                int iResult = AdminGetSettings_v22(function);
                ServiceCallResult result = ToServiceCallResult(iResult);
                if (result == ServiceCallResult.Success)
                {
                    settings = _settings;
                }
                return result;
            }
        }

        /// <summary>
        /// Unsigned settings are cast to int for the native call. Under the default unchecked
        /// context, a value above int.MaxValue wraps; for example, 3000000000 becomes -1294967296.
        /// Both time strings get ANSI buffers that are freed after the call.
        /// </summary>
        public ServiceCallResult SetSettings( Settings settings )
        {
            lock (_lock)
            {
                IntPtr daBkTime = Marshal.StringToHGlobalAnsi(settings.DailyBackupTime);
                IntPtr bkStartTime = Marshal.StringToHGlobalAnsi(settings.RegularBackupStartingAt);
                int iResult = AdminSetSettings_v22(settings.DailyBackupEnabled, daBkTime, settings.RegularBackupEnabled, (int)settings.RegularBackupIntervalHours, bkStartTime, (int)settings.DeleteBackupsOlderThanDays, (int)settings.DeleteCheckDataOlderThanDays, settings.BackupDrive, (int)settings.SpaceLimitGB);
                Marshal.FreeHGlobal(daBkTime);
                Marshal.FreeHGlobal(bkStartTime);
                return ToServiceCallResult( iResult );
            }
        }

        /// <summary>
        /// Stages one id per company, paired with its BackupEnabled flag, then applies them in one
        /// flush. The staging list is cleared first but not afterwards; DeleteData's own clear at
        /// its start keeps these ids out of a later delete.
        /// </summary>
        public ServiceCallResult SetBackupEnabled( List<Company> companies )
        {
            lock (_lock)
            {
                AdminClearIds_v22();
                foreach (Company company in companies)
                    AdminAddId_v22( company.Id, company.BackupEnabled );
                return ToServiceCallResult(AdminFlushBackupEnabled_v22());
            }
        }

        /// <summary>
        /// The native call writes straight into the eight fields of the caller's BackupFileTypes
        /// through ref. Position decides which field gets which value; for example, the fifth ref
        /// fills ImagesEnabled from the import parameter named imaginesEnabled.
        /// </summary>
        public ServiceCallResult GetBackupTypeSettings(ref BackupFileTypes backupFileTypes)
        {
            lock (_lock)
            {
                return ToServiceCallResult(AdminGetBackupTypeSettings_v22(ref backupFileTypes.AccountsDataEnabled, ref backupFileTypes.ReportsEnabled, ref backupFileTypes.LayoutsEnabled, ref backupFileTypes.AttachmentsEnabled, ref backupFileTypes.ImagesEnabled, ref backupFileTypes.ArchivesEnabled, ref backupFileTypes.TmailDatabaseEnabled, ref backupFileTypes.HmrcSubmissionsEnabled));
            }
        }

        /// <summary>
        /// Same eight fields, in the same order as GetBackupTypeSettings, passed by value.
        /// </summary>
        public ServiceCallResult SetBackupTypeSettings(BackupFileTypes backupFileTypes)
        {
            lock (_lock)
            {
                return ToServiceCallResult(AdminSetBackupTypeSettings_v22(backupFileTypes.AccountsDataEnabled, backupFileTypes.ReportsEnabled, backupFileTypes.LayoutsEnabled, backupFileTypes.AttachmentsEnabled, backupFileTypes.ImagesEnabled, backupFileTypes.ArchivesEnabled, backupFileTypes.TmailDatabaseEnabled, backupFileTypes.HmrcSubmissionsEnabled));
            }
        }

        /// <summary>
        /// The caller's Int64 is passed by ref, so the native side writes the total directly into
        /// it.
        /// </summary>
        public ServiceCallResult GetTotalBackupBytes(ref Int64 bytes)
        {
            lock (_lock)
            {
                return ToServiceCallResult(AdminGetTotalBackupBytes_v22(ref bytes));
            }
        }

        /// <summary>
        /// Both native lists are cleared first, then each non-null list is added in order; a null
        /// list skips that kind. Column and Operator are cast to UInt32. Each filter value gets its
        /// own ANSI buffer, freed as soon as its add call returns. Callers clear the criteria again
        /// after their query, as QueryData and GetCount do.
        /// </summary>
        protected void SetSortsAndFilters(List<SortCriterion> sortCriteria, List<FilterCriterion> filterCriteria)
        {
            AdminClearSortCriteria_v22();
            AdminClearFilterCriteria_v22();
            if (sortCriteria != null)
            {
                foreach (SortCriterion sc in sortCriteria)
                {
                    AdminAddSortCriterion_v22((UInt32)sc.Column, sc.Descending);
                }
            }
            if (filterCriteria != null)
            {
                foreach (FilterCriterion fc in filterCriteria)
                {
                    IntPtr value = Marshal.StringToHGlobalAnsi(fc.Value);
                    AdminAddFilterCriterion_v22((UInt32)fc.Column, (UInt32)fc.Operator, value);
                    Marshal.FreeHGlobal(value);
                }
            }
        }

        /// <summary>
        /// Maps the native codes 1 through 9 onto named results; anything else, such as 0, -1 or
        /// 10, becomes Unsupported. Example: 6 gives NotFound and 9 gives UnknownVersion.
        /// </summary>
        public static ServiceCallResult ToServiceCallResult(int result)
        {
            if(result == 1) return ServiceCallResult.Success;
            if(result == 2) return ServiceCallResult.ConnectionError;
            if(result == 3) return ServiceCallResult.AccessDenied;
            if(result == 4) return ServiceCallResult.DatabaseError;
            if(result == 5) return ServiceCallResult.NotConnected;
            if(result == 6) return ServiceCallResult.NotFound;
            if(result == 7) return ServiceCallResult.SettingsError;
            if(result == 8) return ServiceCallResult.ServiceError;
            if (result == 9) return ServiceCallResult.UnknownVersion;
            return ServiceCallResult.Unsupported;
        }

        /// <summary>
        /// Returns each known hook type's own name. The default branch covers values cast from
        /// unlisted native numbers, which OnDebugEventCallback and OnHashCallback can produce, and
        /// returns the same text as Dbg_Unknown.
        /// </summary>
        public static string DebugHookTypeToString(eDebugHookType t)
        {
            switch (t)
            {
                case eDebugHookType.Dbg_Unknown:
                    return "Dbg_Unknown";
                case eDebugHookType.Dbg_AcquireLock:
                    return "Dbg_AcquireLock";
                case eDebugHookType.Dbg_ReleaseLock:
                    return "Dbg_ReleaseLock";
                case eDebugHookType.Dbg_RefreshLock:
                    return "Dbg_RefreshLock";
                case eDebugHookType.Dbg_PushPayload:
                    return "Dbg_PushPayload";
                case eDebugHookType.Dbg_PushRebase:
                    return "Dbg_PushRebase";
                case eDebugHookType.Dbg_PullPayload:
                    return "Dbg_PullPayload";
                case eDebugHookType.Dbg_PullRebase:
                    return "Dbg_PullRebase";
                case eDebugHookType.Dbg_ReplayedChange:
                    return "Dbg_ReplayedChange";
                case eDebugHookType.Dbg_ReplayedTruncate:
                    return "Dbg_ReplayedTruncate";
                case eDebugHookType.Dbg_ReplayedRebase:
                    return "Dbg_ReplayedRebase";
                case eDebugHookType.Dbg_FileError:
                    return "Dbg_FileError";
                case eDebugHookType.Dbg_FileOpen:
                    return "Dbg_FileOpen";
                case eDebugHookType.Dbg_FileClose:
                    return "Dbg_FileClose";
                case eDebugHookType.Dbg_FileWrite:
                    return "Dbg_FileWrite";
                default:
                    return "Dbg_Unknown";
            }
        }

        /// <summary>
        /// Registers the internal trampoline rather than the caller's delegate, so the pointer
        /// native code holds always refers to the long-lived _ConnectionClosedDelegate. Calling
        /// this again only swaps the handler the trampoline forwards to. The handler is stored
        /// outside _lock.
        /// </summary>
        public void SetConnectionClosedCallback(ConnectionClosedDelegate connectionClosedDelegate)
        {
            _UserconnectionClosedDelegate = connectionClosedDelegate;
            lock (_lock)
            {
                AdminSetConnectionClosedCallback_v22(Marshal.GetFunctionPointerForDelegate(_ConnectionClosedDelegate));
            }
        }

        /// <summary>
        /// Copies _driveArray into a 26-byte native buffer, lets the native call fill it, copies it
        /// back and turns each nonzero byte into a drive string; iSize is 1 byte times 26 slots.
        /// Example: a buffer holding 67 and 68 with zeros elsewhere yields "C:" and "D:". The
        /// strings are built even when the call fails, from whatever the array then holds. Not
        /// locked.
        /// </summary>
        public ServiceCallResult GetServerFixedDrives(ref List<string> drives)
        {
            // The caller's list is cleared first, so afterwards it holds only this call's drives.
            drives.Clear();
            int iSize = Marshal.SizeOf(_driveArray[0]) * _driveArray.Length;
            IntPtr driveBuffer = Marshal.AllocHGlobal(iSize);
            // The native side receives the array's current contents, which after the first call
            // are the previous result.
            Marshal.Copy(_driveArray, 0, driveBuffer, _driveArray.Length);
            int iResult = AdminGetServerDrives_v22(driveBuffer, _driveArray.Length);
            Marshal.Copy(driveBuffer, _driveArray, 0, _driveArray.Length);
            Marshal.FreeHGlobal(driveBuffer);
            foreach (byte d in _driveArray)
            {
                if (d > 0)
                {
                    char c = (char)d;
                    drives.Add("" + c + ":");
                }
            }
            return ToServiceCallResult(iResult);
        }

        //
        // Callback functions
        //

        private void ConnectionClosedCallback(ref Int64 connectionId)
        {
            // The handler is assigned in SetConnectionClosedCallback before this trampoline is
            // registered with native code.
            _UserconnectionClosedDelegate(ref connectionId);
        }

        /// <summary>
        /// One wide signature serves every record kind. The query string names the kind, each kind
        /// reads only the fields it needs, and the parameter order must match what the native query
        /// sends.
        /// </summary>
        private delegate void QueryCallbackDelegate(string query, UInt32 id, UInt32 companyId, string username, string machinename, string time, string company, bool backupEnabled, string filename, string path, UInt32 backupStatus, Int64 sizeBytes, UInt32 errors, UInt32 warnings, UInt32 comments, string version);

        private void QueryCallback(string query, UInt32 id, UInt32 companyId, string username, string machinename, string time, string company, bool backupEnabled, string filename, string path, UInt32 backupStatus, Int64 sizeBytes, UInt32 errors, UInt32 warnings, UInt32 comments, string version)
        {
            // These are independent ifs on the query tag, and a tag other than the four below adds
            // nothing. Backup rows take BackupPath from filename, while path is read only for
            // Company rows.
            if( query == "Backup" )
            {
                Backup backup = new Backup();
                backup.Id = id;
                backup.CompanyId = companyId;
                backup.CompanyName = company;
                backup.BackupPath = filename;
                backup.Time = time;
                backup.BackupStatus = (BackupState)backupStatus;
                backup.SizeBytes = sizeBytes;
                backup.DataVersion = version;
                _backups.Add(backup);
            }
            if (query == "CheckDataResult")
            {
                CheckDataResult result = new CheckDataResult();
                result.Id = id;
                result.CompanyId = companyId;
                result.CompanyName = company;
                result.Time = time;
                result.Errors = errors;
                result.Warnings = warnings;
                result.Comments = comments;
                result.DataVersion = version;
                _checkDataResults.Add(result);
            }
            if( query == "User" )
            {
                User user = new User();
                user.Id = id;
                user.UserName = username;
                user.Client = machinename;
                user.LoginTime = time;
                user.CompanyName = company;
                // User rows get an empty DataVersion even though a version argument arrives.
                user.DataVersion = "";
                _users.Add(user);
            }
            if( query == "Company" )
            {
                Company entry = new Company();
                entry.Id = id;
                entry.Path = path;
                entry.BackupEnabled = backupEnabled;
                entry.CompanyName = company;
                entry.DataVersion = version;
                _companies.Add(entry);
            }
        }

        public delegate void DebugEventDelegate(string host, DebugEvent debugEvent);
        public delegate void DebugEventConnectionLostDelegate(string host);
        /// <summary>
        /// Receives a completed hash set. OnHashCallback then starts a new list, so the handler may
        /// keep the one it was given.
        /// </summary>
        public delegate void HashSetCompleteDelegate(List<FileHash> hashes);

        /// <summary>
        /// Arguments bind by position: the fifth parameter, named lastBackupTime here, arrives in
        /// GetSettingsCallback as regularBackupStartingAt.
        /// </summary>
        private delegate void GetSettingsDelegate(bool dailyBackupEnabled, string dailyBackupTime, bool regularBackupEnabled, int regularBackupIntervalHours, string lastBackupTime, int deleteBackupsOlderThanDays, int deleteCheckDataOlderThanDays, char backupDrive, int spaceLimitGB, bool limitReached);

        /// <summary>
        /// Copies the native values into _settings, casting ints to UInt32. A negative native int
        /// wraps; for example, -1 becomes 4294967295.
        /// </summary>
        private void GetSettingsCallback(bool dailyBackupEnabled, string dailyBackupTime, bool regularBackupEnabled, int regularBackupIntervalHours, string regularBackupStartingAt, int deleteBackupsOlderThanDays, int deleteCheckDataOlderThanDays, char backupDrive, int spaceLimitGB, bool limitReached)
        {
            _settings.DailyBackupEnabled = dailyBackupEnabled;
            _settings.DailyBackupTime = dailyBackupTime;
            _settings.RegularBackupEnabled = regularBackupEnabled;
            _settings.RegularBackupIntervalHours = (UInt32)regularBackupIntervalHours;
            _settings.RegularBackupStartingAt = regularBackupStartingAt;
            _settings.DeleteBackupsOlderThanDays = (UInt32)deleteBackupsOlderThanDays;
            _settings.DeleteCheckDataOlderThanDays = (UInt32)deleteCheckDataOlderThanDays;
            _settings.BackupDrive = backupDrive;
            _settings.SpaceLimitGB = (UInt32)spaceLimitGB;
            _settings.LimitReached = limitReached;
        }

        /// <summary>
        /// Filled into _proxySettings, which GetProxySettings returns only when the native call
        /// succeeds.
        /// </summary>
        private delegate void GetProxySettingsDelegate(bool useProxy, string proxyAddress, string proxyUser, string proxyPassword, string proxyDomain);

        private void GetProxySettingsCallback(bool useProxy, string proxyAddress, string proxyUser, string proxyPassword, string proxyDomain)
        {
            _proxySettings.UseProxy = useProxy;
            _proxySettings.ProxyAddress = proxyAddress;
            _proxySettings.UserName = proxyUser;
            _proxySettings.Password = proxyPassword;
            _proxySettings.Domain = proxyDomain;
        }

        /// <summary>
        /// Marshals four strings, calls the proxy export of the library that connected, and frees
        /// all four whatever happened. If _majorVersion is neither 21 nor 22, no native call is
        /// made and UnknownVersion is returned. Both imports take the arguments in the order flag,
        /// address, domain, user, password, which differs from the ProxySettings field order.
        /// </summary>
        public ServiceCallResult SetProxySettings(ProxySettings settings)
        {
            lock (_lock)
            {
                IntPtr hostPtr = Marshal.StringToHGlobalAnsi(settings.ProxyAddress);
                IntPtr domainPtr = Marshal.StringToHGlobalAnsi(settings.Domain);
                IntPtr userPtr = Marshal.StringToHGlobalAnsi(settings.UserName);
                IntPtr pwdPtr = Marshal.StringToHGlobalAnsi(settings.Password);
                ServiceCallResult result = ServiceCallResult.UnknownVersion;
                if (_majorVersion == V21)
                {
                    result = ToServiceCallResult(ADMSetProxy_v21(settings.UseProxy, hostPtr, domainPtr, userPtr, pwdPtr));
                }
                if (_majorVersion == V22)
                {
                    result = ToServiceCallResult(ADMSetProxy_v22(settings.UseProxy, hostPtr, domainPtr, userPtr, pwdPtr));
                }
                Marshal.FreeHGlobal(hostPtr);
                Marshal.FreeHGlobal(domainPtr);
                Marshal.FreeHGlobal(userPtr);
                Marshal.FreeHGlobal(pwdPtr);
                return result;
            }
        }

        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "ADMSetProxy")]
        static extern int ADMSetProxy_v22(bool fUseProxy, IntPtr proxyAddress, IntPtr domain, IntPtr username, IntPtr password);

        /// <summary>
        /// The pointer goes to whichever version's export matches _majorVersion. If neither
        /// matches, no call is made and the UnknownVersion start value is converted. The caller's
        /// settings are replaced only on Success.
        /// </summary>
        public ServiceCallResult GetProxySettings(ref ProxySettings settings)
        {
            lock (_lock)
            {
                IntPtr function = Marshal.GetFunctionPointerForDelegate(_GetProxySettingsDelegate);
                int iResult = (int)ServiceCallResult.UnknownVersion;
                if (_majorVersion == V21)
                {
                    iResult = AdminGetProxySettings_v21(function);
                }
                if (_majorVersion == V22)
                {
                    iResult = AdminGetProxySettings_v22(function);
                }
                ServiceCallResult result = ToServiceCallResult(iResult);
                if (result == ServiceCallResult.Success)
                {
                    settings = _proxySettings;
                }
                return result;
            }
        }

        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "AdminGetProxySettings")]
        static extern int AdminGetProxySettings_v22(IntPtr callback);

        /// <summary>
        /// Public and static, so callers can invoke it without an instance.
        /// </summary>
        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "SelectConnection")]
        public static extern void SelectConnection_v22(int id);

        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "UnloadConnection")]
        static extern void UnloadConnection_v22(int id);

        /// <summary>
        /// OnGetRegSettings fills _dataServiceRegSettings while the native call runs. The caller's
        /// value is replaced only on Success.
        /// </summary>
        public ServiceCallResult GetDataServiceRegSettings(ref DataServiceRegSettings dataServiceRegSettings)
        {
            lock (_lock)
            {
                IntPtr function = Marshal.GetFunctionPointerForDelegate(_GetRegSettingsDelegate);
                int iResult = GetDataServiceRegSettings_v22(function);
                ServiceCallResult result = ToServiceCallResult(iResult);
                if (result == ServiceCallResult.Success)
                {
                    dataServiceRegSettings = _dataServiceRegSettings;
                }
                return result;
            }
        }

        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "GetDataServiceRegSettings")]
        static extern int GetDataServiceRegSettings_v22(IntPtr callback);

        /// <summary>
        /// Passes the fields in a fixed order that must match the import. The same order appears in
        /// GetRegSettingsDelegate and OnGetRegSettings, so adding a setting means changing all four
        /// lists together.
        /// </summary>
        public ServiceCallResult SetDataServiceRegSettings(DataServiceRegSettings dataServiceRegSettings)
        {
            lock (_lock)
            {
                int iResult = SetDataServiceRegSettings_v22(dataServiceRegSettings.m_DataServiceLoggingEnabled, dataServiceRegSettings.m_LogErrors, dataServiceRegSettings.m_LogWarnings, dataServiceRegSettings.m_LogInformation, dataServiceRegSettings.m_LogVerbose, dataServiceRegSettings.m_LogGeneral, dataServiceRegSettings.m_LogCloud, dataServiceRegSettings.m_LogHttpRequest, dataServiceRegSettings.m_LogVerbQueue, dataServiceRegSettings.m_LogBackgroundTasks, dataServiceRegSettings.m_LogFileIO, dataServiceRegSettings.m_DisableLogFileTruncation, dataServiceRegSettings.m_ControlServiceLoggingEnabled, dataServiceRegSettings.m_DisableUdp, dataServiceRegSettings.m_DisableTrafficEncryption, dataServiceRegSettings.m_RequestTimeoutEnabled, dataServiceRegSettings.m_RequestTimeoutMs, dataServiceRegSettings.m_DisableCrashDumps, dataServiceRegSettings.m_DisableClientNotifications, dataServiceRegSettings.m_EnableBackupLogging, dataServiceRegSettings.m_EnableRestoreLogging, dataServiceRegSettings.m_RetainSnapshots);
                return ToServiceCallResult(iResult);
            }
        }

        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "SetDataServiceRegSettings")]
        static extern int SetDataServiceRegSettings_v22(bool dataServiceLoggingEnabled, bool logErrors, bool logWarnings, bool logInformation, bool logVerbose, bool logGeneral, bool logCloud, bool logHttpRequest, bool logVerbQueue, bool logBackgroundTasks, bool logFileIO, bool disableLogFileTruncation, bool controlServiceLoggingEnabled, bool disableUdp, bool disableTrafficEncryption, bool requestTimeoutEnabled, int requestTimeoutMs, bool disableCrashDumps, bool disableClientNotifications, bool enableBackupLogging, bool enableRestoreLogging, bool retainSnapshots);

        /// <summary>
        /// Matched to OnGetRegSettings by position, with the same order as
        /// SetDataServiceRegSettings_v22.
        /// </summary>
        private delegate void GetRegSettingsDelegate(bool dataServiceLoggingEnabled, bool logErrors, bool logWarnings, bool logInformation, bool logVerbose, bool logGeneral, bool logCloud, bool logHttpRequest, bool logVerbQueue, bool logBackgroundTasks, bool logFileIO, bool disableLogFileTruncation, bool controlServiceLoggingEnabled, bool disableUdp, bool disableTrafficEncryption, bool requestTimeoutEnabled, int requestTimeoutMs, bool disableCrashDumps, bool disableClientNotifications, bool enableBackupLogging, bool enableRestoreLogging, bool retainSnapshots);

        private void OnGetRegSettings(bool dataServiceLoggingEnabled, bool logErrors, bool logWarnings, bool logInformation, bool logVerbose, bool logGeneral, bool logCloud, bool logHttpRequest, bool logVerbQueue, bool logBackgroundTasks, bool logFileIO, bool disableLogFileTruncation, bool controlServiceLoggingEnabled, bool disableUdp, bool disableTrafficEncryption, bool requestTimeoutEnabled, int requestTimeoutMs, bool disableCrashDumps, bool disableClientNotifications, bool enableBackupLogging, bool enableRestoreLogging, bool retainSnapshots)
        {
            _dataServiceRegSettings.m_DataServiceLoggingEnabled = dataServiceLoggingEnabled;
            _dataServiceRegSettings.m_LogErrors = logErrors;
            _dataServiceRegSettings.m_LogWarnings = logWarnings;
            _dataServiceRegSettings.m_LogInformation = logInformation;
            _dataServiceRegSettings.m_LogVerbose = logVerbose;
            _dataServiceRegSettings.m_LogGeneral = logGeneral;
            _dataServiceRegSettings.m_LogCloud = logCloud;
            _dataServiceRegSettings.m_LogHttpRequest = logHttpRequest;
            _dataServiceRegSettings.m_LogVerbQueue = logVerbQueue;
            _dataServiceRegSettings.m_LogBackgroundTasks = logBackgroundTasks;
            _dataServiceRegSettings.m_LogFileIO = logFileIO;
            _dataServiceRegSettings.m_DisableLogFileTruncation = disableLogFileTruncation;
            _dataServiceRegSettings.m_ControlServiceLoggingEnabled = controlServiceLoggingEnabled;
            _dataServiceRegSettings.m_DisableUdp = disableUdp;
            _dataServiceRegSettings.m_DisableTrafficEncryption = disableTrafficEncryption;
            _dataServiceRegSettings.m_RequestTimeoutEnabled = requestTimeoutEnabled;
            _dataServiceRegSettings.m_RequestTimeoutMs = requestTimeoutMs;
            _dataServiceRegSettings.m_DisableCrashDumps = disableCrashDumps;
            _dataServiceRegSettings.m_DisableClientNotifications = disableClientNotifications;
            _dataServiceRegSettings.m_EnableBackupLogging = enableBackupLogging;
            _dataServiceRegSettings.m_EnableRestoreLogging = enableRestoreLogging;
            _dataServiceRegSettings.m_RetainSnapshots = retainSnapshots;
        }
        
        /// <summary>
        /// The order is server path then local path, the reverse of UploadFile; each method matches
        /// its own import.
        /// </summary>
        public ServiceCallResult DownloadFile(string serverPath, string localPath)
        {
            lock (_lock)
            {
                IntPtr serverPathPtr = Marshal.StringToHGlobalAnsi(serverPath);
                IntPtr localPathPtr = Marshal.StringToHGlobalAnsi(localPath);
                int iResult = DownloadServerFile_v22(serverPathPtr, localPathPtr);
                Marshal.FreeHGlobal(serverPathPtr);
                Marshal.FreeHGlobal(localPathPtr);
                return ToServiceCallResult(iResult);
            }
        }

        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "DownloadServerFile")]
        static extern int DownloadServerFile_v22(IntPtr pServerPath, IntPtr pLocalPath);

        /// <summary>
        /// The order is local path then server path, matching UploadServerFile_v22. Both buffers
        /// are freed before the result is converted.
        /// </summary>
        public ServiceCallResult UploadFile(string localPath, string serverPath)
        {
            lock( _lock )
            {
                IntPtr localPathPtr = Marshal.StringToHGlobalAnsi( localPath );
                IntPtr serverPathPtr = Marshal.StringToHGlobalAnsi( serverPath);
                int iResult = UploadServerFile_v22(localPathPtr, serverPathPtr);
                Marshal.FreeHGlobal(localPathPtr);
                Marshal.FreeHGlobal(serverPathPtr);
                return ToServiceCallResult(iResult);
            }
        }

        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "UploadServerFile")]
        static extern int UploadServerFile_v22(IntPtr pLocalPath, IntPtr pServerPath);

        private delegate void GetServerThreadStatusDelegate(UInt32 threadId, string description, bool wasStarted, UInt32 lastShutdownCheckSecs);

        /// <summary>
        /// Called once per thread entry while GetServerThreadStatus_v22 runs, and appends to
        /// _serverThreads.
        /// </summary>
        private void OnGetServerThreadStatusCallback(UInt32 threadId, string description, bool wasStarted, UInt32 lastShutdownCheckSecs)
        {
            ServerThread entry = new ServerThread();
            entry.m_dwThreadId = threadId;
            entry.m_Description = description;
            entry.m_wasStarted = wasStarted;
            entry.m_LastShutdownCheckSecs = lastShutdownCheckSecs;
            _serverThreads.Add(entry);
        }

        /// <summary>
        /// Clears the cache, then the native call invokes OnGetServerThreadStatusCallback per
        /// entry. On Success the caller gets a new list copied from the cache, so the next call's
        /// Clear cannot empty it. On failure the caller's list is left untouched.
        /// </summary>
        public ServiceCallResult GetServerThreadStatus(ref List<ServerThread> serverThreads)
        {
            lock (_lock)
            {
                _serverThreads.Clear();
                IntPtr function = Marshal.GetFunctionPointerForDelegate(_GetServerThreadStatusDelegate);
                int iResult = GetServerThreadStatus_v22(function);
                ServiceCallResult result = ToServiceCallResult(iResult);
                if (result == ServiceCallResult.Success)
                {
                    serverThreads = new List<ServerThread>(_serverThreads);
                }
                return result;
            }
        }

        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "GetServerThreadStatus")]
        static extern int GetServerThreadStatus_v22(IntPtr callback);

        private delegate void GetDataServiceConnectionsDelegate(UInt32 id, string ip, UInt32 connectedSecs, string user, string dataset, string type);

        private void OnGetDataServiceConnectionsCallback(UInt32 id, string ip, UInt32 connectedSecs, string user, string dataset, string type)
        {
            DataServiceConnection entry = new DataServiceConnection();
            entry.m_Id = id;
            entry.m_Ip = ip;
            entry.m_ConnectedSecs = connectedSecs;
            entry.m_User = user;
            entry.m_Dataset = dataset;
            entry.m_Type = type;
            _dataServiceConnections.Add(entry);
        }

        /// <summary>
        /// Same pattern as GetServerThreadStatus: clear, fill through the callback, and copy into a
        /// new list only on Success.
        /// </summary>
        public ServiceCallResult GetDataServiceConnectionList(ref List<DataServiceConnection> dataServiceConnections)
        {
            lock (_lock)
            {
                _dataServiceConnections.Clear();
                IntPtr function = Marshal.GetFunctionPointerForDelegate(_GetDataServiceConnectionsDelegate);
                int iResult = GetDataServiceConnections_v22(function);
                ServiceCallResult result = ToServiceCallResult(iResult);
                if (result == ServiceCallResult.Success)
                {
                    dataServiceConnections = new List<DataServiceConnection>(_dataServiceConnections);
                }
                return result;
            }
        }

        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "GetDataServiceConnections")]
        static extern int GetDataServiceConnections_v22(IntPtr callback);

        /// <summary>
        /// The 22 parameters are matched by position. fLockDown is an int while fHasLock is a bool,
        /// and OnGetCompaniesExCallback stores each as received.
        /// </summary>
        private delegate void GetCompaniesExDelegate(int id, string path, bool fBackupExclusion, string company, int dataMode, bool fCloudEnabled, string cloudClientId, int syncSettings, int priorityLevel, string lastCloudActivityTime, string dataSyncState, string fileSyncState, string verbSyncState, bool fInitialCloudTransferComplete, int fLockDown, int opInProgress, int dataMajorVersion, int changesetsNotComplete, int changesetsNotUploaded, int changesetsNotCommitted, bool fHasLock, string lastClashOwner);

        private void OnGetCompaniesExCallback(int id, string path, bool fBackupExclusion, string company, int dataMode, bool fCloudEnabled, string cloudClientId, int syncSettings, int priorityLevel, string lastCloudActivityTime, string dataSyncState, string fileSyncState, string verbSyncState, bool fInitialCloudTransferComplete, int fLockDown, int opInProgress, int dataMajorVersion, int changesetsNotComplete, int changesetsNotUploaded, int changesetsNotCommitted, bool fHasLock, string lastClashOwner)
        {
            CompanyEx ex = new CompanyEx();
            ex.m_Id = id;
            ex.m_Path = path;
            ex.m_fBackupExclusion = fBackupExclusion;
            ex.m_Company = company;
            ex.m_DataMode = dataMode;
            ex.m_fCloudEnabled = fCloudEnabled;
            ex.m_CloudClientId = cloudClientId;
            ex.m_SyncSettings = syncSettings;
            ex.m_PriorityLevel = priorityLevel;
            ex.m_LastCloudActivityTime = lastCloudActivityTime;
            ex.m_DataSyncState = dataSyncState;
            ex.m_FileSyncState = fileSyncState;
            ex.m_VerbSyncState = verbSyncState;
            ex.m_fInitialCloudTransferComplete = fInitialCloudTransferComplete;
            ex.m_fLockDown = fLockDown;
            ex.m_OpInProgress = opInProgress;
            ex.m_DataMajorVersion = dataMajorVersion;
            ex.m_ChangesetsNotComplete = changesetsNotComplete;
            ex.m_ChangesetsNotUploaded = changesetsNotUploaded;
            ex.m_ChangesetsNotCommitted = changesetsNotCommitted;
            ex.m_HasLock = fHasLock;
            ex.m_LastClashOwner = lastClashOwner;
            _companiesEx.Add(ex);
        }

        /// <summary>
        /// Clears _companiesEx, fills it through OnGetCompaniesExCallback and, on Success, hands
        /// the caller a new list built from it.
        /// </summary>
        public ServiceCallResult GetCompanyExList(ref List<CompanyEx> companyExList)
        {
            lock (_lock)
            {
                _companiesEx.Clear();
                IntPtr function = Marshal.GetFunctionPointerForDelegate(_GetCompaniesExDelegate);
                int iResult = GetCompaniesExList_v22(function);
                ServiceCallResult result = ToServiceCallResult(iResult);
                if (result == ServiceCallResult.Success)
                {
                    companyExList = new List<CompanyEx>(_companiesEx);
                }
                return result;
            }
        }

        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "GetCompaniesExList")]
        static extern int GetCompaniesExList_v22(IntPtr callback);

        private delegate void QueryFileSessionsDelegate(int connectionId, string host, string file, bool fWritable);

        private void OnQueryFileSessionsCallback(int connectionId, string host, string file, bool fWritable)
        {
            FileSession session = new FileSession();
            session.m_ConnectionId = connectionId;
            session.m_Host = host;
            session.m_File = file;
            session.m_fWritable = fWritable;
            _fileSessions.Add(session);
        }

        /// <summary>
        /// On Success the caller receives a new list of the sessions the callback collected; on
        /// failure its list is unchanged.
        /// </summary>
        public ServiceCallResult GetFileSessions(ref List<FileSession> fileSessions)
        {
            lock (_lock)
            {
                _fileSessions.Clear();
                IntPtr function = Marshal.GetFunctionPointerForDelegate(_QueryFileSessionsDelegate);
                int iResult = QueryFileSessions_v22(function);
                ServiceCallResult result = ToServiceCallResult(iResult);
                if (result == ServiceCallResult.Success)
                {
                    fileSessions = new List<FileSession>(_fileSessions);
                }
                return result;
            }
        }

        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "QueryFileSessions")]
        static extern int QueryFileSessions_v22(IntPtr callback);


        private delegate void GetMemoryUsageDelegate(UInt32 workingSetSize, UInt32 privateUsage);

        private void OnGetMemoryUsageCallback(UInt32 workingSetSize, UInt32 privateUsage)
        {
            MemUsage mem = new MemUsage();
            mem.m_WorkingSetSize = workingSetSize;
            mem.m_PrivateUsage = privateUsage;
            _memUsage.Add(mem);
        }

        /// <summary>
        /// Returns as many MemUsage entries as the callback received during the native call, copied
        /// into a new list on Success.
        /// </summary>
        public ServiceCallResult QueryMemoryUsage(ref List<MemUsage> memoryUsage)
        {
            lock (_lock)
            {
                _memUsage.Clear();
                IntPtr function = Marshal.GetFunctionPointerForDelegate(_GetMemoryUsageDelegate);
                int iResult = GetMemoryUsage_v22(function);
                ServiceCallResult result = ToServiceCallResult(iResult);
                if (result == ServiceCallResult.Success)
                {
                    memoryUsage = new List<MemUsage>(_memUsage);
                }
                return result;
            }
        }

        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "GetMemoryUsage")]
        static extern int GetMemoryUsage_v22(IntPtr callback);

        private delegate void GetServiceCallCountDelegate(UInt32 requestType, UInt32 callCount);

        private void OnGetServiceCallCountCallback(UInt32 requestType, UInt32 callCount)
        {
            ServiceCallStat stat = new ServiceCallStat();
            stat.m_RequestType = requestType;
            stat.m_CallCount = callCount;
            _ServiceCallStats.Add(stat);
        }

        /// <summary>
        /// Each entry pairs a request type number with its call count. GetServiceCallName can turn
        /// that number into text.
        /// </summary>
        public ServiceCallResult QueryServiceCallStats(ref List<ServiceCallStat> serviceCallStats)
        {
            lock (_lock)
            {
                _ServiceCallStats.Clear();
                IntPtr function = Marshal.GetFunctionPointerForDelegate(_GetServiceCallCountDelegate);
                int iResult = GetServiceCallCount_v22(function);
                ServiceCallResult result = ToServiceCallResult(iResult);
                if (result == ServiceCallResult.Success)
                {
                    serviceCallStats = new List<ServiceCallStat>(_ServiceCallStats);
                }
                return result;
            }
        }

        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "GetServiceCallCount")]
        static extern int GetServiceCallCount_v22(IntPtr callback);

        private delegate void GetServiceCallNameDelegate(string serviceCallName);

        private void OnGetServiceCallNameCallback(string serviceCallName)
        {
            _serviceCallName = serviceCallName;
        }

        /// <summary>
        /// Not locked. The name arrives through OnGetServiceCallNameCallback into _serviceCallName.
        /// A false from native code gives an empty string; a true with no callback returns the name
        /// stored by an earlier call.
        /// </summary>
        public string GetServiceCallName(UInt32 requestType)
        {
            IntPtr function = Marshal.GetFunctionPointerForDelegate(_GetServiceCallNameDelegate);
            if (!GetRequestName_v22(function, requestType))
                return string.Empty;
            return _serviceCallName;
        }

        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "GetRequestName")]
        static extern bool GetRequestName_v22(IntPtr callback, UInt32 requestType);

        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "FlushDns")]
        public static extern bool FlushDns_v22();

        private delegate void GetDataServiceInfoDelegate(string dataServiceInfo);
        private void OnGetDataServiceInfoCallback(string dataServiceInfo)
        {
            _dataServiceInfo = dataServiceInfo;
        }

        /// <summary>
        /// Not locked. A false from native code gives an empty string; otherwise it returns the
        /// text OnGetDataServiceInfoCallback last stored.
        /// </summary>
        public string GetServiceInfo()
        {
            IntPtr function = Marshal.GetFunctionPointerForDelegate(_GetDataServiceInfoDelegate);
            if (!QueryDataServiceInfo_v22(function))
                return string.Empty;

            return _dataServiceInfo;
        }

        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "QueryDataServiceInfo")]
        static extern bool QueryDataServiceInfo_v22(IntPtr callback);

        /// <summary>
        /// authScheme is passed as its int value. The user, password and domain buffers are freed
        /// right after the native call, before the result is returned. Not locked.
        /// </summary>
        public ServiceCallResult Authenticate(AuthScheme authScheme, string user, string password, string domain)
        {
            IntPtr userPtr = Marshal.StringToHGlobalAnsi(user);
            IntPtr pwdPtr = Marshal.StringToHGlobalAnsi(password);
            IntPtr domPtr = Marshal.StringToHGlobalAnsi(domain);
            ServiceCallResult result = ToServiceCallResult(AuthenticateCredentials_v22((int)authScheme, userPtr, pwdPtr, domPtr));
            Marshal.FreeHGlobal(userPtr);
            Marshal.FreeHGlobal(pwdPtr);
            Marshal.FreeHGlobal(domPtr);
            return result;
        }

        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "AuthenticateCredentials")]
        static extern int AuthenticateCredentials_v22(int authScheme, IntPtr user, IntPtr password, IntPtr domain);

        private delegate void QueryCrashDumpsDelegate(string dumpfile);

        private void OnQueryCrashDumpsCallback(string dumpfile)
        {
            _crashDumps.Add(dumpfile);
        }

        /// <summary>
        /// Unlike the other list queries, this replaces the caller's list whatever the result, so
        /// on failure it holds whatever the callback collected, possibly nothing. It also runs
        /// without _lock.
        /// </summary>
        public ServiceCallResult QueryDumpFiles(ref List<string> dumpFiles)
        {
            _crashDumps.Clear();
            IntPtr function = Marshal.GetFunctionPointerForDelegate(_QueryCrashDumpsDelegate);
            ServiceCallResult result = ToServiceCallResult(QueryCrashDumps_v22(function));
            dumpFiles = new List<string>(_crashDumps);
            return result;
        }

        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "QueryCrashDumps")]
        static extern int QueryCrashDumps_v22(IntPtr callback);

        ///////////////////////////////
        // Debug Events interface
        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "SetAppType")]
        public static extern void SetAppType_v22(int connectionType);

        /// <summary>
        /// Takes three callback pointers in a fixed order: events, connection lost, then hashes.
        /// RegisterDebugEventCallback supplies all three.
        /// </summary>
        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "RegisterDebugEventsCallback")]
        public static extern void RegisterDebugEventsCallback_v22(IntPtr callback, IntPtr lostCallback, IntPtr hashCallback);

        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "RegisterDebugEventsHost")]
        public static extern int RegisterDebugEventsHost_v22(IntPtr host);

        /// <summary>
        /// Any native result above zero counts as success; for example, 1 gives true while 0 or -1
        /// gives false. It does not go through ToServiceCallResult.
        /// </summary>
        public bool RegisterForDebugEvents(string host)
        {
            lock (_lock)
            {
                IntPtr hostPtr = Marshal.StringToHGlobalAnsi(host);
                int iResult = RegisterDebugEventsHost_v22(hostPtr);
                Marshal.FreeHGlobal(hostPtr);
                return (iResult > 0);
            }
        }

        /// <summary>
        /// The argument order must match OnDebugEventCallback and the native caller, since binding
        /// is by position.
        /// </summary>
        private delegate void DebugEventCallbackDelegate(string host, uint debugHookType, string dataPath, string datasetId, string file,
                                         string scope, string syncState, string newSyncState, string description,
                                         uint position, uint size, uint bytesWritten, uint accessMode,
                                         uint shareMode, uint creationDisposition, uint flagsAndAttributes, bool fFileExistsCheck);
        /// <summary>
        /// Packs the native arguments into a DebugEvent and casts the hook number to
        /// eDebugHookType; unlisted numbers keep their value and fall to DebugHookTypeToString's
        /// default. The event is then passed, together with the host, to the handler given to
        /// RegisterDebugEventCallback.
        /// </summary>
        private void OnDebugEventCallback(string host, uint debugHookType, string dataPath, string datasetId, string file,
                                         string scope, string syncState, string newSyncState, string description,
                                         uint position, uint size, uint bytesWritten, uint accessMode,
                                         uint shareMode, uint creationDisposition, uint flagsAndAttributes, bool fFileExistsCheck)
        {
            DebugEvent debugEvent = new DebugEvent();
            debugEvent.m_DebugHookType = (eDebugHookType)debugHookType;
            debugEvent.m_DataPath = dataPath;
            debugEvent.m_DatasetId = datasetId;
            debugEvent.m_File = file;
            debugEvent.m_Scope = scope;
            debugEvent.m_SyncState = syncState;
            debugEvent.m_NewSyncState = newSyncState;
            debugEvent.m_Description = description;
            debugEvent.m_Position = position;
            debugEvent.m_Size = size;
            debugEvent.m_BytesWritten = bytesWritten;
            debugEvent.m_AccessMode = accessMode;
            debugEvent.m_ShareMode = shareMode;
            debugEvent.m_CreationDisposition = creationDisposition;
            debugEvent.m_FlagsAndAttributes = flagsAndAttributes;
            debugEvent.m_fFileExistsCheck = fFileExistsCheck;
            // Invoked outside _lock, on whatever thread the native code calls from.
            _DebugEventDelegate(host, debugEvent);
        }

        private delegate void HashCallbackDelegate(UInt32 op, string datasetId, string host, string file, string hash);

        /// <summary>
        /// Accumulates FileHash records until a marker call where op is 0 and all four strings are
        /// empty. The marker hands the collected list to the completion handler, if one is set, and
        /// then starts a new list. Example: two records followed by a marker deliver a list of two,
        /// and the next record begins a fresh list.
        /// </summary>
        private void OnHashCallback(UInt32 op, string datasetId, string host, string file, string hash)
        {
            if (op == 0 && datasetId == "" && host == "" && file == "" && hash == "")
            {
                if (_HashSetCompleteDelegate != null)
                {
                    _HashSetCompleteDelegate(_hashes);
                }
                // Uses a new list rather than Clear, so the list already handed to the completion
                // handler keeps its records.
                _hashes = new List<FileHash>();
                return;
            }
            FileHash record = new FileHash();
            // op is stored as a hook type, so DebugHookTypeToString can name it.
            record.type = (eDebugHookType)op;
            record.host = host;
            record.datasetId = datasetId;
            record.file = file;
            record.hash = hash;
            _hashes.Add(record);
        }

        /// <summary>
        /// The internal event and hash trampolines are registered, but the connection-lost delegate
        /// is handed to native code as given. Storing it in _DebugEventConnectionLostDelegate keeps
        /// that delegate reachable. The event handler field is assigned only after the native
        /// registration call returns.
        /// </summary>
        public void RegisterDebugEventCallback(DebugEventDelegate debugEventDelegate, DebugEventConnectionLostDelegate debugEventConnectionLostDelegate)
        {
            lock (_lock)
            {
                IntPtr debugEventCallbackDelegatePtr = Marshal.GetFunctionPointerForDelegate(_DebugEventCallbackDelegate);
                IntPtr debugEventConnectionLostDelegatePtr = Marshal.GetFunctionPointerForDelegate(debugEventConnectionLostDelegate);
                IntPtr hashCallbackDelegatePtr = Marshal.GetFunctionPointerForDelegate(_HashCallbackDelegate);
                RegisterDebugEventsCallback_v22(debugEventCallbackDelegatePtr, debugEventConnectionLostDelegatePtr, hashCallbackDelegatePtr);
                _DebugEventDelegate = debugEventDelegate;
                _DebugEventConnectionLostDelegate = debugEventConnectionLostDelegate;
            }
        }

        /// <summary>
        /// Optional. OnHashCallback checks it for null before use, and it is set separately from
        /// RegisterDebugEventCallback.
        /// </summary>
        private HashSetCompleteDelegate _HashSetCompleteDelegate;
        /// <summary>
        /// Assigned without _lock; a later call replaces the earlier handler.
        /// </summary>
        public void SetHashSetCompleteDelegate(HashSetCompleteDelegate hashSetCompleteDelegate)
        {
            _HashSetCompleteDelegate = hashSetCompleteDelegate;
        }
    }
}
