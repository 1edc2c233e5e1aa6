using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Sage.DALRONO.InProductMessaging.Core.Objects;

namespace Sage.DALRONO.InProductMessaging.Client.Controls
{
    /// <summary>
    /// The Live Link message list: the current messages in a folder a message type, unread ones in bold.
    /// </summary>
    public class MessageListCtrl : UserControl
    {
        public delegate void OnMessageClicked(LiveObjectList f, int index);
        public event OnMessageClicked MessageClicked;

        public delegate void OnCloseClicked();
        public event OnCloseClicked CloseClicked;

        public Label lblCallWaitTimeMessage = new Label();

        private readonly LiveObjectClient _client;
        private readonly TreeView _folders = new TreeView();
        private readonly ImageList _images = new ImageList();

        public MessageListCtrl(LiveObjectClient client)
        {
            _client = client;
            lblCallWaitTimeMessage.Dock = DockStyle.Top;
            lblCallWaitTimeMessage.Height = 24;
            _folders.Dock = DockStyle.Fill;
            _folders.ImageList = _images;
            _folders.NodeMouseClick += new TreeNodeMouseClickEventHandler(_folders_NodeMouseClick);
            Button close = new Button { Text = "Close", Dock = DockStyle.Right };
            close.Click += (sender, e) => CloseClicked?.Invoke();
            Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 28 };
            buttons.Controls.Add(close);
            Controls.Add(_folders);
            Controls.Add(buttons);
            Controls.Add(lblCallWaitTimeMessage);
        }

        /// <summary>
        /// Set when a message's read or deleted state changed and the client has not saved it yet.
        /// </summary>
        public bool DataHasChanged { get; set; }

        /// <summary>
        /// Shows the current messages, after saving any change through the client.
        /// </summary>
        public void LoadMessageFolders()
        {
            SaveChanges();
            List<LiveObject> current = _client.CurrentObjects.Where(lo => !lo.Deleted).ToList();
            _folders.BeginUpdate();
            _folders.Nodes.Clear();
            foreach (MessageType type in Enum.GetValues(typeof(MessageType)))
            {
                LiveObjectList folder = new LiveObjectList();
                current.Where(lo => lo.Type == type).ToList().ForEach(folder.Add);
                if (folder.Count == 0)
                {
                    continue;
                }
                folder.Sort();
                TreeNode folderNode = _folders.Nodes.Add(string.Format("{0} ({1} unread)",
                    MessageTypeMap.GetDescription(type), folder.Objects.Count(lo => !lo.Read)));
                folderNode.Tag = folder;
                for (int i = 0; i < folder.Count; i++)
                {
                    TreeNode node = folderNode.Nodes.Add(folder[i].Subject);
                    node.Tag = i;
                    node.NodeFont = new Font(_folders.Font, folder[i].Read ? FontStyle.Regular : FontStyle.Bold);
                    string key = type + (folder[i].Read ? "_read" : string.Empty);
                    Image image = MessageDefines.GetImageForMessageType(type, folder[i].Read);
                    if (image != null && !_images.Images.ContainsKey(key))
                    {
                        _images.Images.Add(key, image);
                    }
                    node.ImageKey = node.SelectedImageKey = key;
                }
                folderNode.Expand();
            }
            _folders.EndUpdate();
        }

        /// <summary>
        /// Saves any change when the window closes.
        /// </summary>
        public void FormClosing()
        {
            SaveChanges();
        }

        private void SaveChanges()
        {
            if (DataHasChanged)
            {
                _client.UpdateCache();
                DataHasChanged = false;
            }
        }

        private void _folders_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Node.Parent != null && MessageClicked != null)
            {
                MessageClicked((LiveObjectList)e.Node.Parent.Tag, (int)e.Node.Tag);
            }
        }
    }
}
