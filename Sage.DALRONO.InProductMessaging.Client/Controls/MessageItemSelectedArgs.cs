/*
 * Event data carrying a single Selected flag for handlers to read.
 */
using System;

namespace Sage.DALRONO.InProductMessaging.Client.Controls
{
    public class MessageItemSelectedArgs : EventArgs
    {
        public bool Selected { get; set; }
    }
}
