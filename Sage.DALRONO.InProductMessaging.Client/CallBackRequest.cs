namespace Sage.DALRONO.InProductMessaging.Client
{
    public class CallBackRequest
    {
        public string ClientIdentifier { get; set; }
        public string Product { get; set; }
        public string SerialNumber { get; set; }
        public string Name { get; set; }
        public string TelephoneNumber { get; set; }
    }
}
