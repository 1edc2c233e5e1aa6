using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Sage.DALRONO.InProductMessaging.Core.Interfaces
{
    /// <summary>
    /// The host client implements this late-bound dispatch interface. The GUID and DispIds form the
    /// COM contract, so changing either breaks existing callers.
    /// </summary>
    [GuidAttribute("64CF3699-78FE-4554-88E7-7F33125858E2")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IInProductMessagingInterop
    {
        /// <summary>
        /// Gets a named parameter value from the client control
        /// </summary>
        [DispId(1)]
        String GetParameter(String parameterName); 

        /// <summary>
        /// Reports back to the client control updated counts
        /// </summary>
        [DispId(2)]
        void MessagesUpdated(Int32 unreadCount, Int32 totalCount);

        /// <summary>
        /// Reports back to the client that the manual update has been called.
        /// </summary>
        [DispId(3)]
        void ManualUpdate();

        /// <summary>
        /// Reports back to the client that the force update has been called.
        /// </summary>
        [DispId(4)]
        void ForceUpdate();

    }
}
