/*
 * Proxy configuration: on/off flag, address, domain, user name and password.
 */
namespace teldaLix
{
    public struct ProxySettings
    {
        public bool UseProxy;

        public string ProxyAddress;

        public string Domain;

        public string UserName;

        public string Password;
    };
}
