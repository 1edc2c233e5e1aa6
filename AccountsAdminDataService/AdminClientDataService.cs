using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using AccountsAdminDataService.Model;
using AccountsAdminDataService.Properties;
using AccountsAdminService.Interfaces;
using Druid.Core.Extensions;
using Druid.DataVirtualization;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using teldaLix;
using CompanyItem = AccountsAdminDataService.Model.CompanyItem;
using FilterOperator = teldaLix.FilterOperator;
using ProxySettings = AccountsAdminDataService.Model.ProxySettings;
using Settings = AccountsAdminDataService.Model.Settings;

namespace AccountsAdminDataService
{
    /// <summary>
    /// Implement service for use with C++ server
    /// </summary>
    public class AdminClientDataService : IAccountsAdminClientDataService, IVirtualizedDataProvider
    {
        /// <summary>
        /// Application name sent to the server by Connect(host) and Connect_Raw(host, majorVersion)
        /// when the caller gives none.
        /// </summary>
        private const string DefaultApplicationName =
            "Northwind Accounts Backup Manager";

        /// <summary>
        /// Data version stamped on every UserItem built by LoadUserItems; the other item types take
        /// their version from the server record through CheckForDataVersion instead.
        /// </summary>
        private const string VersionString = "v22";
        /// <summary>
        /// Major version used by every connect path except Connect_Raw(host, majorVersion); only
        /// the raw client call actually sends it.
        /// </summary>
        private const int DefaultMajorVersion = 22;
        /// <summary>
        /// Created lazily by ConnectInternal and set back to null by CloseConnection, so it is null
        /// whenever the service is disconnected; the public operations check IsConnected before
        /// calling through it.
        /// </summary>
        private AdminClient _ac;
        private bool _isConnected;
        /// <summary>
        /// Host of the current connection; assigned only after a successful connect and reset to
        /// empty on every close.
        /// </summary>
        private string _server = string.Empty;
        /// <summary>
        /// Serializes GetRange, GetFetchCount and GetTotalBackupSizeFunction against
        /// CloseConnection's reset of the connection state. Monitor locks are re-entrant, so
        /// CheckDataServiceResult can close the connection from inside a locked GetRange on the
        /// same thread without deadlocking.
        /// </summary>
        private readonly object _connectionLock = new object();
        #region Construction, Connection, Disconnection 
        /// <summary>
        /// Connect to users on the given server.
        /// </summary>
        /// <param name="server"></param>
        /// <param name="callback"></param>
        public void ConnectAsync(string server,
            Action<ServiceResultMessageEnum> callback)
        {
            // Connect runs on a thread-pool task and the continuation hands its status to the
            // callback. ConnectInternal catches every exception, so reading t.Result yields a
            // status code rather than throwing; nothing here marshals the callback to the UI
            // thread.
            Task.Factory.StartNew(() => Connect(server)).ContinueWith(t => 
                callback(t.Result));
        }

        /// <summary>
        /// Message of the last connection error.
        /// </summary>
        public string LastConnectionError { get; private set; }

        /// <summary>
        /// Connect a specific version of the client and the server, for test purposes
        /// </summary>
        /// <param name="host"></param>
        /// <param name="majorVersion"></param>
        /// <returns></returns>
        public ServiceResultMessageEnum Connect_Raw(string host, int majorVersion)
        {
            // Raw connect sends the chosen major version and skips the settings probe done by
            // ordinary connects, so the returned status reflects the connect call alone.
            return ConnectInternal(host, DefaultApplicationName, majorVersion, true);
        }

        /// <summary>
        /// Connect with a fake app name, for test purposes
        /// </summary>
        /// <param name="host"></param>
        /// <param name="appName"></param>
        /// <returns></returns>
        public ServiceResultMessageEnum Connect_Raw(string host, string appName)
        {
            // Same raw path with the default major version and a caller-chosen application name.
            return ConnectInternal(host, appName, DefaultMajorVersion, true);
        }
 
        /// <summary>
        /// Connect to users on the given server.
        /// </summary>
        /// <param name="host"></param>
        /// <returns></returns>
        public ServiceResultMessageEnum Connect(string host)
        {
            return ConnectInternal(host, DefaultApplicationName, DefaultMajorVersion);
        }

        /// <summary>
        /// Connect with a nicer name for UI
        /// </summary>
        /// <param name="host"></param>
        /// <param name="appName"></param>
        /// <returns></returns>
        public ServiceResultMessageEnum Connect(string host, string appName)
        {
            return ConnectInternal(host, appName, DefaultMajorVersion);
        }

