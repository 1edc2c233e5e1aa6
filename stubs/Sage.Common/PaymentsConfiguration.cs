// Stand-in for the maker's SagePay payments library (not to be had): the landing page
// comes from the host's appSettings "SagePayLandingPage" or the environment variable SAGEPAY_LANDING_PAGE.
using System;
using System.Configuration;

namespace Intergration.SagePay.Payments
{
    public class ServerInfo
    {
        public string SagePayLandingPage { get; set; }
    }

    public class Configuration
    {
        public Configuration()
        {
            ServerInfo = new ServerInfo();
            ServerInfo.SagePayLandingPage = ConfigurationManager.AppSettings["SagePayLandingPage"]
                ?? Environment.GetEnvironmentVariable("SAGEPAY_LANDING_PAGE")
                ?? string.Empty;
        }

        public ServerInfo ServerInfo { get; }
    }
}
