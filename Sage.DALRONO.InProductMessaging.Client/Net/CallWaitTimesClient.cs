/*
 * Polls a configured endpoint for call wait times on a Windows Forms timer and lets the user ask
 * for a callback. The constructor reads the poll period from global config and starts the timer.
 * Each tick calls RequestCallWaitTimesInfo, which clears _timerEnabled while an asynchronous
 * upload is pending, so ticks skip polling until the reply arrives. The completion handler parses
 * the reply, stores its callback URL, raises CallWaitUpdated and sets _timerEnabled again.
 * RequestCallback posts only after a reply has supplied that URL, and reports the parsed result,
 * or null, through CallBackRequestResponse.
 */
using System;
using System.Net;
using System.Windows.Forms;
using Sage.DALRONO.InProductMessaging.Core;

namespace Sage.DALRONO.InProductMessaging.Client.Net
{
    public class CallWaitTimesClient
    {
        /// <summary>
        /// This flag gates polling and does not stop the timer. It is false while a wait-times
        /// upload is pending.
        /// </summary>
        bool _timerEnabled = false;
        public static class CallWaitDefines
        {
            /// <summary>
            /// These are config key names passed to GetGlobalConfigValue, not the values
            /// themselves.
            /// </summary>
            public const string CallWaitURL = "CallWaitURL";           
            public const string PollingTime = "CallWaitPollTime";      
            public const string CallWaitClientId = "CallWaitClientId";
            public const string SerialNumber = "Serial Number";
        }

        public delegate void OnCallWaitResponse(CallWaitResponse cwr);
        public event OnCallWaitResponse CallWaitUpdated;

        public delegate void OnCallBackRequestResponse(CallBackResponse cbr);
        public event OnCallBackRequestResponse CallBackRequestResponse;

        /// <summary>
        /// A Windows Forms timer raises Tick through the message loop of the thread that created
        /// it.
        /// </summary>
        private Timer _tick = new Timer();
        private int _pollingInterval;
        private string _serialNumber = string.Empty;
        private string _callBackUrl = string.Empty;

        public CallWaitTimesClient(string serialNumber)
        {
            string polling = LiveObjectClient.Instance.GetGlobalConfigValue(CallWaitDefines.PollingTime);
            // The config value is in seconds; a failed parse leaves 0. For example "90" gives
            // 90000 ms, while "30", a missing value or text gives 60000, the minimum.
            int.TryParse(polling, out _pollingInterval);
            _pollingInterval = _pollingInterval * 1000;
            if (_pollingInterval < 60000) { _pollingInterval = 60000; }

            _serialNumber = serialNumber;

            _tick.Interval = _pollingInterval;
            _tick.Tick += new EventHandler(_tick_Tick);
            _tick.Start();
            _timerEnabled = true;
        }

        /// <summary>
        /// The timer keeps ticking throughout, so a tick that comes while a reply is pending only
        /// logs and skips the poll.
        /// </summary>
        void _tick_Tick(object sender, EventArgs e)
        {
            Logging.Log("Timer Tick");
            if (_timerEnabled == true)
            {
                RequestCallWaitTimesInfo();
            }
            else
            {
                Logging.Log("Timer not enabled so poll skipped");
            }
        }

