/*
 * Declares an IDispatch COM contract for an object that accepts a host parameter source through a
 * write-only property and exposes an Initialise call.
 */
using Sage.DALRONO.InProductMessaging.Core.Interfaces;
using System.Runtime.InteropServices;

namespace Sage.DALRONO.InProductMessaging.Core.Objects
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("6AACC54A-22AE-4708-B00B-5C94D275D264")]
    [ComVisible(true)]
    public interface ILiveObjectRepository
    {
        IInProductMessagingInterop Parameters { set; }
        void Initialise();
    }
}
