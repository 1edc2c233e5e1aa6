/*
 * Carries a single status string as a callback response.
 */
namespace Sage.DALRONO.InProductMessaging.Client
{
    public class CallBackResponse
    {
        public string Status { get; set; }
    }
}
