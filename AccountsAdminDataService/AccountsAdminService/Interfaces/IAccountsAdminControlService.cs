using System.Collections.Generic;
using AccountsAdminDataService.Model;

namespace AccountsAdminService.Interfaces
{
    /// <summary>
    /// Control of the data service on a server: connect, start, shut down, status and users.
    /// </summary>
    public interface IAccountsAdminControlService
    {
        ServiceResultMessageEnum Connect(string server, int majorVersion, string appName);
        ServiceResultMessageEnum Start(string server);
        ServiceResultMessageEnum Shutdown(string server);
        ServiceResultMessageEnum GetServerStatus(string server, out ServiceStatusEnum status);
        ServiceResultMessageEnum GetConnectedUsers(string server, out IEnumerable<UserItem> users);
        int GetServiceVersion();
        bool IsControlServiceConnected();
        void SetControlServiceConnected(bool connected);
        int GetServiceStatus();
        void SetServiceStatus(int status);
        string GetSelectedServer();
        void SetSelectedServer(string server);
    }
}
