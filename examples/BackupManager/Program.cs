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

namespace BackupManager
{
    /// <summary>
    /// Plays the backup manager's window over the data-service stand-in: connects, lists, changes
    /// settings and selections, deletes, and drives the data service.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            string dataFile = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.txt");
            Environment.SetEnvironmentVariable("SG50_DATA_FILE", Path.GetFullPath(dataFile));
            string host = Environment.GetEnvironmentVariable("SG50_DATA_SERVICE_HOST") ?? "localhost";

            DispatcherHelper.Initialize();
            Messenger.Default.Register<NotificationMessage<ServiceResultMessageEnum>>(Console.Out,
                m => Console.WriteLine("  message: {0}: {1}", m.Content, m.Notification));
            Messenger.Default.Register<NotificationMessage>(Console.Out,
                m => Console.WriteLine("  message: {0} {1}", ((CompanyItem)m.Sender).CompanyName, m.Notification));

            Console.WriteLine("== Connect");
            AdminClientDataService other = new AdminClientDataService();
            Console.WriteLine("other host: {0}", other.Connect("no-such-host"));
            Console.WriteLine("v21: {0} ({1})", other.Connect_Raw(host, 21), other.LastConnectionError);
            AdminClientDataService service = new AdminClientDataService();
            ManualResetEvent connected = new ManualResetEvent(false);
            service.ConnectAsync(host, r =>
            {
                Console.WriteLine("{0}: {1}, server {2}, connected {3}", host, r, service.Server, service.IsConnected);
                connected.Set();
            });
            connected.WaitOne();

            Console.WriteLine("== Settings");
            ServiceResultMessageEnum result;
            Settings settings = service.LoadSettings(out result);
            PrintSettings(settings);
            settings.IsRegularBackupEnabled = true;
            settings.BackupInterval = 6;
            settings.DailyBackupAt = "23:30";
            settings.ImagesEnabled = false;
            service.SaveSettings(settings, out result);
            Console.WriteLine("saved: {0}", result);
            PrintSettings(service.LoadSettings(out result));

            Console.WriteLine("== Proxy settings");
            ProxySettings proxy = service.LoadProxySettings(out result);
            Console.WriteLine("use {0}, address '{1}'", proxy.UseProxy, proxy.Address);
            service.SaveProxySettings(new ProxySettings { UseProxy = true, Address = "proxy.local:8080", Username = "backup", Domain = "OFFICE" }, out result);
            proxy = service.LoadProxySettings(out result);
            Console.WriteLine("saved: {0}; use {1}, address '{2}', user {3}, domain {4}", result, proxy.UseProxy, proxy.Address, proxy.Username, proxy.Domain);

            Console.WriteLine("== Lists");
            IList<CompanyItem> companies = Fetch<CompanyItem>(service, "CompanyName", null);
            foreach (CompanyItem c in companies)
            {
                Console.WriteLine("company {0} {1} {2} backup {3}", c.Id, c.CompanyName, c.DataVersion, c.IsSelected);
            }
            IList<BackupItem> backups = Fetch<BackupItem>(service, "Size", null);
            foreach (BackupItem b in backups)
            {
                Console.WriteLine("backup {0} {1} {2:yyyy-MM-dd} {3} bytes", b.Id, b.CompanyName, b.Time, b.FileSize);
            }
            List<CheckDataItem> checks = new List<CheckDataItem>();
            foreach (CompanyItem c in companies)
            {
                foreach (CheckDataItem d in Fetch<CheckDataItem>(service, "DateAndTime", new FilterDescriptor { Column = "CompanyId", Operator = FilterOperator.EqualTo, Value = c.Id.ToString() }))
                {
                    Console.WriteLine("check data {0} {1} {2:yyyy-MM-dd}: {3} ({4})", d.Id, d.CompanyName, d.Time, d.Status.Status, d.Status.Tooltip);
                    checks.Add(d);
                }
            }
            foreach (UserItem u in Fetch<UserItem>(service, "User", null))
            {
                Console.WriteLine("user {0} on {1} in {2}, online {3}", u.UserName, u.Client, u.CompanyName, u.TimeOnline);
            }

            Console.WriteLine("== Overview");
            PrintOverview(service);

            Console.WriteLine("== Backup selection");
            foreach (CompanyItem c in companies)
            {
                c.IsSelected = !c.IsSelected;
            }
            Console.WriteLine("set: {0}", service.SetBackupEnabled(companies));
            PrintOverview(service);

