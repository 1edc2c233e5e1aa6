/*
 * A browser control that only displays content. Every navigation other than to about:blank is
 * cancelled and its URL is handed to UrlAbility to act on.
 */
using System.Windows.Forms;

namespace Sage.DALRONO.InProductMessaging.Client.Controls
{
    public class HtmlLabel : WebBrowser
    {
        public HtmlLabel()
        {
            Navigating += new WebBrowserNavigatingEventHandler(HtmlLabel_Navigating);
        }

        void HtmlLabel_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            // Intercept all navigation except "about:blank", which clears the browser control
            string url = e.Url.ToString();
            // Must be an exact, case-sensitive match; any other URL is cancelled and dispatched.
            if (string.Compare(url, "about:blank") != 0)
            {
                e.Cancel = true;
                UrlAbility ua = new UrlAbility();
                ua.ActionURL(url);
            }
        }

    }
}
