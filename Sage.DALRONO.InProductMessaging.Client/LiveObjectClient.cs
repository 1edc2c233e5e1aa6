using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Sage.DALRONO.InProductMessaging.Core;
using Sage.DALRONO.InProductMessaging.Core.Interfaces;
using Sage.DALRONO.InProductMessaging.Core.Objects;

namespace Sage.DALRONO.InProductMessaging.Client
{
    /// <summary>
    /// The Live Link client of the process: the user's message repository file under the Init path,
    /// the host's parameters, and the configuration values kept in a settings file beside it.
    /// </summary>
    public class LiveObjectClient
    {
        private const string SettingsFileName = "LiveLink.config";

        private static readonly LiveObjectClient _instance = new LiveObjectClient();

        private readonly Dictionary<string, string> _settings = new Dictionary<string, string>();
        private string _settingsFile;

        private LiveObjectClient()
        {
            Repository = new LiveObjectRepository(null);
        }

        public static LiveObjectClient Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The host's parameters, against which the messages' filters are matched.
        /// </summary>
        public IInProductMessagingInterop Parameters { get; set; }

        public LiveObjectRepository Repository { get; private set; }

        /// <summary>
        /// The messages the user is to see: valid for the parameters, less the opted-out types.
        /// </summary>
        public IEnumerable<LiveObject> CurrentObjects
        {
            get
            {
                Repository.Parameters = Parameters;
                Repository.IgnoreMessageTypes = GetGlobalConfigValue(MessageDefines.OptOutSetting);
                return Repository.ValidLiveObjects.ToList();
            }
        }

        /// <summary>
        /// Opens the user's repository under the path and the settings beside it.
        /// </summary>
        public void Init(string path, string username, IInProductMessagingInterop parameters)
        {
            Directory.CreateDirectory(path);
            Parameters = parameters;
            _settingsFile = Path.Combine(path, SettingsFileName);
            _settings.Clear();
            if (File.Exists(_settingsFile))
            {
                foreach (string line in File.ReadAllLines(_settingsFile))
                {
                    int equals = line.IndexOf('=');
                    if (equals > 0)
                    {
                        _settings[line.Substring(0, equals)] = line.Substring(equals + 1);
                    }
                }
            }
            string repositoryFile = Path.Combine(path, "LiveLink_" + username + ".xml");
            Repository = new LiveObjectRepository(repositoryFile);
            if (File.Exists(repositoryFile))
            {
                Repository.Load();
            }
        }

        /// <summary>
        /// Fetches the feed (a file or http URL), merges it with the signature check in force, and saves.
        /// </summary>
        public void DownloadFeed(string url)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    Repository.LoadXMLFeedString(client.DownloadString(url));
                }
                UpdateCache();
            }
            catch (Exception ex)
            {
                Logging.Log("Feed download from {0} failed: {1}", url, ex.Message);
            }
        }

        /// <summary>
        /// Saves the repository, so that its read and deleted changes last.
        /// </summary>
        public void UpdateCache()
        {
            Repository.Save();
        }

        public void GetCounts(out int messageCount, out int unreadCount)
        {
            Repository.Parameters = Parameters;
            Repository.IgnoreMessageTypes = GetGlobalConfigValue(MessageDefines.OptOutSetting);
            Repository.GetCounts(out messageCount, out unreadCount);
        }

        public string GetGlobalConfigValue(string key)
        {
            string value;
            return _settings.TryGetValue(key, out value) ? value : string.Empty;
        }

        public void SaveConfigurationValue(string key, string value)
        {
            _settings[key] = value ?? string.Empty;
            File.WriteAllLines(_settingsFile, _settings.Select(s => s.Key + "=" + s.Value));
        }
    }
}
