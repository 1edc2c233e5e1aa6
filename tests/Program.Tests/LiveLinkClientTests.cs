using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using CallWaitService;
using Sage.DALRONO.InProductMessaging.Client;
using Sage.DALRONO.InProductMessaging.Client.AttributeDefinitions;
using Sage.DALRONO.InProductMessaging.Client.Controls;
using Sage.DALRONO.InProductMessaging.Client.Net;
using Sage.DALRONO.InProductMessaging.Core.Objects;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The accounts program's side of Live Link: IConnectService, LiveObjectClient and ConnectFrm,
    /// driven on one UI thread under xvfb.
    /// </summary>
    public class LiveLinkClientTests : IDisposable
    {
        private static readonly BlockingCollection<Action> _ui = new BlockingCollection<Action>();

        static LiveLinkClientTests()
        {
            Thread thread = new Thread(() =>
            {
                foreach (Action action in _ui.GetConsumingEnumerable())
                {
                    action();
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly TestInterop _host = new TestInterop("Serial Number", "1234-5678", "Users", "3");
        private readonly IConnectService _service = new ConnectService();

        public LiveLinkClientTests()
        {
            _service.Init(_folder, "tester", _host);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private static void OnUi(Action action)
        {
            ExceptionDispatchInfo error = null;
            ManualResetEvent done = new ManualResetEvent(false);
            _ui.Add(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    error = ExceptionDispatchInfo.Capture(ex);
                }
                done.Set();
            });
            done.WaitOne();
            error?.Throw();
        }

        private static void PumpUntil(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Runs act on the first open form of type T, once a modal loop shows it.
        /// </summary>
        private static System.Windows.Forms.Timer WhenShown<T>(Action<T> act) where T : Form
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form != null)
                {
                    timer.Stop();
                    act(form);
                }
            };
            timer.Start();
            return timer;
        }

        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        private static object Call(object owner, string name, params object[] args)
        {
            return owner.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(owner, args);
        }

        private static ConnectFrm OpenForm()
        {
            ConnectFrm form = new ConnectFrm(LiveObjectClient.Instance);
            form.Show();
            return form;
        }

        private static TreeView Tree(ConnectFrm form)
        {
            return Field<MessageListCtrl>(form, "_messageListCtrl").Controls.OfType<TreeView>().Single();
        }

        private static string[] Folders(ConnectFrm form)
        {
            return Tree(form).Nodes.Cast<TreeNode>().Select(n => n.Text + ": " + string.Join(", ", n.Nodes.Cast<TreeNode>()
                .Select(m => m.Text + (m.NodeFont.Bold ? " (unread)" : string.Empty)))).ToArray();
        }

        private static void Click(ConnectFrm form, int folder, int message)
        {
            TreeNode node = Tree(form).Nodes[folder].Nodes[message];
            Call(Tree(form), "OnNodeMouseClick", new TreeNodeMouseClickEventArgs(node, MouseButtons.Left, 1, 0, 0));
        }

        private static string Label(Form form)
        {
            return form.Controls.OfType<Label>().Last().Text;
        }

        private void PutMessagesBehindTheCheck()
        {
            LiveObjectClient.Instance.Repository.LoadXMLFeedString(MessagingCoreTests.Feed, true);
        }

        [Fact]
        public void FeedDownloadDropsUnsignedMessagesAndCountsReachTheHost()
        {
            string feed = Path.Combine(_folder, "feed.xml");
            File.WriteAllText(feed, MessagingCoreTests.Feed);
            _service.DownloadFeed(feed);
            Assert.True(File.Exists(Path.Combine(_folder, "LiveLink_tester.xml")));
            Assert.Equal(0, _service.GetMessageCount());
            _service.DownloadFeed(Path.Combine(_folder, "missing.xml"));

            PutMessagesBehindTheCheck();
            LiveObjectClient.Instance.Repository.AllLiveObjects.First(o => o.Type == MessageType.NEXT).Read = true;
            Assert.Equal(2, _service.GetMessageCount());
            _service.UpdateMessageCounts();
            Assert.Equal(1, _host.Unread);
            Assert.Equal(2, _host.Total);
        }

        [Fact]
        public void WindowListsShowsMarksReadAndGoesBack()
        {
            PutMessagesBehindTheCheck();
            OnUi(() =>
            {
                using (ConnectFrm form = OpenForm())
                {
                    Assert.Equal(new[] { "Support News (1 unread): Call us (unread)", "Success Center (1 unread): Wait (unread)" }, Folders(form));
                    Click(form, 1, 0);
                    MessageViewCtrl view = Assert.IsType<MessageViewCtrl>(Assert.Single(form.Controls.Cast<Control>()));
                    Assert.Contains("Wait", view.Controls.OfType<Label>().Select(l => l.Text));
                    view.Controls.OfType<Panel>().Single().Controls.OfType<Button>().Single(b => b.Text == "Close Live Link").PerformClick();
                }
                Assert.Contains("<Read>true</Read>", File.ReadAllText(Path.Combine(_folder, "LiveLink_tester.xml")));
                using (ConnectFrm form = OpenForm())
                {
                    Click(form, 0, 0);
                    MessageViewCtrl view = Assert.IsType<MessageViewCtrl>(Assert.Single(form.Controls.Cast<Control>()));
                    Message escape = new Message();
                    Assert.True((bool)Call(form, "ProcessCmdKey", escape, Keys.Escape));
                    Assert.Equal(new[] { "Support News (0 unread): Call us", "Success Center (0 unread): Wait" }, Folders(form));

                    Click(form, 0, 0);
                    view.Controls.OfType<Panel>().Single().Controls.OfType<Button>().Single(b => b.Text == "Delete").PerformClick();
                    Assert.Equal(new[] { "Success Center (0 unread): Wait" }, Folders(form));
                    Assert.Contains("<Deleted>true</Deleted>", File.ReadAllText(Path.Combine(_folder, "LiveLink_tester.xml")));

                    form.Close();
                }
                Assert.Null(typeof(UrlAbility).GetField("NavigateToMessage", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));
                Assert.Null(typeof(UrlAbility).GetField("RequestCallback", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));
            });
        }

        [Fact]
        public void RefreshFormReloadsTheOpenWindow()
        {
            string[] before = null;
            string[] after = null;
            OnUi(() =>
            {
                WhenShown<ConnectFrm>(form =>
                {
                    before = Folders(form);
                    PutMessagesBehindTheCheck();
                    _service.RefreshForm();
                    after = Folders(form);
                    form.Close();
                });
                _service.ShowConnectForm();
            });
            Assert.Empty(before);
            Assert.Equal(2, after.Length);
            Assert.Equal(2, _host.Total);
        }

        [Fact]
        public void ConfigurationValuesLastAndOptOutsHideTypes()
        {
            PutMessagesBehindTheCheck();
            _service.SaveConfigurationValue("CallWaitPollTime", "120");
            _service.SaveConfigurationValue(MessageDefines.OptOutSetting, "NEXT");
            Assert.Equal(new[] { "Call us" }, LiveObjectClient.Instance.CurrentObjects.Select(o => o.Subject));

            _service.Init(_folder, "tester", _host);
            Assert.Equal("120", LiveObjectClient.Instance.GetGlobalConfigValue("CallWaitPollTime"));
            Assert.Equal(string.Empty, LiveObjectClient.Instance.GetGlobalConfigValue("CallWaitURL"));
            _service.Init(Path.Combine(_folder, "other"), "tester", _host);
            Assert.Equal(string.Empty, LiveObjectClient.Instance.GetGlobalConfigValue("CallWaitPollTime"));
        }

        private CallWaitServer StartServer(string covered)
        {
            string settings = Path.Combine(_folder, "callwait.txt");
            File.WriteAllLines(settings, new[]
            {
                "Status=\\cWait about 5 minutes", "TelephoneNumber=0191 000 0000", "WebChatUrl=https://localhost/chat",
                "OnlineHelpUrl=https://localhost/help", "CallBackUrl=callback", "CallBackStatus=Calling {0} on {1}",
                "NoCoverStatus=No cover", "CoveredSerials=" + covered,
            });
            CallWaitServer server = new CallWaitServer(settings);
            _service.SaveConfigurationValue("CallWaitURL", server.Url);
            return server;
        }

        [Fact]
        public void CallWaitResponseSetsStatusAndLinkButtons()
        {
            using (StartServer("1234-5678"))
            {
                OnUi(() =>
                {
                    using (ConnectFrm form = OpenForm())
                    {
                        MessageListCtrl list = Field<MessageListCtrl>(form, "_messageListCtrl");
                        PumpUntil(() => list.lblCallWaitTimeMessage.Text.Length > 0);
                        Assert.Equal("Wait about 5 minutes", list.lblCallWaitTimeMessage.Text);
                        Assert.Equal(System.Drawing.ContentAlignment.MiddleCenter, list.lblCallWaitTimeMessage.TextAlign);
                        Assert.Equal(new[] { "https://localhost/chat", "https://localhost/help", "sage:callbackrequest" },
                            Field<FlowLayoutPanel>(form, "flpLinks").Controls.Cast<Control>().Select(c => (string)c.Tag).OrderBy(t => t));
                        form.Close();
                    }
                });
            }
        }

        [Theory]
        [InlineData("\\lLeft", "Left", System.Drawing.ContentAlignment.MiddleLeft)]
        [InlineData("Plain", "Plain", System.Drawing.ContentAlignment.MiddleRight)]
        [InlineData("", "", System.Drawing.ContentAlignment.TopLeft)]
        public void StatusTextAlignment(string status, string text, System.Drawing.ContentAlignment alignment)
        {
            OnUi(() =>
            {
                using (ConnectFrm form = OpenForm())
                {
                    Call(form, "HandleStatusString", status);
                    MessageViewCtrl view = Field<MessageViewCtrl>(form, "_messageViewCtrl");
                    Assert.Equal(text, view.lblCallWaitTimeMessage.Text);
                    Assert.Equal(alignment, view.lblCallWaitTimeMessage.TextAlign);
                    form.Close();
                }
            });
        }

        [Theory]
        [InlineData("none", "1234-5678")]
        [InlineData("", "1234-5678")]
        [InlineData("server", "")]
        public void NoUrlOrNoSerialSkipsPolling(string url, string serial)
        {
            _host.Values["Serial Number"] = serial;
            using (CallWaitServer server = StartServer("1234-5678"))
            {
                if (url != "server")
                {
                    _service.SaveConfigurationValue("CallWaitURL", url);
                }
                OnUi(() =>
                {
                    using (ConnectFrm form = OpenForm())
                    {
                        DateTime end = DateTime.Now.AddSeconds(2);
                        PumpUntil(() => DateTime.Now > end);
                        Assert.Equal(string.Empty, Field<MessageListCtrl>(form, "_messageListCtrl").lblCallWaitTimeMessage.Text);
                        Assert.Empty(Field<FlowLayoutPanel>(form, "flpLinks").Controls);
                        CallWaitTimesClient client = Field<CallWaitTimesClient>(form, "_callWaitClient");
                        if (client != null)
                        {
                            _service.SaveConfigurationValue("CallWaitURL", server.Url);
                            Call(client, "_tick_Tick", null, EventArgs.Empty);
                            PumpUntil(() => Field<FlowLayoutPanel>(form, "flpLinks").Controls.Count > 0);
                            Assert.Equal("Wait about 5 minutes", Field<MessageListCtrl>(form, "_messageListCtrl").lblCallWaitTimeMessage.Text);
                        }
                        form.Close();
                    }
                });
            }
        }

        private string RequestCallBack(string covered, Action<CallWaitServer> beforeRequest)
        {
            string shown = null;
            using (CallWaitServer server = StartServer(covered))
            {
                OnUi(() =>
                {
                    using (ConnectFrm form = OpenForm())
                    {
                        PumpUntil(() => Field<FlowLayoutPanel>(form, "flpLinks").Controls.Count > 0 || Field<CallWaitTimesClient>(form, "_callWaitClient") == null);
                        beforeRequest(server);
                        System.Windows.Forms.Timer[] timers = new[]
                        {
                            WhenShown<CallbackRequestForm>(request =>
                            {
                                request.txtName.Text = "Anaïs";
                                request.txtNumber.Text = "0123";
                                request.DialogResult = DialogResult.OK;
                            }),
                            WhenShown<NoSageCoverCallbackRequestForm>(noCover =>
                            {
                                shown = "no cover";
                                noCover.DialogResult = DialogResult.OK;
                            }),
                            WhenShown<ConnectMessage>(message =>
                            {
                                shown = message.Text + ": " + Label(message);
                                message.DialogResult = DialogResult.OK;
                            }),
                        };
                        new UrlAbility().ActionURL("sage:callbackrequest");
                        PumpUntil(() => shown != null);
                        Array.ForEach(timers, t => t.Dispose());
                        form.Close();
                    }
                });
            }
            return shown;
        }

        [Fact]
        public void CallBackRequestPostsAndShowsTheResponse()
        {
            Assert.Equal("Call Back Request: Calling Anaïs on 0123", RequestCallBack("1234-5678", server => { }));
            Assert.Equal("Error Requesting Call Back: The Call Back could not be requested at the moment. Please try again later",
                RequestCallBack("1234-5678", server => server.Dispose()));
        }

        [Fact]
        public void CallBackWithoutSerialOrCoverSaysSo()
        {
            Assert.Equal("Error requesting call back: Serial number could not be found",
                RequestCallBack("1234-5678", server => _host.Values["Serial Number"] = string.Empty));
            Assert.Equal("no cover", RequestCallBack("1234-5678", server => { }));
            _host.Values["Serial Number"] = "1234-5678";
            Assert.Equal("no cover", RequestCallBack("9999", server => { }));
        }

        [Fact]
        public void LiveLinkUrlOpensThatMessage()
        {
            PutMessagesBehindTheCheck();
            OnUi(() =>
            {
                using (ConnectFrm form = OpenForm())
                {
                    new UrlAbility().ActionURL("sage:livelink/22222222-2222-2222-2222-222222222222");
                    MessageViewCtrl view = Assert.IsType<MessageViewCtrl>(Assert.Single(form.Controls.Cast<Control>()));
                    Assert.Contains("Call us", view.Controls.OfType<Label>().Select(l => l.Text));
                    form.Close();
                }
            });
        }

        [DllImport("libc")]
        private static extern int dup(int fd);

        [DllImport("libc")]
        private static extern int dup2(int fd, int fd2);

        [Fact]
        public void HelpCallsTheProgramsHelpWithTheWindowsId()
        {
            string captured = Path.Combine(_folder, "stderr.txt");
            OnUi(() =>
            {
                using (ConnectFrm form = OpenForm())
                using (FileStream file = File.Create(captured))
                {
                    int saved = dup(2);
                    dup2((int)file.SafeFileHandle.DangerousGetHandle(), 2);
                    Call(form, "OnHelpRequested", new HelpEventArgs(System.Drawing.Point.Empty));
                    dup2(saved, 2);
                    form.Close();
                }
            });
            Assert.Equal("NativeOpenReadMore 512", File.ReadAllText(captured).Trim());
        }

        [Fact]
        public void AttributeDefinitionsAreSortedWithTheirKinds()
        {
            AttributeDefinitionRegistry registry = new AttributeDefinitionRegistry();
            Assert.Equal(registry.Attributes.OrderBy(a => a, StringComparer.CurrentCulture), registry.Attributes);
            Assert.Equal(37, registry.Attributes.Count());
            NumericAttributeDefinition users = Assert.IsType<NumericAttributeDefinition>(registry["Users"]);
            Assert.Equal(new[] { 0m, 9999m }, new[] { users.LowerLimit, users.UpperLimit });
            Assert.Equal(new[] { "TRUE", "FALSE" }, Assert.IsType<BooleanAttributeDefinition>(registry["CIS"]).Options);
            Assert.Equal(new[] { "en-GB", "en-IE" }, Assert.IsType<OptionAttributeDefinition>(registry["PC Region"]).Options);
            Assert.IsType<VersionAttributeDefinition>(registry["Program Version"]);
            Assert.IsType<CurrentDateAttributeDefinition>(registry["Current Date"]);
            Assert.IsType<DateAttributeDefinition>(registry["Last Backup Date"]);
            Assert.IsType<TextAttributeDefinition>(registry["Serial Number"]);
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => registry["Colour"]);
        }
    }
}
