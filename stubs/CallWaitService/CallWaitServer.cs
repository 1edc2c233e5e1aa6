// Stand-in for the call-wait-times web service (not to be had): a small HTTP server on 127.0.0.1,
// on a free port, that answers a posted CallWaitQuery with a CallWaitResponse and a posted
// CallBackRequest with a CallBackResponse, built from the request and its own settings file of
// NAME=value lines: Status, TelephoneNumber, WebChatUrl, CommunityUrl, OnlineHelpUrl, CallBackUrl
// (a path on this server), CallBackStatus ({0} name, {1} number), NoCoverStatus and
// CoveredSerials (the serial numbers with support cover, comma separated).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace CallWaitService
{
    public class CallWaitServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, string> _settings = new Dictionary<string, string>();

        public CallWaitServer(string settingsFile)
        {
            foreach (string line in File.ReadAllLines(settingsFile))
            {
                int equals = line.IndexOf('=');
                if (equals > 0)
                {
                    _settings[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The address to give the client as its CallWaitURL.
        /// </summary>
        public string Url { get; }

        public void Dispose()
        {
            _listener.Close();
        }

        private string Setting(string name)
        {
            string value;
            return _settings.TryGetValue(name, out value) ? value : string.Empty;
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    byte[] answer = Encoding.UTF8.GetBytes(Answer(XElement.Parse(body)).ToString());
                    context.Response.ContentType = "application/xml; charset=utf-8";
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                }
                catch (Exception)
                {
                    context.Response.StatusCode = 400;
                }
                context.Response.Close();
            }
        }

        private XElement Answer(XElement request)
        {
            string serial = (string)request.Element("SerialNumber") ?? string.Empty;
            bool covered = Setting("CoveredSerials").Split(',').Select(s => s.Trim()).Contains(serial) && serial.Length > 0;
            if (request.Name.LocalName == "CallBackRequest")
            {
                string status = covered
                    ? string.Format(Setting("CallBackStatus"), (string)request.Element("Name"), (string)request.Element("TelephoneNumber"))
                    : Setting("NoCoverStatus");
                return new XElement("CallBackResponse", new XElement("Status", status));
            }
            if (request.Name.LocalName != "CallWaitQuery")
            {
                throw new ArgumentException(request.Name.LocalName);
            }
            bool callBack = covered && Setting("CallBackUrl").Length > 0;
            return new XElement("CallWaitResponse",
                new XElement("Status", Setting("Status")),
                new XElement("CallBackAllowed", callBack ? "true" : "false"),
                new XElement("TelephoneNumber", Setting("TelephoneNumber")),
                new XElement("WebChatUrl", Setting("WebChatUrl")),
                new XElement("CallBackUrl", callBack ? Url + Setting("CallBackUrl") : string.Empty),
                new XElement("CommunityUrl", Setting("CommunityUrl")),
                new XElement("OnlineHelpUrl", Setting("OnlineHelpUrl")));
        }
    }
}
