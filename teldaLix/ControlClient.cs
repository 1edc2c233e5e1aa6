/*
 * Controls and queries a data service on a host through two builds of a native admin library, one
 * for major version 21 and one for 22, behind a single set of instance methods. Connect records
 * the version only when it succeeds, and every later call uses that recorded version to pick the
 * library. If the version matches neither, no native call is made and the result stays
 * UnknownVersion. Before each native call the stored control connection id is selected, and host
 * strings are copied to unmanaged ANSI memory that is freed after the call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace teldaLix
{
    public class ControlClient
    {
        /// <summary>
        /// Signature of the per-user callback passed to the native user listing; its five arguments
        /// fill one User.
        /// </summary>
        private delegate void GetUsersDelegate(uint id, string username, string ip, string loginTime, string company);

        /// <summary>
        /// Kept in a field for the object's lifetime so the delegate behind the function pointer
        /// handed to native code is not garbage collected while that pointer may still be called.
        /// </summary>
        private GetUsersDelegate _GetUsersDelegate;

        /// <summary>
        /// Read and written only through GetServiceStatus and SetServiceStatus;
        /// GetDataServiceStatus does not update it.
        /// </summary>
        private int _serviceStatus = -2;
        /// <summary>
        /// Zero until Connect succeeds, so until then every versioned method matches neither branch
        /// and returns UnknownVersion.
        /// </summary>
        private int _majorVersion = 0;
        private bool _connected = false;
        private string _host = "";
        /// <summary>
        /// Passed to SelectConnection before each native call; nothing in this class changes it
        /// from zero.
        /// </summary>
        private int _controlConnectionId = 0;

        // v2.1
        [DllImport("sg50AdminDll.dll", EntryPoint = "ControlShutdownDataService")]
        static extern int ControlShutdownDataService_v21(IntPtr host);
        [DllImport("sg50AdminDll.dll", EntryPoint = "ControlStartDataService")]
        static extern int ControlStartDataService_v21(IntPtr host);
        [DllImport("sg50AdminDll.dll", EntryPoint = "ControlGetServiceStatus")]
        static extern int ControlGetServiceStatus_v21(IntPtr host, ref uint serviceStatus);
        [DllImport("sg50AdminDll.dll", EntryPoint = "ControlGetConnectedUsers")]
        static extern int ControlGetConnectedUsers_v21(IntPtr host, IntPtr callback);
        [DllImport("sg50AdminDll.dll", EntryPoint = "ControlConnect")]
        static extern int ControlConnect_v21(IntPtr host, IntPtr appName);
        [DllImport("sg50AdminDll.dll", EntryPoint = "SelectConnection")]
        static extern void SelectConnection_v21(int id);
        [DllImport("sg50AdminDll.dll", EntryPoint = "UnloadConnection")]
        static extern void UnloadConnection_v21(int id);

        // v2.2
        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "ControlShutdownDataService")]
        static extern int ControlShutdownDataService_v22(IntPtr host);
        /// <summary>
        /// Same entry point names as the group above, bound to the separate v22 library; the
        /// suffixes only keep the managed names distinct.
        /// </summary>
        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "ControlStartDataService")]
        static extern int ControlStartDataService_v22(IntPtr host);
        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "ControlGetServiceStatus")]
        static extern int ControlGetServiceStatus_v22(IntPtr host, ref uint serviceStatus);
        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "ControlGetConnectedUsers")]
        static extern int ControlGetConnectedUsers_v22(IntPtr host, IntPtr callback);
        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "ControlConnect")]
        static extern int ControlConnect_v22(IntPtr host, IntPtr appName);
        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "SelectConnection")]
        static extern void SelectConnection_v22(int id);
        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "UnloadConnection")]
        static extern void UnloadConnection_v22(int id);

        public ControlClient()
        {
            _GetUsersDelegate = new GetUsersDelegate(GetUsersCallback);
        }

        /// <summary>
        /// Dispatches on the majorVersion argument rather than the stored one. For example, 20
        /// matches neither branch, so the result stays UnknownVersion and the earlier version is
        /// kept.
        /// </summary>
        public ServiceCallResult Connect(string host, int majorVersion, string appName)
        {
            IntPtr hostPtr = Marshal.StringToHGlobalAnsi(host);
            IntPtr appNamePtr = Marshal.StringToHGlobalAnsi(appName);
            int result = (int)ServiceCallResult.UnknownVersion;

            if (majorVersion == 21)
            {
                SelectConnection_v21(_controlConnectionId);
                result = ControlConnect_v21(hostPtr, appNamePtr);
            }
            if (majorVersion == 22)
            {
                SelectConnection_v22(_controlConnectionId);
                result = ControlConnect_v22(hostPtr, appNamePtr);
            }

            // Freed whether or not a branch ran, since both buffers are allocated unconditionally.
            Marshal.FreeHGlobal(hostPtr);
            Marshal.FreeHGlobal(appNamePtr);

            // Only a successful connect changes the version that all later calls dispatch on.
            if (result == (int)ServiceCallResult.Success)
                _majorVersion = majorVersion;

            return AdminClient.ToServiceCallResult(result);
        }

        public ServiceCallResult ShutdownDataService(string host)
        {
            IntPtr hostPtr = Marshal.StringToHGlobalAnsi(host);
            int result = (int)ServiceCallResult.UnknownVersion;

            if (_majorVersion == 21)
            {
                SelectConnection_v21(_controlConnectionId);
                result = ControlShutdownDataService_v21(hostPtr);
            }
            if (_majorVersion == 22)
            {
                SelectConnection_v22(_controlConnectionId);
                result = ControlShutdownDataService_v22(hostPtr);
            }

            Marshal.FreeHGlobal(hostPtr);

            return AdminClient.ToServiceCallResult(result);
        }

        public ServiceCallResult StartDataService(string host)
        {
            IntPtr hostPtr = Marshal.StringToHGlobalAnsi(host);
            int result = (int)ServiceCallResult.UnknownVersion;

            if (_majorVersion == 21)
            {
                SelectConnection_v21(_controlConnectionId);
                result = ControlStartDataService_v21(hostPtr);
            }
            if (_majorVersion == 22)
            {
                SelectConnection_v22(_controlConnectionId);
                result = ControlStartDataService_v22(hostPtr);
            }

            Marshal.FreeHGlobal(hostPtr);

            return AdminClient.ToServiceCallResult(result);
        }

        /// <summary>
        /// status is assigned on every path; when no native call ran it is the cast of 0.
        /// </summary>
        public ServiceCallResult GetDataServiceStatus(string host, ref ServiceStatus status)
        {
            uint st = 0;
            IntPtr hostPtr = Marshal.StringToHGlobalAnsi(host);
            int result = (int)ServiceCallResult.UnknownVersion;

            if (_majorVersion == 21)
            {
                SelectConnection_v21(_controlConnectionId);
                result = ControlGetServiceStatus_v21(hostPtr, ref st);
            }
            if (_majorVersion == 22)
            {
                SelectConnection_v22(_controlConnectionId);
                result = ControlGetServiceStatus_v22(hostPtr, ref st);
            }

            Marshal.FreeHGlobal(hostPtr);

            status = (ServiceStatus)st;

            return AdminClient.ToServiceCallResult(result);
        }

        /// <summary>
        /// Scratch list that GetUsersCallback appends to; it is shared across calls and cleared at
        /// the start of each listing.
        /// </summary>
        private List<User> _users = new List<User>();

        /// <summary>
        /// The caller's list is cleared first, so on failure it comes back empty. On success it is
        /// replaced by a new list copied from _users rather than filled in place.
        /// </summary>
        public ServiceCallResult GetConnectedUsers(string host, ref List<User> users)
        {
            users.Clear();
            _users.Clear();

            // Function pointer to the field-held delegate, through which native code reports each
            // user.
            IntPtr cb = Marshal.GetFunctionPointerForDelegate(_GetUsersDelegate);
            IntPtr hostPtr = Marshal.StringToHGlobalAnsi(host);
            int result = (int)ServiceCallResult.UnknownVersion;

            if (_majorVersion == 21)
            {
                SelectConnection_v21(_controlConnectionId);
                result = ControlGetConnectedUsers_v21(hostPtr, cb);
            }
            if (_majorVersion == 22)
            {
                SelectConnection_v22(_controlConnectionId);
                result = ControlGetConnectedUsers_v22(hostPtr, cb);
            }

            Marshal.FreeHGlobal(hostPtr);

            ServiceCallResult ret = AdminClient.ToServiceCallResult(result);
            if (ret == ServiceCallResult.Success)
                users = new List<User>(_users);

            return ret;
        }

        /// <summary>
        /// Any version other than 21, including 0 before a successful Connect, selects through the
        /// v22 library.
        /// </summary>
        public void SelectControlConnectionActive()
        {
            if (_majorVersion == 21)
                SelectConnection_v21(_controlConnectionId);
            else
                SelectConnection_v22(_controlConnectionId);
        }

        /// <summary>
        /// The ip argument is stored as Client, and DataVersion is set to empty because the
        /// callback supplies no value for it.
        /// </summary>
        void GetUsersCallback(UInt32 id, string username, string ip, string loginTime, string company)
        {
            User user = new User();
            user.Id = id;
            user.UserName = username;
            user.Client = ip;
            user.LoginTime = loginTime;
            user.CompanyName = company;
            user.DataVersion = "";

            _users.Add(user);
        }

        /// <summary>
        /// _connected changes only through SetControlConnected; Connect does not set it.
        /// </summary>
        public bool IsControlConnected()
        {
            return _connected;
        }
        public void SetControlConnected(bool connected)
        {
            _connected = connected;
        }

        public int GetServiceStatus()
        {
            return _serviceStatus;
        }
        public void SetServiceStatus(int status)
        {
            _serviceStatus = status;
        }

        public string GetHost()
        {
            return _host;
        }
        public void SetHost(string host)
        {
            _host = host;
        }

        public int GetMajorVersion()
        {
            return _majorVersion;
        }
    }
}
