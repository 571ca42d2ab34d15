/*
 * Thin user32 imports for registering, posting and sending window messages, relaxing the message
 * filter and bringing a window to the front. There is also a formatting overload for message names
 * and a WPF DoEvents that drains the current dispatcher's queue. RegisterWindowMessage returns the
 * same id for the same name in every process, so the formatted name is what lets separate
 * processes agree on a message.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Threading;

namespace RenmeRia
{
    public static class WinApi
    {
        // A helper method for converting C# strings to null terminated unicode strings and allow formatting directly as part of the C# string
        public static int RegisterWindowMessage(string format, params object[] args)
        {
            var asString = string.Format(format, args);
            return RegisterWindowMessage(asString);
        }

        public static void ShowToFront(IntPtr window)
        {
            // Showing the window in its normal state restores it if it is minimized or hidden,
            // before SetForegroundWindow gives it focus.
            ShowWindow(window, SW_SHOWNORMAL);
            SetForegroundWindow(window);
        }

        public static void DoEvents()
        {
            // The nested frame entered by PushFrame keeps processing the dispatcher queue until
            // this Background-priority callback clears Continue. Because that priority is low,
            // already queued work of higher priority, such as input and rendering, runs first.
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher
                .BeginInvoke(DispatcherPriority.Background,
                             new SendOrPostCallback(arg =>
                             {
                                 var f = arg as DispatcherFrame;
                                 f.Continue = false;
                             }), frame);
            // Blocks here, pumping messages, until the callback above has run.
            Dispatcher.PushFrame(frame);
        }


        // http://pinvoke.net/default.aspx/user32/RegisterWindowMessage.html
        [DllImport("user32", EntryPoint = "RegisterWindowMessage")]
        public static extern int RegisterWindowMessage(string message);

        // http://pinvoke.net/default.aspx/user32/PostMessage.html
        [DllImport("user32", EntryPoint = "PostMessage")]
        public static extern Boolean PostMessage(IntPtr hwnd, Int32 msg, IntPtr wparam, IntPtr lparam);

        // http://pinvoke.net/default.aspx/user32/SendMessage.html
        [DllImport("user32", EntryPoint = "SendMessage")]
        public static extern IntPtr SendMessage(IntPtr hwnd, Int32 msg, IntPtr wparam, IntPtr lparam);

        // http://pinvoke.net/default.aspx/user32/ChangeWindowMessageFilter.html
        [DllImport("user32", EntryPoint = "ChangeWindowMessageFilter")]
        public static extern Boolean ChangeWindowMessageFilter(Int32 msg, Int32 dwFlag);

        // http://pinvoke.net/default.aspx/user32/showwindow.html
        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);


        // Magic value required
        // http://msdn.microsoft.com/en-us/library/ms644931(v=VS.85).aspx
        public const Int32 HWND_BROADCAST = 0xffff;

        // http://pinvoke.net/default.aspx/user32/showwindow.html
        public const int SW_SHOWNORMAL = 1;
    }
}
