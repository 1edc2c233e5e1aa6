using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using teldaLix;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// A diagnostics caller of the data service, through AdminClient over the stand-in.
    /// </summary>
    public class DataServiceDiagnosticsTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly AdminClient _client = new AdminClient();

        public DataServiceDiagnosticsTests()
        {
            Directory.CreateDirectory(Path.Combine(_folder, "server"));
            Directory.CreateDirectory(Path.Combine(_folder, "dumps"));
            File.WriteAllText(Path.Combine(_folder, "data.txt"), BackupManagerTests.Data);
            Environment.SetEnvironmentVariable("SG50_DATA_FILE", Path.Combine(_folder, "data.txt"));
            Environment.SetEnvironmentVariable("SG50_SERVER_FOLDER", Path.Combine(_folder, "server"));
            Environment.SetEnvironmentVariable("SG50_DUMP_FOLDER", Path.Combine(_folder, "dumps"));
            Assert.Equal(ServiceCallResult.Success, _client.Connect("localhost", "Diagnostics"));
        }

        public void Dispose()
        {
            _client.Disconnect();
            Directory.Delete(_folder, true);
        }

        private static string Written(Action<StreamWriter> write)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                StreamWriter writer = new StreamWriter(stream);
                write(writer);
                writer.Flush();
                return System.Text.Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// Whether a callback that only the native side was handed (on a thread that has ended) outlives a collection.
        /// </summary>
        private static bool KeptAlive(Func<Delegate> register)
        {
            WeakReference registered = null;
            Thread thread = new Thread(() => registered = new WeakReference(register()));
            thread.Start();
            thread.Join();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            return registered.IsAlive;
        }

        [Fact]
        public void LogSettingsComeBackAsSet()
        {
            DataServiceRegSettings settings = new DataServiceRegSettings { m_LogVerbose = true, m_RequestTimeoutMs = 45000, m_RetainSnapshots = true };
            Assert.Equal(ServiceCallResult.Success, _client.SetDataServiceRegSettings(settings));
            DataServiceRegSettings again = new DataServiceRegSettings();
            Assert.Equal(ServiceCallResult.Success, _client.GetDataServiceRegSettings(ref again));
            Assert.Equal(settings, again);
            string text = Written(again.Write);
            Assert.Contains("LogVerbose True", text);
            Assert.Contains("RequestTimeoutMs 45000", text);
            Assert.Contains("LogErrors False", text);
        }

        [Fact]
        public void FilesCopyThroughTheServerFolder()
        {
            string local = Path.Combine(_folder, "local.txt");
            string back = Path.Combine(_folder, "back.txt");
            File.WriteAllText(local, "ledger");
            Assert.Equal(ServiceCallResult.Success, _client.UploadFile(local, "up.txt"));
            Assert.Equal("ledger", File.ReadAllText(Path.Combine(_folder, "server", "up.txt")));
            Assert.Equal(ServiceCallResult.Success, _client.DownloadFile("up.txt", back));
            Assert.Equal("ledger", File.ReadAllText(back));
            Assert.Equal(ServiceCallResult.NotFound, _client.DownloadFile("missing.txt", back));
            Assert.Equal(ServiceCallResult.NotFound, _client.UploadFile(Path.Combine(_folder, "missing.txt"), "x.txt"));
        }

        [Fact]
        public void ServerStateIsReportedAndWrittenOut()
        {
            List<DataServiceConnection> connections = new List<DataServiceConnection>();
            AdminClient.SetAppType_v22((int)eConnectionType.ConnectionType_NetDiagTool);
            Assert.Equal(ServiceCallResult.Success, _client.GetDataServiceConnectionList(ref connections));
            DataServiceConnection connection = Assert.Single(connections);
            Assert.Equal("localhost Diagnostics NetDiagTool", connection.m_Ip + " " + connection.m_User + " " + connection.m_Type);
            Assert.Contains("Begin - DataServiceConnection", Written(connection.Write));

            List<CompanyEx> companies = new List<CompanyEx>();
            Assert.Equal(ServiceCallResult.Success, _client.GetCompanyExList(ref companies));
            Assert.Equal(new[] { "1 Acme /data/acme False", "2 Bloom /data/bloom True", "3 Cobalt /data/cobalt False", "4 Gone /data/gone False" },
                companies.Select(c => c.m_Id + " " + c.m_Company + " " + c.m_Path + " " + c.m_fBackupExclusion));
            Assert.Contains("/data/bloom", Written(companies[1].Write));

            List<FileSession> sessions = new List<FileSession>();
            Assert.Equal(ServiceCallResult.Success, _client.GetFileSessions(ref sessions));
            Assert.Equal(new[] { "desk-01 /data/acme", "desk-02 /data/acme", "laptop-7 /data/cobalt" }, sessions.Select(s => s.m_Host + " " + s.m_File));

            List<ServerThread> threads = new List<ServerThread>();
            Assert.Equal(ServiceCallResult.Success, _client.GetServerThreadStatus(ref threads));
            Assert.True(threads.Count > 1);
            Assert.All(threads, t => Assert.False(string.IsNullOrEmpty(t.m_Description)));

            List<MemUsage> memory = new List<MemUsage>();
            Assert.Equal(ServiceCallResult.Success, _client.QueryMemoryUsage(ref memory));
            Assert.True(Assert.Single(memory).m_WorkingSetSize > memory[0].m_PrivateUsage);

            List<ServiceCallStat> before = new List<ServiceCallStat>();
            _client.QueryServiceCallStats(ref before);
            long uploads = before.Single(s => _client.GetServiceCallName(s.m_RequestType) == "UploadFile").m_CallCount;
            _client.UploadFile(Path.Combine(_folder, "data.txt"), "data.txt");
            List<ServiceCallStat> after = new List<ServiceCallStat>();
            Assert.Equal(ServiceCallResult.Success, _client.QueryServiceCallStats(ref after));
            Assert.Equal(uploads + 1, after.Single(s => _client.GetServiceCallName(s.m_RequestType) == "UploadFile").m_CallCount);
            Assert.Equal(string.Empty, _client.GetServiceCallName(999));

            Assert.StartsWith("Data service 22.0 on localhost, up ", _client.GetServiceInfo());

            File.WriteAllText(Path.Combine(_folder, "dumps", "a.dmp"), "x");
            List<string> dumps = new List<string>();
            Assert.Equal(ServiceCallResult.Success, _client.QueryDumpFiles(ref dumps));
            Assert.Equal(new[] { "a.dmp" }, dumps);
            File.WriteAllText(Path.Combine(_folder, "dumps", "b.dmp"), "x");
            List<string> more = new List<string>();
            Assert.Equal(ServiceCallResult.Success, _client.QueryDumpFiles(ref more));
            Assert.Equal(new[] { "a.dmp", "b.dmp" }, more.OrderBy(d => d));
            Assert.Equal(new[] { "a.dmp" }, dumps);
        }

        [Fact]
        public void SignInAcceptsOnlyTheDataFileAccount()
        {
            Assert.Equal(ServiceCallResult.Success, _client.Authenticate(AuthScheme.AuthScheme_ManagerUserRequired, "MANAGER", "letmein", ""));
            Assert.Equal(ServiceCallResult.AccessDenied, _client.Authenticate(AuthScheme.AuthScheme_ManagerUserRequired, "MANAGER", "guess", ""));
            Assert.Equal(ServiceCallResult.AccessDenied, _client.Authenticate(AuthScheme.AuthScheme_WinLogonRequired, "ANNA", "letmein", "OFFICE"));
        }

        [Fact]
        public void NotificationRegistrationsAreAccepted()
        {
            uint first = 0;
            uint second = 0;
            AdminClient.BackupRestoreNotificationDelegate onNotification = (path, notification) => { };
            Assert.Equal(ServiceCallResult.Success, _client.RegisterBackupRestoreNotifications(onNotification, ref first));
            Assert.Equal(ServiceCallResult.Success, _client.RegisterBackupRestoreNotifications(onNotification, ref second));
            Assert.NotEqual(first, second);
            Assert.Equal(ServiceCallResult.Success, _client.UnregisterBackupRestoreNotifications(first));
            Assert.Equal(ServiceCallResult.NotFound, _client.UnregisterBackupRestoreNotifications(first));
            _client.UnregisterBackupRestoreNotifications(second);
            uint third = 0;
            Assert.True(KeptAlive(() =>
            {
                int calls = 0;
                AdminClient.BackupRestoreNotificationDelegate once = (path, notification) => calls++;
                _client.RegisterBackupRestoreNotifications(once, ref third);
                return once;
            }));

            Assert.True(_client.RegisterForDebugEvents("localhost"));
            Assert.False(_client.RegisterForDebugEvents("elsewhere"));
            Assert.True(KeptAlive(() =>
            {
                int calls = 0;
                AdminClient.DebugEventConnectionLostDelegate lost = host => calls++;
                _client.RegisterDebugEventCallback((host, e) => { }, lost);
                return lost;
            }));
        }

        [Fact]
        public void DiscoveryAnnouncesOnceAndNotAfterUnregister()
        {
            List<string> announcements = new List<string>();
            DiscoveryClient discovery = null;
            Assert.True(KeptAlive(() =>
            {
                List<string> heard = announcements;
                DiscoveryClient.DiscoveryMessageDelegate onMessage = (ip, type, param, startup, flags, version, connectedTo, hosted, upMins, machine) =>
                    heard.Add(string.Join(" ", ip, (UdpMessage)type, (UdpClass)param, version, hosted, upMins, machine));
                discovery = new DiscoveryClient(onMessage);
                return onMessage;
            }));
            Assert.Equal("127.0.0.1 Udp_Announce Udp_App_DataService 22.0 3 0 " + Environment.MachineName, Assert.Single(announcements));

            ControlClient control = new ControlClient();
            control.Connect("localhost", 22, "test");
            control.SelectControlConnectionActive();
            discovery.Unregister();
            Assert.Equal(ServiceCallResult.Success, control.StartDataService("localhost"));
            Assert.Single(announcements);
        }

        [Fact]
        public void SmallCallsReturnAndHookTypesAreNamed()
        {
            _client.SilenceUi();
            Assert.True(AdminClient.FlushDns_v22());
            foreach (eDebugHookType type in Enum.GetValues(typeof(eDebugHookType)))
            {
                Assert.Equal(type.ToString(), AdminClient.DebugHookTypeToString(type));
            }
        }

        [Fact]
        public void HashFileHashesTheGivenFile()
        {
            string a = Path.Combine(_folder, "a.txt");
            string b = Path.Combine(_folder, "b.txt");
            File.WriteAllText(a, "same");
            File.WriteAllText(b, "same");
            using (MD5 md5 = MD5.Create())
            {
                Assert.Equal(md5.ComputeHash(File.ReadAllBytes(a)), Helpers.HashFile(a));
            }
            Assert.True(Helpers.CompareByteArrays(Helpers.HashFile(a), Helpers.HashFile(b)));
            File.WriteAllText(b, "other");
            Assert.False(Helpers.CompareByteArrays(Helpers.HashFile(a), Helpers.HashFile(b)));
            Assert.False(Helpers.CompareByteArrays(null, Helpers.HashFile(b)));
            Assert.False(Helpers.CompareByteArrays(new byte[1], new byte[2]));
        }
    }
}
