/*
 * Exposes the messaging client to COM as a dispatch-only interface, with methods to initialise it
 * with a path, user name and filter, read and update message counts, show or refresh the form,
 * download a feed and store a configuration value.
 */
using System;
using System.Runtime.InteropServices;
using Sage.DALRONO.InProductMessaging.Core.Interfaces;

namespace Sage.DALRONO.InProductMessaging.Client
{
    [ComVisible(true)]
    [Guid("718CCDDD-0A7F-4687-82FA-67434ECCC65C")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IConnectService
    {
        /// <summary>
        /// Late-bound callers invoke these methods by their DispId numbers.
        /// </summary>
        [DispId(1)]
        void Init(string path, string username, IInProductMessagingInterop filter);
        [DispId(2)]
        int GetMessageCount();
        [DispId(3)]
        void UpdateMessageCounts();
        [DispId(4)]
        void ShowConnectForm();
        [DispId(5)]
        void RefreshForm();
        [DispId(6)]
        void DownloadFeed(string url);
        [DispId(7)]
        void SaveConfigurationValue(string key, string value);
    }
}
