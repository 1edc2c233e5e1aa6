/*
 * Holds a client identifier, product and serial number as plain settable strings with no checks.
 */
namespace Sage.DALRONO.InProductMessaging.Client
{
    public class CallWaitQuery
    {
        public string ClientIdentifier { get; set; }
        public string Product { get; set; }
        public string SerialNumber { get; set; }
    }
}
