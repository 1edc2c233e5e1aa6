/*
 * Event data with two flags, Tab and Forward, set by the raiser.
 */
using System;

namespace Sage.DALRONO.InProductMessaging.Client.Controls
{
    public class MessageItemKeyArgs : EventArgs
    {
        public bool Tab { get; set; }
        public bool Forward { get; set; }
    }
}
