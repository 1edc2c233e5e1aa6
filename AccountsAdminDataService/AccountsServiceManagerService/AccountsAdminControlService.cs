using System;
using System.Collections.Generic;
using AccountsAdminService.Interfaces;
using teldaLix;
using AccountsAdminDataService.Model;

namespace AccountsServiceManagerService
{
    public class AccountsAdminControlService : IAccountsAdminControlService
    {
        private ControlClient _client;
        public AccountsAdminControlService()
        {
            _client = new ControlClient();
        }
        public ServiceResultMessageEnum Start(string server)
        {
            return (ServiceResultMessageEnum)_client.StartDataService(server);
        }
        public ServiceResultMessageEnum Shutdown(string server)
        {
            return (ServiceResultMessageEnum)_client.ShutdownDataService(server);
        }
        public ServiceResultMessageEnum GetServerStatus(string server, out ServiceStatusEnum status)
        {
            ServiceResultMessageEnum result = ServiceResultMessageEnum.UnhandledException;
            status = ServiceStatusEnum.NotInstalled;
            try
            {
                ServiceStatus innerStatus = ServiceStatus.NotInstalled;
                ServiceCallResult r = _client.GetDataServiceStatus(server, ref innerStatus);
                status = (ServiceStatusEnum)innerStatus;
                result = (ServiceResultMessageEnum)r;
            }
            catch (Exception)
            {
            }
            return result;
        }
        public int GetServiceVersion()
        {
            return _client.GetMajorVersion();
        }
        public bool IsControlServiceConnected()
        {
            return _client.IsControlConnected();
        }
        public void SetControlServiceConnected(bool connected)
        {
            _client.SetControlConnected(connected);
        }
        public int GetServiceStatus()
        {
            return _client.GetServiceStatus();
        }
        public void SetServiceStatus(int status)
        {
            _client.SetServiceStatus(status);
        }
        public string GetSelectedServer()
        {
            return _client.GetHost();
        }
        public void SetSelectedServer(string server)
        {
            _client.SetHost(server);
        }
        public ServiceResultMessageEnum GetConnectedUsers(string server, out IEnumerable<UserItem> users)
        {
            List<User> innerUsers = new List<User>();
            List<UserItem> usersItem = new List<UserItem>(); 
            users = usersItem;
            ServiceCallResult r = _client.GetConnectedUsers(server, ref innerUsers);
            if (r == ServiceCallResult.Success)
            {
                foreach(User user in innerUsers)
                {
                    usersItem.Add(new UserItem()
                    {
                        Client = user.Client,
                        LoginTime = DateTime.Parse(user.LoginTime),
                        UserName = user.UserName,
                        CompanyName = user.CompanyName
                    });
                }
            }
            
            return (ServiceResultMessageEnum)r; 
        }
        public ServiceResultMessageEnum Connect(string server, int majorVersion, string appName)
        {
            return (ServiceResultMessageEnum)_client.Connect(server, majorVersion, appName);
        }
    }
}