        /// <summary>
        /// The single path behind every connect overload: clear the last error, reuse or create the
        /// client, connect, and for ordinary connects confirm the link with one GetSettings call.
        /// Connection state changes only on full success, and every exception becomes a status code
        /// with its message kept in LastConnectionError.
        /// </summary>
        private ServiceResultMessageEnum ConnectInternal(string host, string appName,
            int majorVersion = DefaultMajorVersion, bool isRawConnect = false)
        {
            // Reset first so a successful connect does not leave an older error message visible to
            // the UI.
            LastConnectionError = string.Empty;
            var result = ServiceResultMessageEnum.ServerDisconnected;
            try
            {
                // The client is built once per connection lifetime: CloseConnection nulls it, so a
                // reconnect after a close creates a new instance and registers the closed callback
                // again, while a retry after a failed connect call reuses the existing instance.
                if (_ac == null)
                {
                    // Create the client _ac.
                    _ac = new AdminClient();
                    // Register for connection closed events.
                    _ac.SetConnectionClosedCallback(HandleConnectionClosed);
                }

                // Connect to the server.
                if (isRawConnect)
                {
                    // The client's numeric status is cast straight into ServiceResultMessageEnum,
                    // so both enumerations must keep the same underlying values.
                    result = (ServiceResultMessageEnum)_ac.Connect_Raw(host, majorVersion, appName);
                }
                else
                {
                    result = (ServiceResultMessageEnum)_ac.Connect(host, appName);
                }

                if (result == ServiceResultMessageEnum.Success)
                {
                    // Ordinary connects read the settings once as a probe that the server answers
                    // real requests; the values are discarded and only the status matters.
                    if (!isRawConnect)
                    {
                        var settings = new teldaLix.Settings();
                        result = (ServiceResultMessageEnum)_ac.GetSettings(ref settings);
                        // On a failed probe the half-open link is closed with a graceful
                        // disconnect attempt, and the server's own failure status is returned
                        // instead of the connect result.
                        if (result != ServiceResultMessageEnum.Success)
                        {
                            // server returned a meaningful message
                            CloseConnection(false);
                            return result;
                        }
                        // else 
                        // just use result from connect
                    }

                    // Published only after connect and, for ordinary connects, the settings probe
                    // both succeeded. Example: Connect returns Success and GetSettings returns
                    // Success, so IsConnected becomes true and Server becomes host.
                    IsConnected = true;
                    _server = host;
                }
            }
            catch (DllNotFoundException ex)
            {
                // DllNotFoundException means an unmanaged library the client depends on could not
                // be loaded; it gets its own status so the UI can tell it apart from other
                // failures, and this catch must stay before the general one.
                LastConnectionError = ex.Message;
                result = ServiceResultMessageEnum.ClientDllNotFound;
            }
            catch (Exception ex)
            {
                // Any other exception from creating or calling the client is reported as
                // ClientException, with its message kept for display.
                result = ServiceResultMessageEnum.ClientException;
                LastConnectionError = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Handle connection closed to the service
        /// </summary>
        /// <param name="connectionId">Client ID of connection closed</param>
        private void HandleConnectionClosed(ref long connectionId)
        {
            // Passes true because the link is already gone, so no disconnect call is attempted;
            // the state is reset under the lock and only then is the UI told the server
            // disconnected. connectionId is not used.
            CloseConnection(true);
            SendDataServiceMessage(ServiceResultMessageEnum.ServerDisconnected,
                                   Resources.DataService_ConnectionClosedMessage);
        }

        /// <summary>
        /// Send a notification message to the data service
        /// </summary>
        /// <param name="message">Service message.</param>
        /// <param name="notification">Notification message.</param>
        private void SendDataServiceMessage(ServiceResultMessageEnum message, string notification)
        {
            // CheckBeginInvokeOnUI sends at once when already on the UI thread and queues the send
            // to it otherwise, so Messenger recipients of
            // NotificationMessage<ServiceResultMessageEnum> get it on the UI thread;
            // DispatcherHelper must have been initialized for this.
            DispatcherHelper.CheckBeginInvokeOnUI(() => Messenger.Default.Send(
                new NotificationMessage<ServiceResultMessageEnum>(message, notification)));
        }

        /// <summary>
        /// Get name of connected server
        /// </summary>
        public string Server
        {
            // Empty string whenever the service is disconnected.
            get { return _server; }
        }

        /// <summary>
        /// Get whether we are connected to users
        /// </summary>
        public bool IsConnected
        {
            get { return _isConnected; }
            // Private setter: only ConnectInternal and CloseConnection change the connection
            // state.
            private set
            {
                _isConnected = value;
            }
        }
        
        /// <summary>
        /// Disconnect from users
        /// </summary>
        public void Disconnect()
        {
            // A deliberate disconnect, which first tries to close the session on the server,
            // unlike a lost connection.
            CloseConnection(false);
        }

        /// <summary>
        /// connectionLost only decides whether to try telling the server first. The reset below
        /// runs in every case, even when that call throws, so afterwards IsConnected is false, the
        /// client reference is dropped and Server is empty.
        /// </summary>
        private void CloseConnection(bool connectionLost)
        {
            if (!connectionLost)
            {
                try
                {
                    // The null check and IsConnected() make a second close, or a close after a
                    // failed creation, skip the call entirely.
                    if ((_ac != null) && (_ac.IsConnected()))
                    {
                        _ac.Disconnect();
                    }
                }
                catch
                {
                    // don't care about errors
                }
            }

            // Reset under the lock so a GetRange, GetFetchCount or total-size call already holding
            // it finishes with the old client before the reference is dropped.
            lock (_connectionLock)
            {
                IsConnected = false;
                _ac = null;
                _server = string.Empty;
            }
        }
        #endregion

        #region Service Operations
        /// <summary>
        /// Set company backup enabled
        /// </summary>
        /// <param name="companies">Companies to set</param>
        public bool SetBackupEnabled(IEnumerable<CompanyItem> companies)
        {
            // Returns false with no message when disconnected. Otherwise each item's IsSelected
            // becomes BackupEnabled for its Id and the whole list goes to the server in one call;
            // an empty sequence sends an empty list, and a failing status disconnects and notifies
            // through CheckDataServiceResult.
            if (IsConnected)
            {
                var compList = new List<Company>();
                foreach (CompanyItem company in companies)
                {
                    compList.Add(new Company { Id = company.Id, BackupEnabled = company.IsSelected });
                }

                return CheckDataServiceResult(_ac.SetBackupEnabled(compList));
            }

            return false;
        }

        /// <summary>
        /// Casts by numeric value into ServiceResultMessageEnum, so the two enums must keep
        /// matching values.
        /// </summary>
        private bool CheckDataServiceResult(ServiceCallResult result)
        {
            return CheckDataServiceResult((ServiceResultMessageEnum)result);
        }

        /// <summary>
        /// Central failure policy: any status other than Success closes the connection with a
        /// graceful disconnect attempt and broadcasts the status with its enum description, while
        /// the caller only learns false. Example: a failing QueryData inside GetRange leaves the UI
        /// disconnected and showing that status's description.
        /// </summary>
        private bool CheckDataServiceResult(ServiceResultMessageEnum result)
        {
            if (result == ServiceResultMessageEnum.Success)
            {
                return true;
            }
            Disconnect();
            SendDataServiceMessage(result, result.GetEnumDescription());
            return false;
        }

        /// <summary>
        /// Get loading context if using queried item name
        /// </summary>
        /// <param name="name">Queried item name.</param>
        /// <returns>Loading context.</returns>
        private string GetLoadingContext(string name)
        {
            // Maps the item type name used by the virtualization switches to a localized phrase
            // naming what was being loaded. CompanyOverviewItem and OverviewItem share one phrase,
            // matching is exact and case-sensitive, and any other name falls back to a generic
            // phrase.
            switch (name)
            {
                case "CompanyOverviewItem":
                case "OverviewItem":
                    return Resources.DataService_LoadingOverviewContext;
                case "BackupItem":
                    return Resources.DataService_LoadingBackupsContext;
                case "CheckDataItem":
                    return Resources.DataService_LoadingCheckDataContext;
                case "CompanyItem":
                    return Resources.DataService_LoadingCompaniesContext;
                case "UserItem":
                    return Resources.DataService_LoadingUsersContext;
                default:
                    return Resources.DataService_UnknownContext;
            }
        }

        private void NotifyIfError(ServiceCallResult result, string context)
        {
            NotifyIfError((ServiceResultMessageEnum)result, context);
        }

        /// <summary>
        /// Send notification if there was a service error
        /// </summary>
        /// <param name="result">Result of service op.</param>
        /// <param name="context">Error message context.</param>
        private void NotifyIfError(ServiceResultMessageEnum result, string context)
        {
            // Unlike CheckDataServiceResult this only notifies and leaves the connection open.
            // Example: a failure with description D in context C is sent as "D (C)".
            if (result != ServiceResultMessageEnum.Success)
            {
                string message = result.GetEnumDescription() + " (" + context + ")";
                SendDataServiceMessage(result, message);
            }
        }
        #endregion

        #region Settings
        /// <summary>
        /// Load application data settings
        /// </summary>
        /// <param name="result">Service result.</param>
        public Settings LoadSettings(out ServiceResultMessageEnum result)
        {
            // result starts as NoConnection and comes back unchanged with null settings when
            // disconnected. Otherwise it reports only the GetSettings status: the later
            // backup-type and drive calls can fail, closing the connection through
            // CheckDataServiceResult, while result still says Success and the returned settings
            // lack those parts.
            Settings settings = null;
            result = ServiceResultMessageEnum.NoConnection;
            if (IsConnected)
            {
                var dataServiceSettings = new teldaLix.Settings();
                result = (ServiceResultMessageEnum)_ac.GetSettings(ref dataServiceSettings);
                if (CheckDataServiceResult(result))
                {
                    // Field-by-field mapping from the server record; the hour interval is cast
                    // from uint to int and the backup drive char becomes a one-character string,
                    // e.g. 'D' becomes "D".
                    settings = new Settings
                    {
                        IsRegularBackupEnabled = dataServiceSettings.RegularBackupEnabled,
                        IsDailyBackupEnabled = dataServiceSettings.DailyBackupEnabled,
                        DailyBackupAt = dataServiceSettings.DailyBackupTime,
                        BackupInterval = (int)dataServiceSettings.RegularBackupIntervalHours,
                        DeleteBackupsOlderThanDays = dataServiceSettings.DeleteBackupsOlderThanDays,
                        DeleteCheckDataOlderThanDays = dataServiceSettings.DeleteCheckDataOlderThanDays,
                        RegularBackupStartingAt = dataServiceSettings.RegularBackupStartingAt,
                        DiskSpaceLimit = dataServiceSettings.SpaceLimitGB,
                        BackupDrive = dataServiceSettings.BackupDrive.ToString(),
						IsUnderDiskSpaceLimit = dataServiceSettings.LimitReached
                    };

                    var backupTypes = new BackupFileTypes();
                    // The chain is ordered: backup-type flags are read only after the main
                    // settings succeeded and the drive list only after the flags did, so a failure
                    // at one step leaves every later property unassigned.
                    if (CheckDataServiceResult(_ac.GetBackupTypeSettings(ref backupTypes)))
                    {
                        settings.AccountsDataEnabled = backupTypes.AccountsDataEnabled;
                        settings.ReportsEnabled = backupTypes.ReportsEnabled;
                        settings.LayoutsEnabled = backupTypes.LayoutsEnabled;
                        settings.AttachmentsEnabled = backupTypes.AttachmentsEnabled;
                        settings.ImagesEnabled = backupTypes.ImagesEnabled;
                        settings.ArchivesEnabled = backupTypes.ArchivesEnabled;
                        settings.TmailDatabaseEnabled = backupTypes.TmailDatabaseEnabled;
                        settings.HmrcSubmissionsEnabled = backupTypes.HmrcSubmissionsEnabled;

                        var listOfDrives = new List<string>();
                        if (CheckDataServiceResult(_ac.GetServerFixedDrives(ref listOfDrives)))
                        {
                            settings.AvailableServerDrives = listOfDrives;
                        }
                    }

                    // CleanAll runs last, after every property assigned above, including when a
                    // nested call failed.
                    settings.CleanAll();
                }
            }

            return settings;
        }

        /// <summary>
        /// Gets the stored proxy settings
        /// </summary>
        /// <param name="result">Service result.</param>
        /// <returns>ProxySettings.</returns>
        public ProxySettings LoadProxySettings(out ServiceResultMessageEnum result)
        {
            // Returns null when disconnected (result NoConnection) or when GetProxySettings fails;
            // in the failure case CheckDataServiceResult has already closed the connection and
            // notified.
            ProxySettings proxySettings = null;
            result = ServiceResultMessageEnum.NoConnection;
            if (IsConnected)
            {
                var dataServiceProxySettings = new teldaLix.ProxySettings();
                result = (ServiceResultMessageEnum)_ac.GetProxySettings(ref dataServiceProxySettings);
                if (CheckDataServiceResult(result))
                {
                    proxySettings = new ProxySettings
                    {
                        UseProxy = dataServiceProxySettings.UseProxy,
                        Address = dataServiceProxySettings.ProxyAddress,
                        Username = dataServiceProxySettings.UserName,
                        Password = dataServiceProxySettings.Password,
                        Domain = dataServiceProxySettings.Domain
                    };
                }
            }

            return proxySettings;
        }

        /// <summary>
        /// Saves the given proxy settings.
        /// </summary>
        /// <param name="settings">ProxySettings to save</param>
        /// <param name="result">Service result.</param>
        public void SaveProxySettings(ProxySettings settings, out ServiceResultMessageEnum result)
        {
            // Null strings are replaced by empty strings before sending. The status is returned as
            // is and not passed through CheckDataServiceResult, so a failed save neither
            // disconnects nor notifies and the caller must inspect result.
            result = ServiceResultMessageEnum.NoConnection;
            if (IsConnected)
            {
                var dataServiceProxySettings = new teldaLix.ProxySettings
                {
                    UseProxy = settings.UseProxy,
                    ProxyAddress = settings.Address ?? string.Empty,
                    UserName = settings.Username ?? string.Empty,
                    Password = settings.Password ?? string.Empty,
                    Domain = settings.Domain ?? string.Empty
                };

                result = (ServiceResultMessageEnum)_ac.SetProxySettings(dataServiceProxySettings);
            }
        }

        /// <summary>
        /// Save application data settings
        /// </summary>
        /// <param name="settings">Settings to save.</param>
        /// <param name="result">Service result.</param>
        public void SaveSettings(Settings settings, out ServiceResultMessageEnum result)
        {
            // Saves in two ordered steps, the main settings and then the backup-type flags only if
            // the first succeeded; result is Success only when both succeeded, otherwise the first
            // failure. Example: SetSettings fails with X, so CheckDataServiceResult closes the
            // connection, the flags stay unsent and result is X; SetSettings succeeds and the flag
            // save returns Y, so result is Y and the connection stays open.
            result = ServiceResultMessageEnum.NoConnection;
            if (IsConnected)
            {
                // IsUnderDiskSpaceLimit and AvailableServerDrives are filled by LoadSettings but
                // are not part of what is sent. BackupDrive must be a non-empty string because
                // only its first character is sent, e.g. "E:\" sends 'E'.
                var dataServiceSettings = new teldaLix.Settings
                {
                    RegularBackupEnabled = settings.IsRegularBackupEnabled,
                    DailyBackupEnabled = settings.IsDailyBackupEnabled,
                    DailyBackupTime = settings.DailyBackupAt,
                    RegularBackupIntervalHours = (uint)settings.BackupInterval,
                    DeleteBackupsOlderThanDays = settings.DeleteBackupsOlderThanDays,
                    DeleteCheckDataOlderThanDays = settings.DeleteCheckDataOlderThanDays,
                    RegularBackupStartingAt = settings.RegularBackupStartingAt,
                    BackupDrive = settings.BackupDrive.ToCharArray()[0],
                    SpaceLimitGB = settings.DiskSpaceLimit
                };

                ServiceResultMessageEnum dataServiceResultBackup = (ServiceResultMessageEnum)_ac.SetSettings(dataServiceSettings);

                // Unknown marks "not attempted" and stays so when the first save fails, which
                // keeps the combination below from ever reporting Success in that case.
                ServiceResultMessageEnum dataServiceResultBackupTypes = ServiceResultMessageEnum.Unknown;
                if (CheckDataServiceResult(dataServiceResultBackup))
                {
                    SaveBackupTypeSettings(settings, out dataServiceResultBackupTypes);
                }

                // Single message if both are successful
                if (dataServiceResultBackup == ServiceResultMessageEnum.Success &&
                    dataServiceResultBackupTypes == ServiceResultMessageEnum.Success)
                {
                    result = ServiceResultMessageEnum.Success;
                }
                else
                {
                    // Otherwise first error reported
                    result = dataServiceResultBackup != ServiceResultMessageEnum.Success
                                   ? dataServiceResultBackup
                                   : dataServiceResultBackupTypes;
                }
            }
        }

        /// <summary>
        /// Save the backup type
        /// </summary>
        /// <param name="settings">Settings container.</param>
        /// <param name="result">The result.</param>
        private void SaveBackupTypeSettings(Settings settings, out ServiceResultMessageEnum result)
        {
            // Sends all eight backup-type flags in one call and returns the raw status; the
            // NoConnection default applies only if IsConnected is already false at this point.
            result = ServiceResultMessageEnum.NoConnection;
            if (IsConnected)
            {
                teldaLix.BackupFileTypes dataServiceSettings = new teldaLix.BackupFileTypes
                {
                    AccountsDataEnabled = settings.AccountsDataEnabled,
                    ReportsEnabled = settings.ReportsEnabled,
                    LayoutsEnabled = settings.LayoutsEnabled,
                    AttachmentsEnabled = settings.AttachmentsEnabled,
                    ImagesEnabled = settings.ImagesEnabled,
                    ArchivesEnabled = settings.ArchivesEnabled,
                    TmailDatabaseEnabled = settings.TmailDatabaseEnabled,
                    HmrcSubmissionsEnabled = settings.HmrcSubmissionsEnabled,
                };

                result = (ServiceResultMessageEnum)_ac.SetBackupTypeSettings(dataServiceSettings);
            }
        }
        #endregion

        #region Users
        /// <summary>
        /// Loads the user items for company with the given index and size.
        /// </summary>
        /// <param name="startIndex">Index to the first item to load.</param>
        /// <param name="pageCount">Number of items to load.</param>
        /// <param name="sortCriteria">The sort criteria.</param>
        /// <param name="filterCriteria">The filter criteria.</param>
        /// <param name="count">Total items in service.</param>
        /// <param name="result">Result of service operation.</param>
        /// <returns>List of UserItems for the given company.</returns>
        private IEnumerable<UserItem> LoadUserItems(uint startIndex, uint pageCount,
                                                    List<SortCriterion> sortCriteria,
                                                    List<FilterCriterion> filterCriteria,
                                                    ref uint count, out ServiceResultMessageEnum result)
        {
            // Runs inside GetRange's lock. Queries one page of users with the translated sort and
            // filter, converts each record into a UserItem, and returns an empty list on failure
            // after CheckDataServiceResult has disconnected and notified; count receives the
            // server's total.
            var users = new List<UserItem>();

            var dataServiceUsers = new List<teldaLix.User>();

            // check for "LoginTime" sort column, 
            if ((sortCriteria != null) && (sortCriteria.Count > 0))
            {
                // Only the primary, first criterion is inspected; a LoginTime sort has its
                // direction flipped before the query. GetRange builds a fresh list from
                // GetSortCriterion on each call, so the flip never accumulates across pages.
                SortCriterion sortCriterion = sortCriteria[0];
                if (sortCriterion.Column == ColumnName.LoginTime)
                {
                    // DATAVIRT-55: need to reverse sort order, since the data 
                    // virtualisation code is apparently broken.
                    sortCriterion.Descending = !sortCriterion.Descending;
                    // Stored back into the list so the flipped direction reaches QueryData even if
                    // SortCriterion is a value type.
                    sortCriteria[0] = sortCriterion;
                }
            }
            
            result = (ServiceResultMessageEnum)_ac.QueryData(startIndex, pageCount, ref dataServiceUsers, ref count, sortCriteria,
                filterCriteria);

            if (CheckDataServiceResult(result))
            {
                foreach (teldaLix.User dataServiceUser in dataServiceUsers)
                {
                    var item = new UserItem
                    {
                        Id = dataServiceUser.Id,
                        UserName=dataServiceUser.UserName,
                        Client=dataServiceUser.Client,
                        CompanyName=dataServiceUser.CompanyName,
                        DataVersion = VersionString,
                    };

                    // LoginTime arrives as text parsed with the current culture; an unparsable
                    // value leaves the item's LoginTime unset rather than failing the page.
                    if (DateTime.TryParse(dataServiceUser.LoginTime, out var dateTime))
                    {
                        item.LoginTime = dateTime;
                    }

                    users.Add(item);
                }
            }

            return users;
        }
        #endregion

        #region Overview
        /// <summary>
        /// Loads the company overview items with the given index and size.
        /// </summary>
        /// <param name="startIndex">Index to the first item to load.</param>
        /// <param name="pageCount">Number of items to load.</param>
        /// <param name="sortCriteria">The sort criteria.</param>
        /// <param name="filterCriteria">The filter criteria.</param>
        /// <param name="count">Total count of companies in service.</param>
        /// <param name="result">Result of service operation.</param>
        /// <returns>List of CompanyOverviewItems.</returns>
        private IEnumerable<CompanyOverviewItem> LoadCompanyOverviewItems(uint startIndex, uint pageCount,
                                                                          List<SortCriterion> sortCriteria,
                                                                          List<FilterCriterion> filterCriteria,
                                                                          ref uint count, out ServiceResultMessageEnum result)
        {
            // Builds one overview per company in the requested company page. The caller's sort and
            // filter are not forwarded, so companies come in the server's default order with only
            // the Deleted = 0 filter, the same set GetFetchCount counts for this type; each
            // company then costs several further server calls.
            var companyOverviewItems = new List<CompanyOverviewItem>();

            IEnumerable<CompanyItem> companies = LoadCompanyItems(startIndex, pageCount, null, null, ref count, out result);
            // result is reassigned per company, so after the loop it holds the status of the last
            // company's overview; a company whose overview fails is left out of the page.
            if (result == ServiceResultMessageEnum.Success)
            {
                foreach (CompanyItem company in companies)
                {
                    IEnumerable<OverviewItem> overviewItems = LoadOverviewItems(company, out result);
                    if (result == ServiceResultMessageEnum.Success)
                    {
                        // Add overview items
                        var companyOverview = new CompanyOverviewItem { Title = company.CompanyName };

                        companyOverview.Items = overviewItems;
                        companyOverviewItems.Add(companyOverview);
                    }
                }
            }

            return companyOverviewItems;
        }

        /// <summary>
        /// Load overview items for the given company.
        /// </summary>
        /// <param name="company">Company to get overview items for.</param>
        /// <param name="result">DataService result parameter.</param>
        /// <returns>List of OverviewItem.</returns>
        private IEnumerable<OverviewItem> LoadOverviewItems(CompanyItem company, out ServiceResultMessageEnum result)
        {
            // Produces up to three items in fixed order: user count, last data check, backup
            // state. If the user count fails an empty list is returned; otherwise result ends
            // holding the status of the last call made, LoadSettings or the last-backup lookup.
            var overviewItems = new List<OverviewItem>();

            var usersOverviewItem = new OverviewItem();
            uint count = GetUsersCountForCompany(company, out result);
            if (result == ServiceResultMessageEnum.Success)
            {
                // Title wording by count: 1 uses the singular format, 0 the no-users text and
                // anything else the plural format, e.g. 5 gives the plural format with 5. Zero
                // users is a Notice, any other count OK.
                usersOverviewItem.Title = count == 1
                                              ? string.Format(Resources.DataService_UsersOverviewFormatSingular, count)
                                              : count == 0
                                                  ? Resources.DataService_NoUsersOverviewStatus
                                                  : string.Format(Resources.DataService_UsersOverviewFormatPlural, count);
                usersOverviewItem.Status = count == 0 ? StatusEnum.Notice : StatusEnum.OK;
                overviewItems.Add(usersOverviewItem);
              
                // Data check item
                var checkDataOverviewItem = new OverviewItem();
                // A failed lookup and a company with no check results both produce the InfoOnly
                // "no results" item.
                CheckDataItem lastCheckDataItemForCompany = GetLastCheckDataItemForCompany(company, out result);
                if (result == ServiceResultMessageEnum.Success && lastCheckDataItemForCompany!=null)
                {
                    // Severity picks the title: errors beat warnings and warnings beat comments,
                    // the same order as SetCheckDataItemStatus. The second format argument is
                    // empty for exactly one and the plural letter otherwise, e.g. no errors and 3
                    // warnings give Warning status with 3 and the plural letter.
                    if (lastCheckDataItemForCompany.Errors > 0)
                    {
                        checkDataOverviewItem.Status = StatusEnum.Error;
                        checkDataOverviewItem.Title =string.Format(Resources.DataService_DataCheckReportedErrorsMessage,
                            lastCheckDataItemForCompany.Errors,
                            (lastCheckDataItemForCompany.Errors==1)?string.Empty:Resources.PluralLetter);
                    }
                    else if (lastCheckDataItemForCompany.Warnings > 0)
                    {
                        checkDataOverviewItem.Status = StatusEnum.Warning;
                        checkDataOverviewItem.Title = string.Format(Resources.DataService_DataCheckReportedWarningsMessage,
                            lastCheckDataItemForCompany.Warnings,
                            (lastCheckDataItemForCompany.Warnings == 1) ? string.Empty : Resources.PluralLetter);
                    }
                    else if (lastCheckDataItemForCompany.Comments > 0)
                    {
                        checkDataOverviewItem.Status = StatusEnum.Notice;
                        checkDataOverviewItem.Title = string.Format(Resources.DataService_DataCheckReportedCommentsMessage,
                            lastCheckDataItemForCompany.Comments,
                            (lastCheckDataItemForCompany.Comments == 1) ? string.Empty : Resources.PluralLetter);
                    }
                    else
                    {
                        checkDataOverviewItem.Status = StatusEnum.OK;
                        checkDataOverviewItem.Title = Resources.DataService_DataCheckPassedMessage;
                    }
                }
                else
                {
                    checkDataOverviewItem.Title = Resources.DataService_NoDataCheckResultsMessage;
                    checkDataOverviewItem.Status = StatusEnum.InfoOnly;
                }

                overviewItems.Add(checkDataOverviewItem);


                // Backup attempt item
                var backupOverviewItem = new OverviewItem();
                // Settings are loaded again for every company. On failure the connection has been
                // closed by CheckDataServiceResult and the backup item is added with no title or
                // status, though the caller then drops this company because result is not Success.
                Settings settings = LoadSettings(out result);
                if (result == ServiceResultMessageEnum.Success)
                {
                    // Backups count as running when either the daily or the regular schedule is
                    // on; the company's IsSelected, its server backup flag, then chooses OK or
                    // InfoOnly.
                    if (settings != null && (settings.IsDailyBackupEnabled || settings.IsRegularBackupEnabled))
                    {
                        // Backup Job is running
                        if (company.IsSelected)
                        {
                            // Backup is enabled for the company
                            backupOverviewItem.Status = StatusEnum.OK;
                            backupOverviewItem.Title = Resources.DataService_BackupEnabledMessage;

                            BackupItem lastBackup = GetLastBackupItemForCompany(company, out result);
                            if (result == ServiceResultMessageEnum.Success && lastBackup != null)
                            {
                                // Info shows the newest backup time in the "f" pattern, the
                                // current culture's long date with short time; with no backup on
                                // record Info stays unset.
                                backupOverviewItem.Info = 
                                    string.Format(Resources.DataService_LastRunFormat, lastBackup.Time.ToString("f"));
                            }

                        }
                        else
                        {
                            // Backup is not enabled for the company
                            backupOverviewItem.Status = StatusEnum.InfoOnly;
                            backupOverviewItem.Title = Resources.DataService_BackupDisabledMessage;
                        }
                    }
                    else
                    {
                        // Backup Job is stopped
                        backupOverviewItem.Status = StatusEnum.InfoOnly;
                        backupOverviewItem.Title = Resources.DataService_BackupDisabledMessage;
                    }
                }
                overviewItems.Add(backupOverviewItem);

            }

            return overviewItems;
        }
        #endregion

        #region Total backup size
        /// <summary>
        /// Get total size of all backups, on a background thread.
        /// </summary>
        /// <param name="callback"></param>
        public void GetTotalBackupSize(Action<long> callback)
        {
            // Runs GetTotalBackupSizeFunction on the thread pool and passes the byte total to the
            // callback from the continuation; this code does not marshal the callback to the UI
            // thread.
            Task.Factory.StartNew<long>(GetTotalBackupSizeFunction).ContinueWith(t => callback(t.Result));
        }
        #endregion

        #region Last Check Data
        /// <summary>
        /// Gets the check data items for the last check ran for the given company.
        /// </summary>
        /// <param name="company">Company to get check data items.</param>
        /// <param name="result">DataService result parameter.</param>
        /// <returns>CheckDataItem</returns>
        private CheckDataItem GetLastCheckDataItemForCompany(CompanyItem company,
                                                             out ServiceResultMessageEnum result)
        {
            // Fetches a single row, start 0 and size 1, sorted newest first by DateAndTime and
            // filtered to the company's Id, so the one row returned is the latest check; null when
            // none exists. The status goes back through result without CheckDataServiceResult, so
            // a failure here does not disconnect by itself.
            CheckDataItem checkDataItem = null;

            var companyCheckDataResults = new List<CheckDataResult>();

            uint overallCount = 0;

            var sortCriteria = new List<SortCriterion>();
            sortCriteria.Add(new SortCriterion {Column = ColumnName.DateAndTime, Descending = true});

            var filterCriteria = new List<FilterCriterion>();
            filterCriteria.Add(new FilterCriterion
                                   {
                                       Column = ColumnName.CompanyId,
                                       Operator = FilterOperator.Equal,
                                       Value = company.Id.ToString()
                                   });


            result = (ServiceResultMessageEnum)_ac.QueryData(0, 1, ref companyCheckDataResults, ref overallCount, sortCriteria, filterCriteria);

            if (companyCheckDataResults.Count() > 0)
            {
                checkDataItem = ConvertToCheckDataItem(companyCheckDataResults.First());
            }

            return checkDataItem;
        }

        /// <summary>
        /// Gets the Backup item for the last backup ran for the given company.
        /// </summary>
        /// <param name="company">Company to get backup item.</param>
        /// <param name="result">DataService result parameter.</param>
        /// <returns>BackupItem</returns>
        private BackupItem GetLastBackupItemForCompany(CompanyItem company,
                                                             out ServiceResultMessageEnum result)
        {
            // Same newest-first, single-row, company-filtered query as the check-data lookup, run
            // against backups; null when the company has none.
            BackupItem backupItem = null;

            var companyBackupResults = new List<Backup>();

            uint overallCount = 0;

            var sortCriteria = new List<SortCriterion>();
            sortCriteria.Add(new SortCriterion { Column = ColumnName.DateAndTime, Descending = true });

            var filterCriteria = new List<FilterCriterion>();
            filterCriteria.Add(new FilterCriterion
            {
                Column = ColumnName.CompanyId,
                Operator = FilterOperator.Equal,
                Value = company.Id.ToString()
            });


            result = (ServiceResultMessageEnum)_ac.QueryData(0, 1, ref companyBackupResults, ref overallCount, sortCriteria, filterCriteria);

            if (companyBackupResults.Count() > 0)
            {
                backupItem = ConvertBackupToBackupItem(companyBackupResults.First());
            }

            return backupItem;
        }

        /// <summary>
        /// Gets the total users count for the given company.
        /// </summary>
        /// <param name="company">Company to get users count.</param>
        /// <param name="result">DataService result parameter.</param>
        /// <returns>The total users count for company on success.</returns>
        private uint GetUsersCountForCompany(CompanyItem company, out ServiceResultMessageEnum result)
        {
            // Counts users whose CompanyId equals the company's Id sent as text; count stays 0 if
            // the call never sets it, and the status returns through result for the caller to
            // check.
            var filterCriteria = new List<FilterCriterion>();
            filterCriteria.Add(new FilterCriterion
                                   {
                                       Column = ColumnName.CompanyId,
                                       Operator = FilterOperator.Equal,
                                       Value = company.Id.ToString()
                                   });
            uint count = 0;
            result = (ServiceResultMessageEnum)_ac.GetCount<User>(filterCriteria, ref count);

            return count;
        }

        private string CheckForDataVersion(string dataVersion)
        {
            // Prefixes a non-empty server version with "v", e.g. "21" becomes "v21"; an empty
            // version stays empty so no bare "v" is shown.
            if (dataVersion.Length == 0)
            {
                // If there is no version, just return
                return "";
            }
            else
            {
                // Add version string
                return "v"+dataVersion;
            }
        }


        #endregion
        
        #region Overview, Backup and Check Data Items
        /// <summary>
        /// Load Company items from the database
        /// </summary>
        /// <param name="startIndex"></param>
        /// <param name="pageCount"></param>
        /// <param name="sortCriteria"></param>
        /// <param name="filterCriteria"></param>
        /// <param name="count"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        private IEnumerable<CompanyItem> LoadCompanyItems(uint startIndex, uint pageCount,
                                                          List<SortCriterion> sortCriteria,
                                                          List<FilterCriterion> filterCriteria,
                                                          ref uint count, out ServiceResultMessageEnum result)
        {
            // A null filter list is replaced so the Deleted = 0 criterion can always be appended;
            // a list passed in is modified in place. Only companies not flagged deleted come back,
            // matching the filter GetFetchCount adds for company counts.
            if (filterCriteria == null)
            {
                filterCriteria = new List<FilterCriterion>();
            }
            var companies = new List<CompanyItem>();

            var dataServiceCompanies = new List<teldaLix.Company>();
            filterCriteria.Add(new FilterCriterion {
                Column = ColumnName.Deleted, Operator = FilterOperator.Equal, Value = "0" 
            });
            result = (ServiceResultMessageEnum)_ac.QueryData(startIndex, pageCount, ref dataServiceCompanies, ref count, sortCriteria,
                filterCriteria);

            // Records are converted only on success; the status is returned unchecked, and
            // GetRange applies CheckDataServiceResult to it while LoadCompanyOverviewItems only
            // compares it.
            if (result == ServiceResultMessageEnum.Success)
            {
                foreach (teldaLix.Company dataServiceCompany in dataServiceCompanies)
                {
                    var item = ConvertToCompanyItem(dataServiceCompany);
                    companies.Add(item);
                }
            }
            
            return companies;
        }

        /// <summary>
        /// Passes the caller's paging, sort and filter straight through, converts each result with
        /// its status and parsed time, and returns an empty list on failure with the status left
        /// for GetRange to check.
        /// </summary>
        private IEnumerable<CheckDataItem> LoadCheckDataItems(uint startIndex, uint pageCount,
                                                              List<SortCriterion> sortCriteria,
                                                              List<FilterCriterion> filterCriteria,
                                                              ref uint count, out ServiceResultMessageEnum result)
        {
            var checkDataItems = new List<CheckDataItem>();

            var dataServiceCheckDataResults = new List<CheckDataResult>();
            
            result = (ServiceResultMessageEnum)_ac.QueryData(startIndex, pageCount, ref dataServiceCheckDataResults, ref count, sortCriteria,
                                   filterCriteria);


            if (result == ServiceResultMessageEnum.Success)
            {
                foreach (CheckDataResult dataServicecheckDataResult in dataServiceCheckDataResults)
                {
                    CheckDataItem item = ConvertToCheckDataItem(dataServicecheckDataResult);
                    checkDataItems.Add(item);
                }
            }

            return checkDataItems;
        }

        /// <summary>
        /// Convert to CompanyItem from the given data service item.
        /// </summary>
        /// <param name="company"></param>
        /// <returns></returns>
        private CompanyItem ConvertToCompanyItem(teldaLix.Company company)
        {
            // The server's BackupEnabled becomes IsSelected, the flag SetBackupEnabled sends back
            // and LoadOverviewItems reads; CleanAll runs after every property is set.
            var item = new CompanyItem
                           {
                               Id = company.Id,
                               Path = company.Path,
                               IsSelected = company.BackupEnabled,
                               CompanyName = company.CompanyName,
                               DataVersion = CheckForDataVersion(company.DataVersion)
                           };

            item.CleanAll();
            return item;
        }

        /// <summary>
        /// Convert to CheckDataItem from the given data service item.
        /// </summary>
        /// <param name="checkDataResult"></param>
        /// <returns></returns>
        private CheckDataItem ConvertToCheckDataItem(CheckDataResult checkDataResult)
        {
            // Counts are cast to int and the time text is parsed with the current culture, left
            // unset when unparsable; the status is derived from the raw counts before CleanAll
            // runs last.
            DateTime dateTime;

            var item = new CheckDataItem
                           {
                               Id = checkDataResult.Id,
                               Comments = (int)checkDataResult.Comments,
                               CompanyName = checkDataResult.CompanyName,
                               Errors = (int)checkDataResult.Errors,
                               Warnings = (int)checkDataResult.Warnings,
                               DataVersion = CheckForDataVersion(checkDataResult.DataVersion),
                           };

            if (DateTime.TryParse(checkDataResult.Time, out dateTime))
            {
                item.Time = dateTime;
            }

            SetCheckDataItemStatus(checkDataResult, item);
            item.CleanAll();
            return item;
        }

        /// <summary>
        /// Get plural suffix for count
        /// </summary>
        /// <param name="items">Items</param>
        /// <returns>Plural suffix.</returns>
        private string GetPluralSuffix<T>(IEnumerable<T> items)
        {
            // Enumerates the whole sequence to count it, then defers to the int overload.
            return GetPluralSuffix(items.Count());
        }

        /// <summary>
        /// Get plural suffix for count
        /// </summary>
        /// <param name="count">Count to test</param>
        /// <returns>Plural suffix.</returns>
        private string GetPluralSuffix(int count)
        {
            // Empty suffix only for exactly one; 0 and 2 both give "s".
            return (count == 1) ? string.Empty : "s";
        }

        /// <summary>
        /// Sets the status of the given check data item from the given check data result.
        /// </summary>
        /// <param name="result">Data service Check Data Result.</param>
        /// <param name="item">CheckDataItem to assign status.</param>
        private void SetCheckDataItemStatus(CheckDataResult result, CheckDataItem item)
        {

            // Early returns give strict precedence: any error beats warnings, warnings beat
            // comments, and OK needs all three counts at zero. Example: Errors 0, Warnings 2,
            // Comments 7 gives Warning with the warnings tooltip.
            if (result.Errors > 0)
            {
                // minimum of 1 error
                item.Status = new StatusInfo
                    {
                        Status = StatusEnum.Error,
                        Tooltip = Resources.DataService_DataCheck_Tooltip_ErrorsReported,
                    };
                return;
            }

            if (result.Warnings > 0)
            {
                // zero errors, but at least one warning
                item.Status = new StatusInfo
                    {
                        Status = StatusEnum.Warning,
                        Tooltip = Resources.DataService_DataCheck_Tooltip_WarningsReported,
                    };
                return;
            }

            if (result.Comments > 0)
            {
                // no errors, warnings, but at least one comment
                item.Status = new StatusInfo
                    {
                        Status = StatusEnum.Notice,
                        Tooltip = Resources.DataService_DataCheck_Tooltip_CommentsReported,
                    };
                return;
            }

            // Reached only when errors, warnings and comments are all zero.
            item.Status = new StatusInfo
                {
                    Status = StatusEnum.OK,
                    Tooltip = Resources.DataService_DataCheck_Tooltip_NoProblems,
                };
        }

        /// <summary>
        /// Loads the backup items with the given index and size.
        /// </summary>
        /// <param name="startIndex">Index to the first item to load.</param>
        /// <param name="pageCount">Number of items to load.</param>
        /// <param name="sortCriteria">The sort criteria.</param>
        /// <param name="filterCriteria">The filter criteria.</param>
        /// <param name="count">Total items in service.</param>
        /// <param name="result">Result of service operation.</param>
        /// <returns>List of BackupItems for the loaded items.</returns>
        private IEnumerable<BackupItem> LoadBackupItems(uint startIndex, uint pageCount,
                                                        List<SortCriterion> sortCriteria,
                                                        List<FilterCriterion> filterCriteria,
                                                        ref uint count, out ServiceResultMessageEnum result)
        {
            // Pages backups with the caller's criteria, calls CleanAll on each converted item
            // here, and returns an empty list on failure with the status left for GetRange.
            var backupItems = new List<BackupItem>();

            var dataServiceBackups = new List<Backup>();

            result = (ServiceResultMessageEnum)_ac.QueryData(startIndex, pageCount, ref dataServiceBackups, ref count, sortCriteria,
                                   filterCriteria);

            if (result == ServiceResultMessageEnum.Success)
            {
                foreach (Backup dataServiceBackup in dataServiceBackups)
                {
                    BackupItem item = ConvertBackupToBackupItem(dataServiceBackup);
                    item.CleanAll();
                    backupItems.Add(item);
                }
            }

            return backupItems;
        }

        /// <summary>
        /// Convert to BackupItem from the given data service item.
        /// </summary>
        /// <param name="backup"></param>
        /// <returns></returns>
        private BackupItem ConvertBackupToBackupItem(Backup backup)
        {
            // Every backup gets an OK status; the byte size becomes FileSize, the version goes
            // through CheckForDataVersion, and the time text is parsed with the current culture
            // and left unset if unparsable.
            DateTime dateTime;

            var item = new BackupItem
                           {
                               Id = backup.Id,
                               CompanyName = backup.CompanyName,
                               BackupPath = backup.BackupPath,
                               FileSize = backup.SizeBytes,
                               Status = new StatusInfo {Status = StatusEnum.OK},
                               DataVersion = CheckForDataVersion(backup.DataVersion)
                           };

            if (DateTime.TryParse(backup.Time, out dateTime))
            {
                item.Time = dateTime;
            }

            return item;
        }

        /// <summary>
        /// Gets the check data items for the last check ran for the given company.
        /// </summary>
        /// <param name="dateTime">Get last check since this date.</param>
        /// <param name="result">DataService result parameter.</param>
        /// <returns>CheckDataItem</returns>
        private CheckDataItem GetLastCheckDataItemByDate(DateTime dateTime, out ServiceResultMessageEnum result)
        {
            // Filters on DateAndTime greater than or equal to the given time, formatted by
            // DateTime.ToString() in the current culture, and takes the first row with no sort, so
            // which matching row returns depends on the server's default order; null if none
            // match.
            CheckDataItem checkDataItem = null;

            var filter = new FilterCriterion
                             {
                                 Column = ColumnName.DateAndTime,
                                 Operator = FilterOperator.GreaterOrEqualThan,
                                 Value = dateTime.ToString()
                             };
            var filterCriteria = new List<FilterCriterion>() {filter};

            uint overallCount = 0;

            var companyCheckDataResults = new List<CheckDataResult>();

            result = (ServiceResultMessageEnum)_ac.QueryData(0, 1, ref companyCheckDataResults, ref overallCount, null, filterCriteria);

            if (companyCheckDataResults.Count() > 0)
            {
                checkDataItem = ConvertToCheckDataItem(companyCheckDataResults.First());
            }

            return checkDataItem;
        }
        #endregion

        #region Interface - IVirtualizedDataProvider
        /// <summary>
        /// Gets the virtualization provider.
        /// </summary>
        /// <returns>IItemsProvider.</returns>
        public IItemsProvider<T> GetVirtualizationProvider<T>()
        {
            // This service is passed to ItemProvider<T> as its data source.
            return new ItemProvider<T>(this);
        }

        /// <summary>
        /// Gets the fetch count.
        /// </summary>
        /// <returns>Int - count.</returns>
        public int GetFetchCount<T>(IEnumerable<FilterDescriptor> filters = null)
        {
            // The lock is held for the whole count so CloseConnection cannot drop the client
            // mid-call. Returns 0 when disconnected and for an item type not listed below.
            lock (_connectionLock)
            {
                uint count = 0;

                if (IsConnected)
                {
                    var filterCriteria = GetFilterCriterion(filters);

                    ServiceCallResult result = ServiceCallResult.Success;
                    // Dispatch by simple type name. CompanyOverviewItem counts companies because
                    // one overview is built per company, and both company cases add Deleted = 0 so
                    // the total agrees with what LoadCompanyItems pages, e.g. 12 companies with 2
                    // deleted gives 10.
                    switch (typeof(T).Name)
                    {
                        case "CompanyOverviewItem":
                        case "CompanyItem":
                            filterCriteria.Add(new FilterCriterion { Column = ColumnName.Deleted, Operator = FilterOperator.Equal, Value = "0" });
                            result = _ac.GetCount< teldaLix.Company>(filterCriteria, ref count);
                            break;
                        case "BackupItem": 
                            result =  _ac.GetCount< Backup>(filterCriteria, ref count);
                            break;
                        case "CheckDataItem": 
                            result =  _ac.GetCount< CheckDataResult>(filterCriteria, ref count);
                            break;
                        case "UserItem":
                            result =  _ac.GetCount< User>(filterCriteria, ref count);
                            break;
                    }
                    // Counts get the same failure policy as pages: a failure closes the connection
                    // and notifies, and the method still returns whatever count holds.
                    CheckDataServiceResult(result);
                }

                return (int)count;
            }
        }

        /// <summary>
        /// Gets the specified range.
        /// </summary>
        /// <param name="startIndex">The start index.</param>
        /// <param name="pageCount">The page count.</param>
        /// <param name="overallCount">The overall count.</param>
        /// <param name="sortDescriptions">The sort descriptions.</param>
        /// <param name="filters"></param>
        /// <returns>IList{``0}.</returns>
        public IList<T> GetRange<T>(int startIndex, int pageCount, out int overallCount,
                                    SortDescriptionCollection sortDescriptions = null,
                                    IEnumerable<FilterDescriptor> filters = null)
        {
            // Converts the view's sort and filter descriptors, dispatches by type name to the
            // matching loader and returns its page with the server's total in overallCount; when
            // disconnected or on failure it returns an empty list with overallCount 0. The lock is
            // held throughout.
            lock (_connectionLock)
            {
                var result = ServiceResultMessageEnum.Unknown;
                uint count = 0;

                if (IsConnected)
                {
                    var sortCriteria = GetSortCriterion(sortDescriptions);
                    var filterCriteria = GetFilterCriterion(filters);

                    IEnumerable<T> results = null;
                    uint startIndex1 = (uint) startIndex;
                    uint pageCount1 = (uint) pageCount;

                    // Type names must match the model classes exactly and agree with the cases in
                    // GetFetchCount, so the count and the pages describe the same rows.
                    switch (typeof(T).Name)
                    {
                        case "CompanyOverviewItem":
                            results = LoadCompanyOverviewItems(startIndex1, pageCount1, sortCriteria,
                                filterCriteria, ref count, out result) as IEnumerable<T>;
                            break;
                        case "BackupItem":
                            results = LoadBackupItems(startIndex1, pageCount1, sortCriteria, filterCriteria,
                                ref count, out result) as IEnumerable<T>;
                            break;
                        case "CheckDataItem":
                            results = LoadCheckDataItems(startIndex1, pageCount1, sortCriteria,
                                filterCriteria, ref count, out result) as IEnumerable<T>;
                            break;
                        case "CompanyItem":
                            results = LoadCompanyItems(startIndex1, pageCount1, sortCriteria,
                                filterCriteria, ref count, out result) as IEnumerable<T>;
                            break;
                        case "UserItem":
                            results = LoadUserItems(startIndex1, pageCount1, sortCriteria, filterCriteria,
                                ref count, out result) as IEnumerable<T>;
                            break;
                    }

                    // Success only comes from one of the loaders above, so results is set here;
                    // ToList copies the loader's sequence into a new IList<T>.
                    if (CheckDataServiceResult(result))
                    {
                        overallCount = (int) count;
                        return results.ToList();
                    }
                }

                overallCount = 0;
                return new List<T>();
            }
        }

        /// <summary>
        /// Gets list of filter criteria from list of filter descriptor.
        /// </summary>
        /// <param name="filters"></param>
        /// <returns>List of FilterCriterion.</returns>
        private List<FilterCriterion> GetFilterCriterion(IEnumerable<FilterDescriptor> filters = null)
        {
            // Returns an empty list, never null, because GetFetchCount appends to it. Columns
            // match ColumnName ignoring case and values pass through as given; e.g. "companyid"
            // maps to CompanyId, while a column matching no name is dropped from the query
            // silently.
            if (filters==null)
            {
                return new List<FilterCriterion>();
            }
            var filterCriteria = new List<FilterCriterion>();
            foreach (var filter in filters)
            {
                var filterCriterion = new FilterCriterion {Value = filter.Value};
                filterCriterion.Operator = GetOperator(filter.Operator);
                // Enum.TryParse also accepts numeric text, which maps to the member with that
                // value.
                var columnExist = Enum.TryParse(filter.Column, true, out ColumnName column);
                
                if (columnExist)
                {
                    filterCriterion.Column = column;
                    filterCriteria.Add(filterCriterion);
                }
            }
            return filterCriteria;
        }

        /// <summary>
        /// Gets the filter operator for the given filter operator.
        /// </summary>
        /// <param name="filterOperator"></param>
        /// <returns></returns>
        private FilterOperator GetOperator(Druid.DataVirtualization.FilterOperator filterOperator)
        {
            // One-to-one mapping between the two operator enums; any other operator falls back to
            // Equal.
            switch (filterOperator)
            {
                case Druid.DataVirtualization.FilterOperator.EqualTo:
                    return FilterOperator.Equal;
                case Druid.DataVirtualization.FilterOperator.NotEqualTo:
                    return FilterOperator.NotEqual;
                case Druid.DataVirtualization.FilterOperator.GreaterThan:
                    return FilterOperator.GreaterThan;
                case Druid.DataVirtualization.FilterOperator.GreaterThanOrEqual:
                    return FilterOperator.GreaterOrEqualThan;
                case Druid.DataVirtualization.FilterOperator.LessThan:
                    return FilterOperator.LessThan;
                case Druid.DataVirtualization.FilterOperator.LessThanOrEqual:
                    return FilterOperator.LessOrEqualTo;
                default:
                    return FilterOperator.Equal;
            }
        }

        /// <summary>
        /// Gets list of sort criteria from sort descriptions
        /// </summary>
        /// <param name="sortDescriptions"></param>
        /// <returns>List of SortCriterion.</returns>
        private List<SortCriterion> GetSortCriterion(SortDescriptionCollection sortDescriptions)
        {
            // Null descriptions give null criteria, which the loaders pass on and LoadUserItems
            // checks for. Property names must match ColumnName exactly, case included, unlike
            // filter columns; unmatched names are skipped, and order is kept so the first
            // description stays the primary sort.
            if (sortDescriptions == null)
            {
                return null;
            }
            var sortCriteria = new List<SortCriterion>();
            foreach (var sortDescription in sortDescriptions)
            {
                var columnExist = Enum.TryParse(sortDescription.PropertyName, out ColumnName columnName);
                if (columnExist)
                {
                    SortCriterion sortCriterion = new SortCriterion
                    {
                        Column = columnName,
                        Descending = (sortDescription.Direction == ListSortDirection.Descending)
                    };
                    sortCriteria.Add(sortCriterion);
                }
            }
            return sortCriteria;
        }
        #endregion
        #region Delete operation
        /// <summary>
        /// Deletes object from the database
        /// </summary>
        /// <param name="selectedIds"></param>
        /// <param name="deleteSelection"></param>
        /// <returns></returns>
        public bool DeleteObjects<T>(IEnumerable<uint> selectedIds, bool deleteSelection)
        {
            // False when disconnected. Only BackupItem and CheckDataItem have deletes; for any
            // other T no call is made, result stays Success and true is returned. A failing delete
            // disconnects and notifies through CheckDataServiceResult.
            ServiceCallResult result= ServiceCallResult.Success;
            if (!IsConnected)
            {
                return false;
            }
            switch (typeof(T).Name)
            {
                case "BackupItem": 
                    result = _ac.DeleteData<Backup>(selectedIds.ToList(), deleteSelection);
                    break;
                case "CheckDataItem":
                    result = _ac.DeleteData<CheckDataResult>(selectedIds.ToList(), deleteSelection);
                    break;
            }

            return CheckDataServiceResult(result);
        }
        #endregion

        #region Private background methods

        /// <summary>
        /// Internal version of get total size, executed on a background thread.
        /// </summary>
        /// <returns></returns>
        private long GetTotalBackupSizeFunction()
        {
            // Runs under the connection lock and returns 0 when disconnected; otherwise it returns
            // the value the client wrote, after any failure has already closed the connection and
            // notified.
            long value = 0;
            lock (_connectionLock)
            {
                if (IsConnected)
                {
                    CheckDataServiceResult(_ac.GetTotalBackupBytes(ref value));
                }
            }
            return value;
        }
        #endregion
    }
}
