using System;
using System.Drawing;
using System.Windows.Forms;
using Sage.DALRONO.InProductMessaging.Core.Objects;

namespace Sage.DALRONO.InProductMessaging.Client.Controls
{
    /// <summary>
    /// One Live Link message: its subject and HTML body. Showing it marks it read.
    /// </summary>
    public class MessageViewCtrl : UserControl
    {
        public delegate void OnMessageClose();
        public event OnMessageClose MessageClose;

        public delegate void OnCloseClicked();
        public event OnCloseClicked CloseClicked;

        public Label lblCallWaitTimeMessage = new Label();

        private readonly LiveObjectClient _client;
        private readonly Label _subject = new Label();
        private readonly HtmlLabel _body = new HtmlLabel();
        private LiveObject _message;

        public MessageViewCtrl(LiveObjectClient client)
        {
            _client = client;
            lblCallWaitTimeMessage.Dock = DockStyle.Top;
            lblCallWaitTimeMessage.Height = 24;
            _subject.Dock = DockStyle.Top;
            _subject.Height = 30;
            _subject.Font = new Font(Font.FontFamily, 12, FontStyle.Bold);
            _body.Dock = DockStyle.Fill;
            Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 28 };
            buttons.Controls.Add(MakeButton("Delete", (sender, e) =>
            {
                _message.Deleted = true;
                DataHasChanged = true;
                MessageClose?.Invoke();
            }));
            buttons.Controls.Add(MakeButton("Close", (sender, e) => MessageClose?.Invoke()));
            buttons.Controls.Add(MakeButton("Close Live Link", (sender, e) => CloseClicked?.Invoke()));
            Controls.Add(_body);
            Controls.Add(buttons);
            Controls.Add(_subject);
            Controls.Add(lblCallWaitTimeMessage);
        }

        /// <summary>
        /// Set when the message's read or deleted state changed; the list saves it through the client,
        /// or the view itself when the window closes while it is shown.
        /// </summary>
        public bool DataHasChanged { get; set; }

        /// <summary>
        /// Shows the message at index of f and marks it read.
        /// </summary>
        public new void Load(LiveObjectList f, int index)
        {
            _message = f[index];
            _subject.Text = _message.Subject;
            _body.DocumentText = _message.HTML ?? string.Empty;
            if (!_message.Read)
            {
                _message.Read = true;
                DataHasChanged = true;
            }
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            Form form = FindForm();
            if (form != null)
            {
                form.FormClosing -= Form_FormClosing;
                form.FormClosing += Form_FormClosing;
            }
        }

        private void Form_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DataHasChanged)
            {
                _client.UpdateCache();
                DataHasChanged = false;
            }
        }

        private static Button MakeButton(string text, System.EventHandler click)
        {
            Button button = new Button { Text = text, Dock = DockStyle.Right, AutoSize = true };
            button.Click += click;
            return button;
        }
    }
}
