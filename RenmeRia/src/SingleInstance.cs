using System;
using System.Threading;

namespace RenmeRia
{
    /// <summary>
    /// One running copy of the program. The first copy holds a named mutex; a later copy finds it
    /// held, broadcasts WM_SHOWFIRSTINSTANCE so the first copy shows its window, and quits.
    /// </summary>
    public static class SingleInstance
    {
        private const string Name = "RenmeRia.SingleInstance";

        // MSGFLT_ADD: lets the message through to a copy that runs with higher rights.
        private const int MSGFLT_ADD = 1;

        public static readonly int WM_SHOWFIRSTINSTANCE = WinApi.RegisterWindowMessage("WM_SHOWFIRSTINSTANCE|{0}", Name);
        public static readonly int WM_CLOSINGINSTANCE = WinApi.RegisterWindowMessage("WM_CLOSINGINSTANCE|{0}", Name);

        private static Mutex mutex;

        /// <summary>
        /// True for the first copy. The mutex stays open for the life of the process, so a later
        /// copy sees it even after Stop has released it.
        /// </summary>
        public static bool Start()
        {
            bool onlyInstance;
            mutex = new Mutex(true, "Local\\" + Name, out onlyInstance);
            if (onlyInstance)
            {
                WinApi.ChangeWindowMessageFilter(WM_SHOWFIRSTINSTANCE, MSGFLT_ADD);
                WinApi.ChangeWindowMessageFilter(WM_CLOSINGINSTANCE, MSGFLT_ADD);
            }
            return onlyInstance;
        }

        public static void ShowFirstInstance()
        {
            WinApi.PostMessage((IntPtr)WinApi.HWND_BROADCAST, WM_SHOWFIRSTINSTANCE, IntPtr.Zero, IntPtr.Zero);
        }

        public static void Stop()
        {
            mutex.ReleaseMutex();
        }
    }
}