        /// <summary>
        /// Returns true if the properly formatted callback is supported by the service.
        /// </summary>
        public bool IsCallBackEnabled
        {
            get
            {
                // The URL comes only from the last parsed wait-times reply, so a reply without one
                // turns callbacks off again.
                if (string.IsNullOrEmpty(_callBackUrl))
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// The timer already runs from the constructor; this only triggers one immediate poll.
        /// </summary>
        public void StartCallWaitTimesPolling()
        {
            RequestCallWaitTimesInfo();
        }

        public void StopCallWaitTimesPolling()
        {
            Logging.Log("Stopping the polling timer");
            if (_tick != null)
            {
                _tick.Stop();
                // Once the timer is nulled it cannot be restarted, so StartCallWaitTimesPolling
                // after this still polls once but never again periodically.
                _tick = null;
            }
        }

        public void RequestCallWaitTimesInfo()
        {
            // This is cleared before sending and set back either at the end of this method on any
            // early exit or in client_UploadStringCompleted.
            _timerEnabled = false;
            Logging.Log("Timer Disabled");
            Logging.Log("Polling for Call Wait Times Info");

            string url = LiveObjectClient.Instance.GetGlobalConfigValue(CallWaitDefines.CallWaitURL);
            // A blank URL or "none", in any letter case, turns polling off.
            if (!string.IsNullOrWhiteSpace(url) && 
                string.Compare(url, "none", true) != 0)
            {
                try
                {
                    string query = CallWaitBackSerialization.MakeQuery(LiveObjectClient.Instance.GetGlobalConfigValue(CallWaitDefines.CallWaitClientId),
                       "Accounts", _serialNumber);


                    if (!string.IsNullOrEmpty(query))
                    {
                        WebClient client = new WebClient();
                        client.Proxy = WebRequest.DefaultWebProxy;
                        client.Headers.Add(HttpRequestHeader.ContentType, "application/xml; charset=utf-8");
                        client.Headers.Add(HttpRequestHeader.Accept, "application/xml,text/xml");
                        client.Headers.Add(HttpRequestHeader.UserAgent, "Sage.DALRONO.Accounts");
                        // The proxy authenticates with the logged-on user's network credentials.
                        client.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                        client.UploadStringCompleted += new UploadStringCompletedEventHandler(client_UploadStringCompleted);
                        client.UploadStringAsync(new Uri(url), query);
                        // The method returns without re-enabling the flag; the completion handler
                        // does that when the reply arrives.
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Logging.Log(ex.Message);
                }
            }
            // This is reached when there is no URL, when the query is empty, or when sending
            // threw, so later ticks still poll.
            _timerEnabled = true;
        }

        /// <summary>
        /// True means only that the upload was started; the outcome arrives later through
        /// CallBackRequestResponse.
        /// </summary>
        public bool RequestCallback(string name, string number)
        {

            if (!string.IsNullOrEmpty(_callBackUrl))
            {
                try
                {
                    string query = CallWaitBackSerialization.MakeCallback(LiveObjectClient.Instance.GetGlobalConfigValue(CallWaitDefines.CallWaitClientId),
                       "Accounts", _serialNumber, name, number);

                    if (!string.IsNullOrEmpty(query))
                    {
                        WebClient client = new WebClient();
                        client.Proxy = WebRequest.DefaultWebProxy;
                        client.Headers.Add(HttpRequestHeader.ContentType, "application/xml; charset=utf-8");
                        client.Headers.Add(HttpRequestHeader.Accept, "application/xml,text/xml");
                        client.Headers.Add(HttpRequestHeader.UserAgent, "Sage.DALRONO.Accounts");
                        client.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                        client.UploadStringCompleted += new UploadStringCompletedEventHandler(client_CallBackUploadStringCompleted);
                        client.UploadStringAsync(new Uri(_callBackUrl), query);
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Logging.Log(ex.Message);
                }
            }
            return false;
        }

        void client_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            try
            {
                Logging.Log("Call Wait Times Response received");
                // Result is read only when Error is null, because reading it after a failed upload
                // throws.
                if (e.Error == null)
                {
                    CallWaitResponse res = CallWaitBackSerialization.ParseWaitResponse(e.Result);
                    if (res != null)
                    {
                        // Always set the callback URL, even if the individual response is blocking.
                        _callBackUrl = res.CallBackUrl; 

                        if (CallWaitUpdated != null)
                        {
                            CallWaitUpdated(res);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Log(ex.Message);
            }
            // This runs after parse errors and handler exceptions too, so a failed reply never
            // stops later polls.
            _timerEnabled = true;
            Logging.Log("Call Wait Times Timer Starting");
        }

        void client_CallBackUploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            try
            {
                // Subscribers receive null when the upload failed or the reply could not be
                // parsed.
                CallBackResponse res = null;
                if (e.Error == null)
                {
                    res = CallWaitBackSerialization.ParseCallBackResponse(e.Result);
                }
                if (CallBackRequestResponse != null)
                {
                    CallBackRequestResponse(res);
                }
            }
            catch (Exception ex)
            {
                Logging.Log(ex.Message);
            }
        }
    }
}
