using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using AccountsAdminDataService;
using AccountsAdminDataService.Model;
using AccountsAdminService.Interfaces;
using AccountsServiceManagerService;
using Druid.DataVirtualization;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using ServiceCallResult = teldaLix.ServiceCallResult;
using ServiceStatus = teldaLix.ServiceStatus;
using Xunit;
using FilterOperator = Druid.DataVirtualization.FilterOperator;

namespace Program.Tests
{
    /// <summary>
    /// The backup manager's window over the data-service stand-in, with a data file each test writes.
    /// </summary>
    public class BackupManagerTests : IDisposable
    {
        public const string Data = @"company|1|Acme|/data/acme|1|0|28
company|2|Bloom|/data/bloom|0|0|28
company|3|Cobalt|/data/cobalt|1|0|27
company|4|Gone|/data/gone|1|1|26
backup|10|1|2026-12-01 22:00:00|/b/acme-1.zip|1500|28
backup|11|1|2026-12-08 22:00:00|/b/acme-2.zip|2500|28
backup|12|3|2026-12-05 22:00:00|/b/cobalt-1.zip|4000|27
checkdata|20|1|2026-12-02 09:00:00|0|0|0|28
checkdata|21|1|2026-12-09 09:00:00|2|1|0|28
checkdata|22|2|2026-12-07 09:00:00|0|1|3|28
checkdata|23|3|2026-12-06 09:00:00|0|0|1|
user|30|1|MANAGER|desk-01|2026-12-10 08:30:00
user|31|1|ANNA|desk-02|2026-12-10 09:15:00
user|32|3|MANAGER|laptop-7|2026-12-09 17:00:00
drives|CE
account|MANAGER|letmein
";

        private readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
        protected readonly List<NotificationMessage<ServiceResultMessageEnum>> Messages = new List<NotificationMessage<ServiceResultMessageEnum>>();
        protected readonly AdminClientDataService Service = new AdminClientDataService();

        public BackupManagerTests()
        {
            File.WriteAllText(_file, Data);
            Environment.SetEnvironmentVariable("SG50_DATA_FILE", _file);
            DispatcherHelper.Initialize();
            Messenger.Default.Register<NotificationMessage<ServiceResultMessageEnum>>(this, m => Messages.Add(m));
            Assert.Equal(ServiceResultMessageEnum.Success, Service.Connect("localhost"));
        }

        public void Dispose()
        {
            Service.Disconnect();
            File.Delete(_file);
        }

        private IList<T> Range<T>(int start, int count, out int overall, string sort = null, params FilterDescriptor[] filters)
        {
            SortDescriptionCollection sorts = sort == null ? null : new SortDescriptionCollection { new SortDescription(sort.TrimStart('-'), sort.StartsWith("-") ? ListSortDirection.Descending : ListSortDirection.Ascending) };
            return Service.GetVirtualizationProvider<T>().FetchRange(start, count, out overall, sorts, filters);
        }

        [Fact]
        public void ConnectsToServedHostOnly()
        {
            Assert.Equal("localhost", Service.Server);
            Assert.True(Service.IsConnected);
            AdminClientDataService other = new AdminClientDataService();
            Assert.Equal(ServiceResultMessageEnum.ConnectionError, other.Connect("elsewhere"));
            Assert.False(other.IsConnected);
            Assert.Equal(ServiceResultMessageEnum.ClientDllNotFound, other.Connect_Raw("localhost", 21));
            Assert.NotEmpty(other.LastConnectionError);

            ServiceResultMessageEnum asyncResult = ServiceResultMessageEnum.Unknown;
            ManualResetEvent done = new ManualResetEvent(false);
            other.ConnectAsync("localhost", r => { asyncResult = r; done.Set(); });
            Assert.True(done.WaitOne(10000));
            Assert.Equal(ServiceResultMessageEnum.Success, asyncResult);
            Service.Disconnect();
            Assert.False(Service.IsConnected);
            Assert.Equal(string.Empty, Service.Server);
        }

