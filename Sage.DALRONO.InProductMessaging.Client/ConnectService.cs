using System.Runtime.InteropServices;
using Sage.DALRONO.InProductMessaging.Core.Interfaces;

namespace Sage.DALRONO.InProductMessaging.Client
{
    /// <summary>
    /// The Live Link service that the accounts program creates through COM.
    /// </summary>
    [ComVisible(true)]
    [Guid("3B6D1C52-8F0E-4A7B-9C21-5E4D7A9B0F16")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ConnectService : IConnectService
    {
        private ConnectFrm _form;

        public void Init(string path, string username, IInProductMessagingInterop filter)
        {
            LiveObjectClient.Instance.Init(path, username, filter);
        }

        public int GetMessageCount()
        {
            int messageCount;
            int unreadCount;
            LiveObjectClient.Instance.GetCounts(out messageCount, out unreadCount);
            return messageCount;
        }

        public void UpdateMessageCounts()
        {
            int messageCount;
            int unreadCount;
            LiveObjectClient.Instance.GetCounts(out messageCount, out unreadCount);
            if (LiveObjectClient.Instance.Parameters != null)
            {
                LiveObjectClient.Instance.Parameters.MessagesUpdated(unreadCount, messageCount);
            }
        }

        public void ShowConnectForm()
        {
            using (_form = new ConnectFrm(LiveObjectClient.Instance))
            {
                _form.ShowDialog();
            }
            _form = null;
            UpdateMessageCounts();
        }

        public void RefreshForm()
        {
            if (_form != null)
            {
                _form.ShowMessageList();
            }
        }

        public void DownloadFeed(string url)
        {
            LiveObjectClient.Instance.DownloadFeed(url);
        }

        public void SaveConfigurationValue(string key, string value)
        {
            LiveObjectClient.Instance.SaveConfigurationValue(key, value);
        }
    }
}
