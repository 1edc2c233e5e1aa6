/*
 * Bridges discovery messages from a native admin library into managed code. The constructor hands
 * the library a function pointer for the caller's delegate, which the library then calls for each
 * message; Unregister asks the library to stop calling it.
 */
using System;
using System.Runtime.InteropServices;

namespace teldaLix
{
    public class DiscoveryClient
    {
        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "RegisterDiscoveryCallback")]
        static extern void RegisterDiscoveryCallback_v22(IntPtr callback);

        [DllImport("sg50AdminDll_v22.dll", EntryPoint = "UnregisterDiscoveryCallback")]
        static extern void UnregisterDiscoveryCallback_v22();

        public void Unregister()
        {
            UnregisterDiscoveryCallback_v22();
        }

        public delegate void DiscoveryMessageDelegate(
            string sourceIp,
            uint messageType, // actually UdpMessage
            uint param, // actually UdpClass
            uint startupFlags,
            uint flags,
            string version,
            string connectedToIp,
            short dsHostedCompanies,
            uint processUpTimeMins,
            string machineName);

        /// <summary>
        /// Holding the delegate here keeps it from being garbage-collected while native code holds
        /// its pointer. Because the field is static, a second instance replaces the first
        /// instance's delegate.
        /// </summary>
        private static DiscoveryMessageDelegate _discoveryMessageDelegate;

        public DiscoveryClient(DiscoveryMessageDelegate discoveryMessageDelegate)
        {
            // Stored before registering, so the delegate is already held when native code receives
            // its pointer.
            _discoveryMessageDelegate = discoveryMessageDelegate;
            RegisterDiscoveryCallback_v22(Marshal.GetFunctionPointerForDelegate(discoveryMessageDelegate));
        }
    }
}