        [Fact]
        public void LostConnectionSendsServerDisconnected()
        {
            AccountsAdminControlService control = new AccountsAdminControlService();
            Assert.Equal(ServiceResultMessageEnum.Success, control.Connect("localhost", 22, "test"));
            Assert.Equal(ServiceResultMessageEnum.Success, control.Shutdown("localhost"));
            try
            {
                Assert.False(Service.IsConnected);
                NotificationMessage<ServiceResultMessageEnum> message = Assert.Single(Messages);
                Assert.Equal(ServiceResultMessageEnum.ServerDisconnected, message.Content);
                Assert.Equal("The connection to the data service was closed.", message.Notification);
                Assert.Equal(ServiceResultMessageEnum.ConnectionError, Service.Connect("localhost"));
            }
            finally
            {
                control.Start("localhost");
            }
        }

        [Fact]
        public void SettingsSaveAndLoadAgain()
        {
            ServiceResultMessageEnum result;
            Settings settings = Service.LoadSettings(out result);
            Assert.Equal(ServiceResultMessageEnum.Success, result);
            Assert.Equal(new[] { "C:", "E:" }, settings.AvailableServerDrives);
            settings.IsDailyBackupEnabled = false;
            settings.DailyBackupAt = "21:15";
            settings.BackupInterval = 3;
            settings.BackupDrive = "E";
            settings.DiskSpaceLimit = 0;
            settings.HmrcSubmissionsEnabled = false;
            Service.SaveSettings(settings, out result);
            Assert.Equal(ServiceResultMessageEnum.Success, result);

            Settings again = Service.LoadSettings(out result);
            Assert.Equal(new object[] { false, "21:15", 3, "E", 0u, false, true },
                new object[] { again.IsDailyBackupEnabled, again.DailyBackupAt, again.BackupInterval, again.BackupDrive, again.DiskSpaceLimit, again.HmrcSubmissionsEnabled, again.IsUnderDiskSpaceLimit });
        }

        [Fact]
        public void ProxySettingsSaveAndLoadAgain()
        {
            ServiceResultMessageEnum result;
            Service.SaveProxySettings(new ProxySettings { UseProxy = true, Address = "proxy:3128", Username = "u", Password = "p", Domain = "D" }, out result);
            Assert.Equal(ServiceResultMessageEnum.Success, result);
            ProxySettings proxy = Service.LoadProxySettings(out result);
            Assert.Equal("True proxy:3128 u p D", string.Join(" ", proxy.UseProxy, proxy.Address, proxy.Username, proxy.Password, proxy.Domain));
            Service.SaveProxySettings(new ProxySettings(), out result);
            Assert.Equal(string.Empty, Service.LoadProxySettings(out result).Address);
        }

        [Fact]
        public void BackupSelectionIsKeptAndNotified()
        {
            List<string> selected = new List<string>();
            Messenger.Default.Register<NotificationMessage>(this, m => selected.Add(((CompanyItem)m.Sender).CompanyName + " " + m.Notification));
            int overall;
            IList<CompanyItem> companies = Range<CompanyItem>(0, 10, out overall, "CompanyName");
            selected.Clear();
            companies[0].IsSelected = false;
            companies[1].IsSelected = true;
            companies[1].IsSelected = true;
            Assert.Equal(new[] { "Acme IsSelected", "Bloom IsSelected" }, selected);
            Assert.True(Service.SetBackupEnabled(companies.Take(2)));
            Assert.Equal(new[] { false, true, true }, Range<CompanyItem>(0, 10, out overall, "CompanyName").Select(c => c.IsSelected));
        }

