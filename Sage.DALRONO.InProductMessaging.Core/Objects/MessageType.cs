/*
 * Lists the message categories, each with a display description; NEXT is described as Success
 * Center.
 */
using System.ComponentModel;

namespace Sage.DALRONO.InProductMessaging.Core.Objects
{
    public enum MessageType
    {
        [Description("Alerts")]
        ALERT,

        [Description("Support News")]
        SUPPORTNEWS,

        [Description("Sage News")]
        SAGENEWS,

        [Description("Success Center")]
        NEXT
    }
}
