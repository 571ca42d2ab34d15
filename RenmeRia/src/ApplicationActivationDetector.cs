using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using IxreRia.BLManager;
using IxreRia.BLManager.Entities;
using Utilities;

namespace RenmeRia
{
    /// <summary>
    /// Watches which program is in the foreground. When it is one that a profile set names among
    /// its activation programs, that set is made active and the set it replaced is kept in
    /// BLManager.PreviousProfile; when a program without a set comes to the foreground, the kept
    /// set is made active again.
    /// </summary>
    public class ApplicationActivationDetector
    {
        private readonly DispatcherTimer timer = new DispatcherTimer();
        private string lastApplication;

        public ApplicationActivationDetector()
        {
            timer.Interval = TimeSpan.FromMilliseconds(500);
            timer.Tick += timer_Tick;
            timer.Start();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            try
            {
                string application = getForegroundApplication();
                if (application == null || application == lastApplication)
                    return;
                lastApplication = application;

                MasterProfile set = MasterProfile.GetMasterProfileByAppName(application);
                if (set != null)
                {
                    if (BLManager.DriverProfile != null && BLManager.DriverProfile.ID == set.ID)
                        return;
                    // Only the set in use before the first switch is kept, so going from one such
                    // program to another still leads back to it.
                    if (BLManager.PreviousProfile == null)
                        BLManager.PreviousProfile = BLManager.DriverProfile;
                    set.SetActive();
                }
                else if (BLManager.PreviousProfile != null)
                {
                    MasterProfile previous = BLManager.PreviousProfile;
                    BLManager.PreviousProfile = null;
                    previous.SetActive();
                }
            }
            catch (Exception exc)
            {
                LogWriter.LogSystem(exc.ToString());
            }
        }

        /// <summary>
        /// The file name of the foreground window's program, e.g. "notepad.exe"; null when no
        /// window is in the foreground.
        /// </summary>
        private static string getForegroundApplication()
        {
            IntPtr window = GetForegroundWindow();
            if (window == IntPtr.Zero)
                return null;

            uint processId;
            GetWindowThreadProcessId(window, out processId);
            using (Process process = Process.GetProcessById((int)processId))
            {
                return process.ProcessName + ".exe";
            }
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);
    }
}