        [Fact]
        public void ListsPageSortAndFilter()
        {
            int overall;
            IList<CompanyItem> companies = Range<CompanyItem>(1, 2, out overall, "-CompanyName");
            Assert.Equal(3, overall);
            Assert.Equal(3, Service.GetVirtualizationProvider<CompanyItem>().FetchCount());
            Assert.Equal(new[] { "Bloom", "Acme" }, companies.Select(c => c.CompanyName));
            Assert.Equal("v28", companies[0].DataVersion);

            IList<BackupItem> backups = Range<BackupItem>(0, 2, out overall, "-Size");
            Assert.Equal(3, overall);
            Assert.Equal(new uint[] { 12, 11 }, backups.Select(b => b.Id));
            Assert.Equal(new DateTime(2026, 12, 5, 22, 0, 0), backups[0].Time);

            FilterDescriptor acme = new FilterDescriptor { Column = "companyid", Operator = FilterOperator.EqualTo, Value = "1" };
            Assert.Equal(2, Service.GetVirtualizationProvider<CheckDataItem>().FetchCount(new[] { acme }));
            IList<CheckDataItem> checks = Range<CheckDataItem>(0, 5, out overall, "DateAndTime", acme);
            Assert.Equal(new uint[] { 20, 21 }, checks.Select(c => c.Id));

            UserItem user = Range<UserItem>(0, 5, out overall, "User").First();
            Assert.Equal("ANNA desk-02 Acme", user.UserName + " " + user.Client + " " + user.CompanyName);
            Assert.Equal(user.GetReadableTimespan(DateTime.Now - new DateTime(2026, 12, 10, 9, 15, 0)), user.TimeOnline);
            Assert.Equal("1 Minute, 0 Second", user.GetReadableTimespan(TimeSpan.FromSeconds(60)));
            Assert.Equal("1 Hour, 0 Minute", user.GetReadableTimespan(TimeSpan.FromHours(1)));
        }

        [Theory]
        [InlineData(FilterOperator.EqualTo, 1)]
        [InlineData(FilterOperator.NotEqualTo, 2)]
        [InlineData(FilterOperator.GreaterThan, 1)]
        [InlineData(FilterOperator.GreaterThanOrEqual, 2)]
        [InlineData(FilterOperator.LessThan, 1)]
        [InlineData(FilterOperator.LessThanOrEqual, 2)]
        public void FilterOperatorsReachTheService(FilterOperator op, int expected)
        {
            FilterDescriptor size = new FilterDescriptor { Column = "Size", Operator = op, Value = "2500" };
            FilterDescriptor unknown = new FilterDescriptor { Column = "NoSuchColumn", Operator = FilterOperator.EqualTo, Value = "x" };
            int overall;
            Assert.Equal(expected, Range<BackupItem>(0, 10, out overall, "NoSuchColumn", size, unknown).Count);
            Assert.Equal(expected, overall);
        }

        [Theory]
        [InlineData(21u, StatusEnum.Error, "The data check reported errors")]
        [InlineData(22u, StatusEnum.Warning, "The data check reported warnings")]
        [InlineData(23u, StatusEnum.Notice, "The data check reported comments")]
        [InlineData(20u, StatusEnum.OK, "The data check found no problems")]
        public void CheckDataStatusFollowsWorstFinding(uint id, StatusEnum status, string tooltip)
        {
            int overall;
            CheckDataItem item = Range<CheckDataItem>(0, 10, out overall).Single(c => c.Id == id);
            Assert.Equal(status, item.Status.Status);
            Assert.Equal(tooltip, item.Status.Tooltip);
        }

        [Fact]
        public void OverviewGivesUsersDataCheckAndBackupLines()
        {
            ServiceResultMessageEnum result;
            Settings settings = Service.LoadSettings(out result);
            settings.IsDailyBackupEnabled = true;
            Service.SaveSettings(settings, out result);
            int overall;
            Func<string[]> overview = () => Range<CompanyOverviewItem>(0, 10, out overall)
                .Select(c => c.Title + ": " + string.Join(" | ", c.Items.Select(i => i.Status + " " + i.Title + (i.Info == null ? "" : " (" + i.Info + ")")))).ToArray();
            Assert.Equal(new[]
            {
                "Acme: OK 2 users logged in | Error Last data check reported 2 errors | OK Backup is enabled (Last run " + new DateTime(2026, 12, 8, 22, 0, 0).ToString("f") + ")",
                "Bloom: Notice No users logged in | Warning Last data check reported 1 warning | InfoOnly Backup is not enabled",
                "Cobalt: OK 1 user logged in | Notice Last data check reported 1 comment | OK Backup is enabled (Last run " + new DateTime(2026, 12, 5, 22, 0, 0).ToString("f") + ")",
            }, overview());

            Assert.True(Service.DeleteObjects<CheckDataItem>(new uint[] { 23 }, true));
            settings.IsDailyBackupEnabled = false;
            settings.IsRegularBackupEnabled = false;
            Service.SaveSettings(settings, out result);
            Assert.Equal("Cobalt: OK 1 user logged in | InfoOnly No data check results | InfoOnly Backup is not enabled", overview()[2]);
        }