            Console.WriteLine("== Delete and total size");
            foreach (BackupItem b in backups.Take(1))
            {
                Console.WriteLine("delete backup {0}: {1}", b.Id, service.DeleteObjects<BackupItem>(new[] { b.Id }, true));
            }
            foreach (CheckDataItem d in checks.Take(1))
            {
                Console.WriteLine("delete check data {0}: {1}", d.Id, service.DeleteObjects<CheckDataItem>(new[] { d.Id }, true));
            }
            Console.WriteLine("backups left {0}, check data left {1}", service.GetFetchCount<BackupItem>(), service.GetFetchCount<CheckDataItem>());
            ManualResetEvent sized = new ManualResetEvent(false);
            service.GetTotalBackupSize(size =>
            {
                Console.WriteLine("total backup size: {0} bytes", size);
                sized.Set();
            });
            sized.WaitOne();
            Console.WriteLine("delete backup 999: {0}, connected {1}", service.DeleteObjects<BackupItem>(new uint[] { 999 }, true), service.IsConnected);
            service.Connect(host);

            Console.WriteLine("== Data service control");
            AccountsAdminControlService control = new AccountsAdminControlService();
            control.SetSelectedServer(host);
            Console.WriteLine("connect: {0}, version {1}", control.Connect(host, 22, "Backup Manager"), control.GetServiceVersion());
            control.SetControlServiceConnected(true);
            ServiceStatusEnum status;
            control.GetServerStatus(host, out status);
            control.SetServiceStatus((int)status);
            Console.WriteLine("server {0}: {1}, connected {2}, status {3}", control.GetSelectedServer(), status, control.IsControlServiceConnected(), control.GetServiceStatus());
            IEnumerable<UserItem> users;
            Console.WriteLine("users: {0}", control.GetConnectedUsers(host, out users));
            foreach (UserItem u in users)
            {
                Console.WriteLine("  {0} on {1} since {2:HH:mm}, {3}", u.UserName, u.Client, u.LoginTime, u.CompanyName);
            }
            Console.WriteLine("shutdown: {0}", control.Shutdown(host));
            control.GetServerStatus(host, out status);
            Console.WriteLine("status {0}, data service connected {1}, reconnect {2}", status, service.IsConnected, service.Connect(host));
            Console.WriteLine("start: {0}", control.Start(host));
            control.GetServerStatus(host, out status);
            Console.WriteLine("status {0}, reconnect {1}", status, service.Connect(host));
        }

        private static IList<T> Fetch<T>(AdminClientDataService service, string sortColumn, FilterDescriptor filter)
        {
            IItemsProvider<T> provider = service.GetVirtualizationProvider<T>();
            SortDescriptionCollection sort = new SortDescriptionCollection { new SortDescription(sortColumn, ListSortDirection.Descending) };
            FilterDescriptor[] filters = filter == null ? null : new[] { filter };
            List<T> all = new List<T>();
            int overall;
            do
            {
                IList<T> page = provider.FetchRange(all.Count, 2, out overall, sort, filters);
                all.AddRange(page);
                if (page.Count == 0)
                {
                    break;
                }
            }
            while (all.Count < overall);
            Console.WriteLine("{0}: count {1}, fetched {2} in pages of 2 by {3} descending", typeof(T).Name, provider.FetchCount(filters), all.Count, sortColumn);
            return all;
        }

        private static void PrintSettings(Settings s)
        {
            Console.WriteLine("daily {0} at {1}, regular {2} every {3}h from {4}, drive {5} of [{6}], limit {7} GB, keep {8}/{9} days, images {10}",
                s.IsDailyBackupEnabled, s.DailyBackupAt, s.IsRegularBackupEnabled, s.BackupInterval, s.RegularBackupStartingAt,
                s.BackupDrive, string.Join(" ", s.AvailableServerDrives), s.DiskSpaceLimit, s.DeleteBackupsOlderThanDays,
                s.DeleteCheckDataOlderThanDays, s.ImagesEnabled);
        }

        private static void PrintOverview(AdminClientDataService service)
        {
            int overall;
            foreach (CompanyOverviewItem company in service.GetVirtualizationProvider<CompanyOverviewItem>().FetchRange(0, 10, out overall))
            {
                Console.WriteLine("{0}: {1}", company.Title, string.Join(" | ", company.Items.Select(i => i.Status + " " + i.Title + (i.Info == null ? "" : " (" + i.Info + ")"))));
            }
        }
    }
}
