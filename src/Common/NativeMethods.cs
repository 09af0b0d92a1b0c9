/*
 * Wraps Win32 calls for sending registered window messages between processes and for checking the
 * connection state, along with the related message constants.
 */
using System;
using System.Runtime.InteropServices;

namespace SignInvoice.Common
{
    class NativeMethods
    {
        /// <summary>
        /// Used to Show Main GUI from other Application
        /// </summary>
        public static readonly int WM_SHOW_TRANSLATOR = NativeMethods.RegisterWindowMessage("WM_SHOW_TRANSLATOR");

        /// <summary>
        /// PostMessage to this handle reaches every top-level window, including windows of other
        /// processes.
        /// </summary>
        public const int HWND_BROADCAST = 0xffff;
        public const int WM_DEVICECHANGE = 0x0219;
        public const int DBT_DEVNODES_CHANGED = 0x0007;

        [DllImport("user32")]
        public static extern bool PostMessage(System.IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);
        /// <summary>
        /// Every process in the session gets the same message id for the same string, so sender and
        /// receiver agree on WM_SHOW_TRANSLATOR.
        /// </summary>
        [DllImport("user32")]
        public static extern int RegisterWindowMessage(string message);
        [DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(out int description, int reservedValue);
        /// <summary>
        /// Returns true when InternetGetConnectedState reports no connection; the connection flags
        /// it returns are discarded.
        /// </summary>
        public static bool InternetDisconnected()
        {
            int connDescription;
            bool conn = InternetGetConnectedState(out connDescription, 0);
            return !conn;
        }
    }
}