        [Fact]
        public void DeleteRemovesBackupsAndCheckData()
        {
            Assert.True(Service.DeleteObjects<BackupItem>(new uint[] { 10, 12 }, true));
            Assert.True(Service.DeleteObjects<CheckDataItem>(new uint[] { 22 }, true));
            int overall;
            Assert.Equal(new uint[] { 11 }, Range<BackupItem>(0, 10, out overall).Select(b => b.Id));
            Assert.Equal(new uint[] { 20, 21, 23 }, Range<CheckDataItem>(0, 10, out overall, "Id").Select(c => c.Id));
        }

        [Fact]
        public void FailedCallDisconnectsAndSendsItsMessage()
        {
            Assert.False(Service.DeleteObjects<BackupItem>(new uint[] { 999 }, true));
            Assert.False(Service.IsConnected);
            NotificationMessage<ServiceResultMessageEnum> message = Assert.Single(Messages);
            Assert.Equal(ServiceResultMessageEnum.NotFound, message.Content);
            Assert.Equal("The data service could not find the item", message.Notification);
            ServiceResultMessageEnum result;
            Assert.Null(Service.LoadSettings(out result));
            Assert.Equal(ServiceResultMessageEnum.NoConnection, result);
            Assert.False(Service.DeleteObjects<BackupItem>(new uint[] { 10 }, true));
        }

        [Fact]
        public void TotalBackupSizeIsTheSumOfBackups()
        {
            long total = -1;
            ManualResetEvent done = new ManualResetEvent(false);
            Service.GetTotalBackupSize(size => { total = size; done.Set(); });
            Assert.True(done.WaitOne(10000));
            Assert.Equal(8000, total);
        }

        [Fact]
        public void ControlServiceDrivesTheDataService()
        {
            AccountsAdminControlService control = new AccountsAdminControlService();
            ServiceStatusEnum status;
            Assert.Equal(ServiceResultMessageEnum.UnknownVersion, control.GetServerStatus("localhost", out status));
            Assert.Equal(ServiceResultMessageEnum.ConnectionError, control.Connect("elsewhere", 22, "test"));
            Assert.Equal(ServiceResultMessageEnum.Success, control.Connect("localhost", 22, "test"));
            Assert.Equal(22, control.GetServiceVersion());
            control.SetSelectedServer("localhost");
            control.SetControlServiceConnected(true);
            control.SetServiceStatus(4);
            Assert.Equal("localhost True 4", control.GetSelectedServer() + " " + control.IsControlServiceConnected() + " " + control.GetServiceStatus());

            Assert.Equal(ServiceResultMessageEnum.Success, control.GetServerStatus("localhost", out status));
            Assert.Equal(ServiceStatusEnum.Running, status);
            IEnumerable<UserItem> users;
            Assert.Equal(ServiceResultMessageEnum.Success, control.GetConnectedUsers("localhost", out users));
            Assert.Equal(new[] { "MANAGER Acme 08:30", "ANNA Acme 09:15", "MANAGER Cobalt 17:00" },
                users.Select(u => u.UserName + " " + u.CompanyName + " " + u.LoginTime.ToString("HH:mm")));

            Assert.Equal(ServiceResultMessageEnum.Success, control.Shutdown("localhost"));
            control.GetServerStatus("localhost", out status);
            Assert.Equal(ServiceStatusEnum.Stopped, status);
            Assert.Equal(ServiceResultMessageEnum.Success, control.Start("localhost"));
            control.GetServerStatus("localhost", out status);
            Assert.Equal(ServiceStatusEnum.Running, status);
            Assert.Equal(ServiceResultMessageEnum.ConnectionError, control.Start("elsewhere"));
        }

        [Fact]
        public void ResultsAndStatusesKeepTheirNumbersAcrossTheLayers()
        {
            foreach (ServiceCallResult r in Enum.GetValues(typeof(ServiceCallResult)))
            {
                Assert.Equal(r.ToString(), ((ServiceResultMessageEnum)r).ToString());
            }
            foreach (ServiceStatus s in Enum.GetValues(typeof(ServiceStatus)))
            {
                Assert.Equal(s.ToString(), ((ServiceStatusEnum)s).ToString());
            }
        }
    }
}
