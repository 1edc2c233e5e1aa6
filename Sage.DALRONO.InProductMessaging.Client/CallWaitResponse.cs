/*
 * Holds a status string, a call-back flag and window in hours, a telephone number and several
 * links as plain settable properties with no validation.
 */
namespace Sage.DALRONO.InProductMessaging.Client
{
    public class CallWaitResponse
    {
        public string Status { get; set; }
        public bool CallBackAllowed { get; set; }
        public string TelephoneNumber { get; set; }
        public string WebChatUrl { get; set; }
        public string CallBackUrl { get; set; }
        public int CallBackWithinHours { get; set; }

        public string CommunityUrl { get; set; }
        public string OnlineHelpUrl { get; set; }
    }
}
