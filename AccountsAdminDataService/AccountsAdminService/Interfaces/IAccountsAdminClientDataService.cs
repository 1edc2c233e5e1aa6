using System;
using System.Collections.Generic;
using System.ComponentModel;
using AccountsAdminDataService.Model;
using Druid.DataVirtualization;

namespace AccountsAdminService.Interfaces
{
    /// <summary>
    /// The backup manager's data service: connection, settings, lists and deletions.
    /// </summary>
    public interface IAccountsAdminClientDataService
    {
        string LastConnectionError { get; }
        string Server { get; }
        bool IsConnected { get; }

        void ConnectAsync(string server, Action<ServiceResultMessageEnum> callback);
        ServiceResultMessageEnum Connect_Raw(string host, int majorVersion);
        ServiceResultMessageEnum Connect_Raw(string host, string appName);
        ServiceResultMessageEnum Connect(string host);
        ServiceResultMessageEnum Connect(string host, string appName);
        void Disconnect();

        bool SetBackupEnabled(IEnumerable<CompanyItem> companies);
        Settings LoadSettings(out ServiceResultMessageEnum result);
        void SaveSettings(Settings settings, out ServiceResultMessageEnum result);
        ProxySettings LoadProxySettings(out ServiceResultMessageEnum result);
        void SaveProxySettings(ProxySettings settings, out ServiceResultMessageEnum result);
        void GetTotalBackupSize(Action<long> callback);

        int GetFetchCount<T>(IEnumerable<FilterDescriptor> filters = null);
        IList<T> GetRange<T>(int startIndex, int pageCount, out int overallCount, SortDescriptionCollection sortDescriptions = null, IEnumerable<FilterDescriptor> filters = null);
        bool DeleteObjects<T>(IEnumerable<uint> selectedIds, bool deleteSelection);
    }
}
