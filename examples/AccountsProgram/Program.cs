using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using CallWaitService;
using Sage.DALRONO.InProductMessaging.Client;
using Sage.DALRONO.InProductMessaging.Core.Interfaces;

namespace AccountsProgram
{
    /// <summary>
    /// Plays the accounts program: answers Live Link's parameters from params.txt, prints the counts
    /// it is given, and drives IConnectService with the call-wait-times stand-in running.
    /// </summary>
    internal static class Program
    {
        private class Host : IInProductMessagingInterop
        {
            private readonly Dictionary<string, string> _parameters = new Dictionary<string, string>();

            public Host(string file)
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    int equals = line.IndexOf('=');
                    if (equals > 0)
                    {
                        _parameters[line.Substring(0, equals)] = line.Substring(equals + 1);
                    }
                }
            }

            public string GetParameter(string parameterName)
            {
                string value;
                return _parameters.TryGetValue(parameterName, out value) ? value : string.Empty;
            }

            public void MessagesUpdated(int unreadCount, int totalCount)
            {
                Console.WriteLine("messages: {0} unread of {1}", unreadCount, totalCount);
            }

            public void ManualUpdate()
            {
            }

            public void ForceUpdate()
            {
            }
        }

        /// <summary>
        /// Arguments: [data folder] [opted-out message types, comma separated]
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            string here = AppDomain.CurrentDomain.BaseDirectory;
            string data = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "LiveLink");
            string feed = Path.Combine(here, "feed.xml");
            using (CallWaitServer server = new CallWaitServer(Path.Combine(here, "callwait.txt")))
            {
                IConnectService service = new ConnectService();
                service.Init(data, Environment.UserName, new Host(Path.Combine(here, "params.txt")));
                service.SaveConfigurationValue("CallWaitURL", server.Url);
                service.SaveConfigurationValue(MessageDefines.OptOutSetting, args.Length > 1 ? args[1] : string.Empty);

                service.DownloadFeed(feed);
                Console.WriteLine("after the feed download (signature check in force): {0} messages", service.GetMessageCount());

                // This feed carries no product signature: its messages go in behind the check, through the repository's own API.
                LiveObjectClient.Instance.Repository.LoadXMLFeedString(File.ReadAllText(feed), true);
                LiveObjectClient.Instance.UpdateCache();
                Console.WriteLine("behind the check: {0} messages", service.GetMessageCount());
                service.UpdateMessageCounts();

                service.ShowConnectForm();
            }
        }
    }
}
