/*
 * Hosts a fixed-size dialog that swaps between a message list control and a single-message view
 * control, and adds a row of contact link buttons to its header. The constructor wires the two
 * child controls' events back into the form, starts the call-wait client when the client
 * parameters hold a serial number, and subscribes to the static UrlAbility events. Call-wait
 * responses fill the status labels on both child controls and rebuild the link buttons, each of
 * which hands its stored link to UrlAbility when clicked. Closing the form stops polling and
 * detaches every handler it attached, including the static ones. A static helper class picks
 * message icons by type and read state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Sage.DALRONO.InProductMessaging.Core;
using Sage.DALRONO.InProductMessaging.Client.Net;
using Sage.DALRONO.InProductMessaging.Client.Properties;
using Sage.DALRONO.InProductMessaging.Core.Objects;


using System.Runtime.InteropServices;
using Sage.Common.Controls;
using Sage.DALRONO.InProductMessaging.Client.Controls;



namespace Sage.DALRONO.InProductMessaging.Client
{
    public class ConnectFrm : ThemedForm
    {
        /// <summary>
        /// Passed unchanged to the native help entry point whenever help is requested on this form.
        /// </summary>
        private const Int32 helpId = 512;
        #region References

        private System.ComponentModel.IContainer components;
        private ToolTip toolTip1;

        private Label lblPhoneNumber;
        private FlowLayoutPanel flpLinks;

        #endregion
        #region Members
        // Controls
        MessageListCtrl _messageListCtrl;
        /// <summary>
        /// Only one of the two child controls is in the form's Controls collection at a time;
        /// ShowMessageList and ShowMessage clear the collection before adding theirs.
        /// </summary>
        MessageViewCtrl _messageViewCtrl;
        /// <summary>
        /// Stays null when no serial number is found, so every use checks it first.
        /// </summary>
        CallWaitTimesClient _callWaitClient;
        LiveObjectClient _client;
        // User Modes
        bool _messageViewOnlyMode;
        #endregion

        /// <summary>
        /// Entry point in a native library, called with the Cdecl convention and an Ansi character
        /// set; it takes the help id as a 32-bit integer.
        /// </summary>
        [DllImport("sg50Application.dll", EntryPoint = "NativeOpenReadMore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern void NativeOpenReadMore([MarshalAs(UnmanagedType.I4)] Int32 dialogId);

        /// <summary>
        /// Needed because Bitmap.GetHicon creates an unmanaged icon handle that Icon.FromHandle
        /// does not take ownership of.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// Disposes only the designer container (which owns the tooltip); the child controls
        /// created in the constructor are not added to it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectFrm));
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.lblPhoneNumber = new System.Windows.Forms.Label();
            this.flpLinks = new System.Windows.Forms.FlowLayoutPanel();
            this.SuspendLayout();
            // 
            // lblPhoneNumber
            // 
            this.lblPhoneNumber.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblPhoneNumber.BackColor = System.Drawing.Color.Transparent;
            this.lblPhoneNumber.Font = new System.Drawing.Font("Tahoma", 14.25F);
            this.lblPhoneNumber.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(96)))), ((int)(((byte)(96)))), ((int)(((byte)(96)))));
            this.lblPhoneNumber.Location = new System.Drawing.Point(410, 38);
            this.lblPhoneNumber.Name = "lblPhoneNumber";
            this.lblPhoneNumber.Size = new System.Drawing.Size(257, 22);
            this.lblPhoneNumber.TabIndex = 2;
            this.lblPhoneNumber.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // flpLinks
            // 
            this.flpLinks.BackColor = System.Drawing.Color.Transparent;
            this.flpLinks.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flpLinks.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.flpLinks.Location = new System.Drawing.Point(420, 3);
            this.flpLinks.Margin = new System.Windows.Forms.Padding(0);
            this.flpLinks.Name = "flpLinks";
            this.flpLinks.Size = new System.Drawing.Size(247, 34);
            this.flpLinks.TabIndex = 4;
            // 
            // ConnectFrm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(669, 476);
            this.Controls.Add(this.lblPhoneNumber);
            this.Controls.Add(this.flpLinks);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "ConnectFrm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Live Link";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ConnectFrm_FormClosing);
            this.Shown += new System.EventHandler(this.ConnectFrm_Shown);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.ConnectFrm_HelpRequested);
            this.ResumeLayout(false);

        }

        public ConnectFrm(LiveObjectClient client)
        {
            InitializeComponent();

            // setting the icon for the generic message wapper
            Bitmap bitmap = Resources.connect_32;
            // The handle is wrapped, cloned into a managed Icon, and then destroyed, so the form's
            // icon stays valid after DestroyIcon while no GDI handle leaks.
            IntPtr Hicon = bitmap.GetHicon();
            using (Icon TransparentIcon = Icon.FromHandle(Hicon))
            {
                this.Icon = (Icon)TransparentIcon.Clone();
            }
            DestroyIcon(Hicon);

            // Must be assigned before InitCallWaitTimes, which reads _client.Parameters for the
            // serial number.
            _client = client;
            InitCallWaitTimes();
            _messageListCtrl = new MessageListCtrl(_client);
            _messageViewCtrl = new MessageViewCtrl(_client);

            _messageListCtrl.MessageClicked += new MessageListCtrl.OnMessageClicked(_messageListCtrl_MessageClicked);
            _messageListCtrl.CloseClicked += new MessageListCtrl.OnCloseClicked(_messageListCtrl_CloseClicked);
            _messageViewCtrl.MessageClose += new MessageViewCtrl.OnMessageClose(_messageViewCtrl_MessageClose);
            // Both controls' close buttons share one handler that closes the whole form.
            _messageViewCtrl.CloseClicked += new MessageViewCtrl.OnCloseClicked(_messageListCtrl_CloseClicked);


            ShowMessageList();

            // UrlAbility events are static, so these subscriptions outlive the form unless
            // removed; ConnectFrm_FormClosing removes them.
            UrlAbility.RequestCallback += new UrlAbility.OnRequestCallback(UrlAbility_RequestCallback);
            UrlAbility.NavigateToMessage += new UrlAbility.OnNavigateToMessage(UrlAbility_NavigateToMessage);
        }

        void _messageListCtrl_CloseClicked()
        {
            this.Close();
        }
        /// <summary>
        /// Shows the callback request dialog only when a call-wait client exists and reports
        /// callback as enabled; otherwise shows the alternative form with no further action.
        /// </summary>
        private void UrlAbility_RequestCallback()
        {
            if (_callWaitClient != null && _callWaitClient.IsCallBackEnabled)
            {
                using (CallbackRequestForm crf = new CallbackRequestForm())
                {
                    string err = string.Empty;
                    if (crf.ShowDialog() == DialogResult.OK)
                    {

                        string serial = string.Empty;
                        if (_client.Parameters != null)
                        {
                            // Read again here rather than kept from InitCallWaitTimes, so an empty
                            // or missing serial is reported as an error instead of sending a
                            // request.
                            serial = _client.Parameters.GetParameter(CallWaitTimesClient.CallWaitDefines.SerialNumber);
                        }

                        if (string.IsNullOrEmpty(serial))
                        {
                            err = "Serial number could not be found";
                        }
                        else if (!_callWaitClient.RequestCallback(crf.txtName.Text, crf.txtNumber.Text))
                        {
                            err = "The Call Back could not be requested at the moment. Please try again later";
                        }

                        // An empty err means either success or a dialog that was cancelled;
                        // nothing is shown in those cases.
                        if (!string.IsNullOrEmpty(err))
                        {
                            ConnectMessage.Show("Error requesting call back", err, null);
                        }
                    }
                }
            }
            else
            {
                using (NoSageCoverCallbackRequestForm norcbrf = new NoSageCoverCallbackRequestForm())
                {
                    norcbrf.ShowDialog();
                }
            }
        }

        /// <summary>
        /// A null response is treated as a failed request; otherwise the server-supplied Status
        /// text is shown as is.
        /// </summary>
        private void _callWaitClient_CallBackRequestResponse(CallBackResponse cbr)
        {
            if (cbr == null)
            {
                ConnectMessage.Show("Error Requesting Call Back", "The Call Back could not be requested at the moment. Please try again later", this);
            }
            else
            {
                ConnectMessage.Show("Call Back Request", cbr.Status, this);
            }
        }

        /// <summary>
        /// Does nothing beyond logging when the client or its parameters are null or the serial is
        /// empty, leaving _callWaitClient null.
        /// </summary>
        private void InitCallWaitTimes()
        {
            Logging.Log("Initialising Call Wait Times");
            string serial = String.Empty;
            if (_client != null && _client.Parameters != null)
            {
                serial = _client.Parameters.GetParameter(CallWaitTimesClient.CallWaitDefines.SerialNumber);
                if (!String.IsNullOrEmpty(serial))
                {
                    _callWaitClient = new CallWaitTimesClient(serial);

                    _callWaitClient.CallWaitUpdated += new CallWaitTimesClient.OnCallWaitResponse(_callWaitClient_CallWaitUpdated);
                    _callWaitClient.CallBackRequestResponse += new CallWaitTimesClient.OnCallBackRequestResponse(_callWaitClient_CallBackRequestResponse);

                    // The handlers are attached before the first request so that a response
                    // arriving immediately is not missed.
                    _callWaitClient.RequestCallWaitTimesInfo();
                }
                else
                {
                    Logging.Log("No Serial found for Call Wait Times");
                }
            }
            Logging.Log("End of Initialising Call Wait Times");
        }

        private void HideCallWaitTimes()
        {
            Logging.Log("Hiding Call Wait Times");
            lblPhoneNumber.Visible = false;
            _messageListCtrl.lblCallWaitTimeMessage.Visible = false;
            _messageViewCtrl.lblCallWaitTimeMessage.Visible = false;
            // The link buttons are cleared without detaching their Click handlers; they are no
            // longer in flpLinks, so FormClosing will not reach them.
            flpLinks.Controls.Clear();
            flpLinks.Visible = false;
        }

        private void _callWaitClient_CallWaitUpdated(CallWaitResponse cwr)
        {
            if (cwr == null)
            {
                HideCallWaitTimes();
            }
            else
            {
                // The phone number text is stored even though the label is kept hidden.
                this.lblPhoneNumber.Text = cwr.TelephoneNumber;
                this.lblPhoneNumber.Visible = false;

                HandleStatusString(cwr.Status);

                this._messageListCtrl.lblCallWaitTimeMessage.Visible = false;
                this._messageViewCtrl.lblCallWaitTimeMessage.Visible = false;

                // Called directly here, but ConfigureLinks re-invokes itself on the UI thread when
                // needed.
                ConfigureLinks(cwr);
            }
        }

        /// <summary>
        /// A two-character prefix selects alignment and is stripped: "\cBusy" shows "Busy" centred,
        /// "\lBusy" shows "Busy" left-aligned, and text without a prefix is shown whole,
        /// right-aligned; empty or null clears both labels without changing alignment.
        /// </summary>
        protected void HandleStatusString(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                if (str.StartsWith("\\c"))
                {
                    this._messageListCtrl.lblCallWaitTimeMessage.Text = str.Substring(2);
                    this._messageViewCtrl.lblCallWaitTimeMessage.Text = str.Substring(2);
                    this._messageListCtrl.lblCallWaitTimeMessage.TextAlign = ContentAlignment.MiddleCenter;
                    this._messageViewCtrl.lblCallWaitTimeMessage.TextAlign = ContentAlignment.MiddleCenter;
                }
                else if (str.StartsWith("\\l"))
                {
                    this._messageListCtrl.lblCallWaitTimeMessage.Text = str.Substring(2);
                    this._messageListCtrl.lblCallWaitTimeMessage.TextAlign = ContentAlignment.MiddleLeft;
                    this._messageViewCtrl.lblCallWaitTimeMessage.Text = str.Substring(2);
                    this._messageViewCtrl.lblCallWaitTimeMessage.TextAlign = ContentAlignment.MiddleLeft;
                }
                else
                {
                    this._messageListCtrl.lblCallWaitTimeMessage.Text = str;
                    this._messageListCtrl.lblCallWaitTimeMessage.TextAlign = ContentAlignment.MiddleRight;
                    this._messageViewCtrl.lblCallWaitTimeMessage.Text = str;
                    this._messageViewCtrl.lblCallWaitTimeMessage.TextAlign = ContentAlignment.MiddleRight;
                }
            }
            else
            {
                this._messageListCtrl.lblCallWaitTimeMessage.Text = string.Empty;
                this._messageViewCtrl.lblCallWaitTimeMessage.Text = string.Empty;
            }
        }

        /// <summary>
        /// Looks up the message by ID in the client's current objects and opens it alone in a
        /// one-item list at index 0; an unknown ID does nothing.
        /// </summary>
        private void UrlAbility_NavigateToMessage(Guid g)
        {
            foreach (LiveObject lo in _client.CurrentObjects)
            {
                if (lo.ID == g)
                {
                    LiveObjectList msgList = new LiveObjectList();
                    msgList.Add(lo);
                    ShowMessage(msgList, 0);
                    break;
                }
            }
        }

        /// <summary>
        /// Escape returns from a message view to the list and is always reported as handled, so it
        /// never reaches the base form's key handling.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Escape)
            {
                // The list control's parent is this form only while the list is the shown view.
                if (_messageListCtrl.Parent != this)
                {
                    this.ShowMessageList();
                }
                return (true);
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Refreshes the client cache before rebuilding the list so the list reflects the opt-out
        /// change.
        /// </summary>
        void _optOutControl_Close()
        {
            _client.UpdateCache();
            this.ShowMessageList();
        }

        private void _messageViewCtrl_MessageClose()
        {
            if (_messageViewOnlyMode == true)
            {
                Close();
            }
            else
            {
                this.ShowMessageList();
            }
        }

        public void ShowMessageList()
        {
            // Loaded once unconditionally, then again after the dirty flag is passed from the view
            // to the list, so edits made while viewing a message show up in the list.
            _messageListCtrl.LoadMessageFolders();
            if (_messageViewCtrl.DataHasChanged == true)
            {
                _messageListCtrl.DataHasChanged = true;
                _messageViewCtrl.DataHasChanged = false;
                _messageListCtrl.LoadMessageFolders();
            }
            this.Controls.Clear();
            this.Controls.Add(_messageListCtrl);
            _messageListCtrl.Dock = DockStyle.Fill;
        }

        public void ShowMessageViewOnly(LiveObjectList f, int index)
        {
            _messageViewOnlyMode = true;
            this.ShowMessage(f, index);
            // Opens modally, so this call returns only after the form closes; the mode flag makes
            // closing the message also close the form.
            this.ShowDialog();
        }

        private void ShowMessage(LiveObjectList f, int index)
        {
            this.Controls.Clear();
            this.Controls.Add(_messageViewCtrl);
            // Reset before loading so that only changes made during this viewing mark the list for
            // reload.
            _messageViewCtrl.DataHasChanged = false;
            _messageViewCtrl.Load(f, index);
            _messageViewCtrl.Dock = DockStyle.Fill;
        }

        private void _messageListCtrl_MessageClicked(LiveObjectList f, int index)
        {
            this.ShowMessage(f, index);
        }

        /// <summary>
        /// Undoes every subscription the form made: stops polling, lets the list control clean up,
        /// detaches button Click handlers, and removes the static UrlAbility handlers.
        /// </summary>
        private void ConnectFrm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_callWaitClient != null)
            {
                _callWaitClient.StopCallWaitTimesPolling();
            }
            _messageListCtrl.FormClosing();
            foreach (ModernButton x in flpLinks.Controls)
            {
                if (x != null)
                {
                    // A newly constructed delegate equals the attached one because both target the
                    // same method on the same instance, so this removal works.
                    x.Click -= new EventHandler(mb_Click);
                }
            }
            flpLinks.Controls.Clear();
            UrlAbility.RequestCallback -= new UrlAbility.OnRequestCallback(UrlAbility_RequestCallback);
            UrlAbility.NavigateToMessage -= new UrlAbility.OnNavigateToMessage(UrlAbility_NavigateToMessage);
        }

        private void ConnectFrm_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            ConnectFrm.NativeOpenReadMore(ConnectFrm.helpId);
        }

        public delegate void ConfigureLinksDelegate(CallWaitResponse cwr);

        /// <summary>
        /// Rebuilds the link buttons from a call-wait response; a null response leaves the panel
        /// empty.
        /// </summary>
        public void ConfigureLinks(CallWaitResponse cwr)
        {
            if (this.InvokeRequired)
            {
                // Re-enters itself on the UI thread with the same argument, because the response
                // may arrive on a worker thread.
                this.Invoke(new ConfigureLinksDelegate(this.ConfigureLinks), new object[] { cwr });
                return;
            }
            try
            {
                flpLinks.SuspendLayout();
                flpLinks.Controls.Clear();
                if (cwr != null)
                {
                    // call back
                    if (cwr.CallBackAllowed)
                    {
                        // Unlike the other buttons, this one's link is a fixed string rather than
                        // a URL from the response.
                        flpLinks.Controls.Add(MakeButton("Request a call back", Resources.phone_32, "sage:callbackrequest"));
                    }
                    // web chat
                    if (!string.IsNullOrEmpty(cwr.WebChatUrl))
                    {
                        flpLinks.Controls.Add(MakeButton("Start a web chat", Resources.ntwrk_32, cwr.WebChatUrl));
                    }
                    // community
                    if (!string.IsNullOrEmpty(cwr.CommunityUrl))
                    {
                        flpLinks.Controls.Add(MakeButton("Community groups", Resources.group_32, cwr.CommunityUrl));
                    }

                    // support portal
                    if (!string.IsNullOrEmpty(cwr.OnlineHelpUrl))
                    {
                        flpLinks.Controls.Add(MakeButton("View online help", Resources.web_32, cwr.OnlineHelpUrl));
                    }
                }
                // Reverses the child order: each pass moves the current last control to position
                // j, so [A,B,C] becomes [C,A,B], then [C,B,A].
                int i = flpLinks.Controls.Count;
                for (int j = 0; j < i; j++)
                {
                    flpLinks.Controls.SetChildIndex(flpLinks.Controls[i - 1], j);
                }
            }
            catch (Exception e)
            {
                // Any failure while building leaves the panel empty rather than partly filled.
                Logging.Log(e.ToString());
                flpLinks.Controls.Clear();
            }
            finally
            {
                flpLinks.ResumeLayout();
                flpLinks.Visible = false;
            }
        }

        /// <summary>
        /// Stores the link in Tag, where mb_Click reads it back; the tooltip carries the caption,
        /// since the 32x32 button shows only the image.
        /// </summary>
        protected ModernButton MakeButton(string txt, Image i, string link)
        {
            ModernButton mb = new ModernButton();
            mb.Tag = link;
            mb.Image = i;
            mb.Transparency = Color.White;
            // create the tool tips
            toolTip1.SetToolTip(mb, txt);
            mb.Click += new EventHandler(mb_Click);
            mb.Width = 32;
            mb.Height = 32;
            return mb;
        }

        void mb_Click(object sender, EventArgs e)
        {
            // Assumes the sender is a ModernButton whose Tag is non-null, which holds for buttons
            // made by MakeButton.
            string link = (sender as ModernButton).Tag.ToString();
            UrlAbility urlAbility = new UrlAbility();
            urlAbility.ActionURL(link);
        }

        private void ConnectFrm_Shown(object sender, EventArgs e)
        {
        }
    }

    // Client Specifics from Messaging.Core
    // #UI miscello constants.
    public static class MessageDefines
    {
        public const string OptOutSetting = "LiveLinkOptOut";

        /// <summary>
        /// Returns the washed-out image for a read message and the normal one for an unread
        /// message; types other than the three handled return null.
        /// </summary>
        public static Image GetImageForMessageType(MessageType type, bool read)
        {
            switch (type)
            {
                case MessageType.ALERT:
                    if (read == true)
                    {
                        return Resources.Alert_washed;
                    }
                    else
                    {
                        return Resources.Alert;
                    }
                case MessageType.SUPPORTNEWS:
                    if (read == true)
                    {
                        return Resources.support_washed;
                    }
                    else
                    {
                        return Resources.support;
                    }
                case MessageType.SAGENEWS:
                    if (read == true)
                    {
                        return Resources.News_washed;
                    }
                    else
                    {
                        return Resources.News;
                    }
                default:
                    return null;
            }
        }
    }
}
