/*
 * Turns a URL string into an action. A sage-scheme URL raises one of two static events, and an
 * http or https URL is opened through Process.Start. Any other scheme is ignored. Because the
 * events are static, subscribers receive actions from every instance. Failures in parsing the URI,
 * converting a Guid or starting a process are caught and written to the trace instead of being
 * thrown.
 */
using System;
using System.Diagnostics;

namespace Sage.DALRONO.InProductMessaging.Client
{
    public class UrlAbility
    {
        public delegate void OnNavigateToMessage(Guid g);
        public static event OnNavigateToMessage NavigateToMessage;

        public delegate void OnRequestCallback();
        public static event OnRequestCallback RequestCallback;

        public UrlAbility()
        {
        }

        public void ActionURL(string url)
        {
            try
            {
                Uri uri = new Uri(url);
                if (uri.Scheme.ToLower() == "sage")
                {
                    // The action name must be the first path segment, so the path must not start
                    // with a slash: "livelink/<guid>" splits into "livelink" and the guid.
                    string[] segs = uri.AbsolutePath.Split('/');

                    // Path segments other than the two cases below are silently ignored.
                    switch (segs[0].ToLower())
                    {
                        case "livelink":
                            if (NavigateToMessage != null)
                            {
                                // A missing second segment throws IndexOutOfRangeException and a
                                // malformed guid throws FormatException; both are caught below.
                                NavigateToMessage(new Guid(segs[1]));
                            }
                            break;
                        case "callbackrequest":
                            if (RequestCallback != null)
                            {
                                RequestCallback();
                            }
                            break;
                    }
                }
                else if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                {
                    // Opens the absolute URI with the system's default handler for it.
                    Process.Start(uri.AbsoluteUri);
                }
            }
            catch (Exception ex)
            {
                // Only the URL and the exception message are traced, and the exception is not
                // rethrown to the caller.
                Trace.Write(string.Format("{0}:{1}", url, ex.Message));
            }
        }

    }
}
