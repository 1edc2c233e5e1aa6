using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using teldaLix;

namespace DataServiceDiagnostics
{
    /// <summary>
    /// Plays a diagnostics tool of the data service: every diagnostic call of AdminClient,
    /// DiscoveryClient and Helpers against the data-service stand-in, each result written out.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            string dataFile = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.txt");
            string work = Path.Combine(Path.GetTempPath(), "sg50-diagnostics");
            string server = Path.Combine(work, "server");
            string dumps = Path.Combine(work, "dumps");
            Directory.CreateDirectory(server);
            Directory.CreateDirectory(dumps);
            // The stand-in's dump folder, given one dump for this run.
            File.WriteAllText(Path.Combine(dumps, "sg50svc-20261201.dmp"), "dump");
            Environment.SetEnvironmentVariable("SG50_DATA_FILE", Path.GetFullPath(dataFile));
            Environment.SetEnvironmentVariable("SG50_SERVER_FOLDER", server);
            Environment.SetEnvironmentVariable("SG50_DUMP_FOLDER", dumps);
            string host = Environment.GetEnvironmentVariable("SG50_DATA_SERVICE_HOST") ?? "localhost";
            StreamWriter output = new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true };

            AdminClient.SetAppType_v22((int)eConnectionType.ConnectionType_NetDiagTool);
            AdminClient client = new AdminClient();
            client.SilenceUi();
            Console.WriteLine("connect: {0}", client.Connect(host, "Diagnostics"));

            Console.WriteLine("== Log settings");
            DataServiceRegSettings reg = new DataServiceRegSettings();
            client.GetDataServiceRegSettings(ref reg);
            reg.m_DataServiceLoggingEnabled = true;
            reg.m_LogVerbose = true;
            reg.m_RequestTimeoutMs = 45000;
            Console.WriteLine("set: {0}", client.SetDataServiceRegSettings(reg));
            DataServiceRegSettings again = new DataServiceRegSettings();
            Console.WriteLine("get: {0}", client.GetDataServiceRegSettings(ref again));
            again.Write(output);

            Console.WriteLine("== Files");
            string local = Path.Combine(work, "notes.txt");
            string back = Path.Combine(work, "notes-back.txt");
            File.WriteAllText(local, "Backup manager notes " + DateTime.Now);
            Console.WriteLine("upload: {0}", client.UploadFile(local, "notes.txt"));
            Console.WriteLine("download: {0}", client.DownloadFile("notes.txt", back));
            Console.WriteLine("same hash: {0}", Helpers.CompareByteArrays(Helpers.HashFile(local), Helpers.HashFile(back)));
            Console.WriteLine("download missing: {0}", client.DownloadFile("missing.txt", back));

            Console.WriteLine("== Server state");
            List<DataServiceConnection> connections = new List<DataServiceConnection>();
            Console.WriteLine("connections: {0}", client.GetDataServiceConnectionList(ref connections));
            connections.ForEach(c => c.Write(output));
            List<CompanyEx> companies = new List<CompanyEx>();
            Console.WriteLine("companies: {0}", client.GetCompanyExList(ref companies));
            companies.ForEach(c => c.Write(output));
            List<FileSession> sessions = new List<FileSession>();
            Console.WriteLine("file sessions: {0}", client.GetFileSessions(ref sessions));
            sessions.ForEach(s => s.Write(output));
            List<ServerThread> threads = new List<ServerThread>();
            Console.WriteLine("threads: {0}, {1} threads", client.GetServerThreadStatus(ref threads), threads.Count);
            threads.Take(2).ToList().ForEach(t => t.Write(output));
            List<MemUsage> memory = new List<MemUsage>();
            Console.WriteLine("memory: {0}", client.QueryMemoryUsage(ref memory));
            memory.ForEach(m => m.Write(output));
            List<ServiceCallStat> stats = new List<ServiceCallStat>();
            Console.WriteLine("call stats: {0}", client.QueryServiceCallStats(ref stats));
            foreach (ServiceCallStat stat in stats.Where(s => s.m_CallCount > 0))
            {
                Console.WriteLine("  {0}: {1}", client.GetServiceCallName(stat.m_RequestType), stat.m_CallCount);
            }
            Console.WriteLine("info: {0}", client.GetServiceInfo());
            List<string> dumpFiles = new List<string>();
            Console.WriteLine("dump files: {0}: {1}", client.QueryDumpFiles(ref dumpFiles), string.Join(", ", dumpFiles));

            Console.WriteLine("== Sign-in");
            Console.WriteLine("MANAGER/letmein: {0}", client.Authenticate(AuthScheme.AuthScheme_ManagerUserRequired, "MANAGER", "letmein", ""));
            Console.WriteLine("MANAGER/guess: {0}", client.Authenticate(AuthScheme.AuthScheme_ManagerUserRequired, "MANAGER", "guess", ""));

            Console.WriteLine("== Notifications");
            uint observer = 0;
            AdminClient.BackupRestoreNotificationDelegate onBackup = (path, n) => Console.WriteLine("  {0} {1}", n, path);
            Console.WriteLine("register: {0}, observer {1}", client.RegisterBackupRestoreNotifications(onBackup, ref observer), observer);
            Console.WriteLine("unregister: {0}", client.UnregisterBackupRestoreNotifications(observer));
            Console.WriteLine("debug events from {0}: {1}, from elsewhere: {2}", host, client.RegisterForDebugEvents(host), client.RegisterForDebugEvents("elsewhere"));
            AdminClient.DebugEventConnectionLostDelegate onLost = h => Console.WriteLine("  lost {0}", h);
            client.RegisterDebugEventCallback((h, e) => Console.WriteLine("  {0} {1}", h, e.m_Description), onLost);
            Console.WriteLine("debug event callback registered");

            Console.WriteLine("== Discovery");
            DiscoveryClient.DiscoveryMessageDelegate onAnnounce = (ip, type, param, startup, flags, version, connectedTo, hosted, upMins, machine) =>
                Console.WriteLine("  {0} {1} {2} v{3}, {4} companies, up {5} min, {6}", ip, (UdpMessage)type, (UdpClass)param, version, hosted, upMins, machine);
            DiscoveryClient discovery = new DiscoveryClient(onAnnounce);
            ControlClient control = new ControlClient();
            control.Connect(host, 22, "Diagnostics");
            control.SelectControlConnectionActive();
            Console.WriteLine("start while registered: {0}", control.StartDataService(host));
            discovery.Unregister();
            Console.WriteLine("start after unregister: {0}", control.StartDataService(host));

            Console.WriteLine("== Small calls");
            Console.WriteLine("flush dns: {0}", AdminClient.FlushDns_v22());
            Console.WriteLine(string.Join(" ", Enum.GetValues(typeof(eDebugHookType)).Cast<eDebugHookType>().Select(AdminClient.DebugHookTypeToString)));
            client.Disconnect();
            GC.KeepAlive(onBackup);
            GC.KeepAlive(onLost);
            GC.KeepAlive(onAnnounce);
        }
    }
}
