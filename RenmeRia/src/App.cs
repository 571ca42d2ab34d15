/*
 * Runs a WPF tray application as a single process. The constructor reads command-line switches and
 * either hands control to an instance that is already running, or checks the per-user
 * configuration and subscribes business-layer and power events. App_Startup then loads settings,
 * prepares the database, records versions for the update clients, queues a hidden helper window
 * whose message hook receives the single-instance messages, initializes the core and shows the GUI
 * according to switches or saved state. Closing the GUI tears down GUI objects and resources,
 * queues a new helper window and forces garbage collection.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Permissions;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using DBUtils;
using Localization;
using Microsoft.Win32;
using IxreRia.BLManager;
using IxreRia.DownloaderDB;
using IxreRia.DownloaderEngine;
using IxreRia.Utils;
using RenmeRia.Utils;
using Utilities;
using SSEngineWinGui;

namespace RenmeRia
{
    public class App : Application
    {
        /// <summary>
        /// Created in App_Startup only after the helper window has been queued; public static so
        /// other code can reach the GUI manager.
        /// </summary>
        public static GuiManager GUI;
        public static ApplicationActivationDetector AppDetector;
        private int counter;
        private static object TextMacroLockObject = new object();
        /// <summary>
        /// Hidden helper window shared across GUI sessions; GetHWND builds a new one only while
        /// this is null, and GuiManager_OnCloseWindow sets it back to null.
        /// </summary>
        private static Window wnd;
        /// <summary>
        /// Assigned in the helper window's Loaded handler, so it stays null until that window has
        /// loaded.
        /// </summary>
        private HwndSource source;

        private App()
        {
            string argValue;
            // SHOWERRORS selects a handler that shows the exception and exits; otherwise
            // exceptions are only written to the log.
            if (isArgumentPresent("SHOWERRORS", Environment.GetCommandLineArgs(), out argValue))
            {
                DispatcherUnhandledException += App_DispatcherUnhandledException;
            }
            else
            {
                DispatcherUnhandledException += App_DispatcherUnhandledException_log;
            }

            // With "VD=abc" the device string becomes "abc"; a bare "VD" gives an empty string.
            if (isArgumentPresent("VD", Environment.GetCommandLineArgs(), out argValue))
            {
                BLManager.VirtualDeviceString = argValue;
            }

            // When another instance is running it is asked to show itself, the message queue is
            // pumped 100 times, and then this instance shuts down.
            if (!SingleInstance.Start())
            {
                SingleInstance.ShowFirstInstance();
                for (int i = 0; i < 100; i++)
                {
                    WinApi.DoEvents();
                }
                Shutdown();
            }
            else
            {
                try
                {
                    // Opening the per-user configuration throws when the user config file is
                    // unreadable. The handler deletes the file named by the exception, or by its
                    // inner exception, starts a new process and exits this one. If neither
                    // exception names a file, nothing is deleted but the restart still happens.
                    ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
                }
                catch (ConfigurationErrorsException ce)
                {
                    string path = "";
                    if (!string.IsNullOrEmpty(ce.Filename))
                        path = ce.Filename;
                    else
                    {
                        // if we are unlucky, Exception.Filename is not supplied, in which case we look one level deeper
                        var syscfgError = ce.InnerException as ConfigurationErrorsException;
                        if (syscfgError != null && !string.IsNullOrEmpty(syscfgError.Filename))
                            path = syscfgError.Filename;
                    }

                    if (File.Exists(path))
                        File.Delete(path);

                    Process.Start(System.Windows.Forms.Application.ExecutablePath); // user's config is trashed, so we start new Engine instance.
                    Environment.Exit(0);
                }

                // Because arguments match by prefix, any argument beginning with VR or TESTMODE
                // turns these flags on.
                BLManager.VREnabled = isArgumentPresent("VR", Environment.GetCommandLineArgs(), out argValue);
                BLManager.TestModeEnabled = isArgumentPresent("TESTMODE", Environment.GetCommandLineArgs(), out argValue);
                // The default of 1 means a missing registry value enables automatic update checks;
                // a value that is not an int leaves AutoCheckUpdates unchanged.
                object updatesObj = Registry.GetValue(@"HKEY_CURRENT_USER\Software\SteelSeries\SteelSeries Engine", "AutoUpdates", 1);
                if (updatesObj is int)
                {
                    BLManager.AutoCheckUpdates = (int)updatesObj == 1;
                }
                BLManager.OnShutdownNeeded += BLManager_OnShutdownNeeded;
                BLManager.OnExternalActionExecute += BLManager_OnExternalActionExecute;
                BLManager.OnClipboardActionExecute += BLManager_OnClipboardActionExecute;
                // Startup is subscribed only in this branch, so a second instance never reaches
                // App_Startup.
                Startup += App_Startup;

                GuiManager.OnCloseWindow += GuiManager_OnCloseWindow;

                SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
            }
        }

        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // After resume the thread waits five seconds, then re-applies the driver profile; any
            // exception is swallowed.
            if (e.Mode == PowerModes.Resume)
            {
                if (BLManager.DriverProfile != null)
                {
                    try
                    {
                        Thread.Sleep(5000);
                        BLManager.DriverProfile.SetActive();
                    }
                    catch { }
                }
            }
        }

        private void BLManager_OnClipboardActionExecute(IxreRia.Actions.ClipboardAction clipboardAction)
        {
            // The text goes onto the clipboard before ComsManager runs the action.
            Clipboard.SetText(clipboardAction.Command, TextDataFormat.UnicodeText);
            BLManager.ComsManager.ExecuteClipboardAction(clipboardAction);
        }

        private void BLManager_OnExternalActionExecute(string command)
        {
            RenmeRia.Utils.StartExternalAction.Start(command);
        }

        private void BLManager_OnShutdownNeeded()
        {
            Current.Shutdown();
        }

        private static int[] getCurrentVersion()
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            return new[] { version.Major, version.Minor, version.Build };
        }

        private void GuiManager_OnCloseWindow(object sender, EventArgs e)
        {

            // The hook is removed before wnd is cleared. GetHWND then queues a new helper window
            // whose Loaded handler sets source again and re-adds the hook, so single-instance
            // messages are still handled after the GUI closes.
            if (source != null) { source.RemoveHook(WndProcInterop); }

            BLManager.ComsManager.ClearCaches();
            wnd = null;
            GuiManager.ClearInstance();
            Resources.MergedDictionaries.Clear();

            GetHWND();
            Translator.ClearObjects();

            

            // A full collection runs, finalizers finish, and a second collection frees objects
            // released by those finalizers.
            GC.Collect(GC.MaxGeneration);
                GC.WaitForPendingFinalizers();
                GC.WaitForFullGCComplete();
                GC.Collect(GC.MaxGeneration);
        }

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Shows the full exception text, then ends the process at once.
            System.Windows.MessageBox.Show(e.Exception.ToString());
            Environment.Exit(0);
        }

        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        private void App_Startup(object sender, StartupEventArgs e)
        {
            string argValues;

            if (isArgumentPresent("SHOWERRORS", e.Args, out argValues))
            {
                DispatcherUnhandledException += App_DispatcherUnhandledException;
            }
            else
            {
                DispatcherUnhandledException += App_DispatcherUnhandledException_log;
            }

            // Settings are loaded before the database step and before GuiState is read below.
            ConfigClass.LoadConf();

            if (!BLManager.PrepareDatabaseForUser())
            {
                Environment.Exit(0);
            }
            else
            {
                int build = Assembly.GetExecutingAssembly().GetName().Version.Build;
                UpdateClient.SetCurrentVersion(getCurrentVersion());
                List<ItemVersion> versions = new List<ItemVersion>();
                // Profile, device and master-profile versions plus the schema version, all read
                // from the writable database, go to DBUpdateClient.
                versions.AddRange(DBUtils.DBUtils.GetProfileVersions(DBManager.getWritableDatabaseFileAuto()));
                versions.AddRange(DBUtils.DBUtils.GetDeviceVersions(DBManager.getWritableDatabaseFileAuto()));
                versions.AddRange(DBUtils.DBUtils.GetMasterProfileVersions(DBManager.getWritableDatabaseFileAuto()));
                int dbVersion = DBUtils.DBUtils.GetDBVersion(DBManager.getWritableDatabaseFileAuto());
                DBUpdateClient.SetCurrentVersions(versions, dbVersion);
                // Set inside the Startup handler, so TrayWindow.xaml loads after this handler
                // returns.
                StartupUri = new Uri("TrayWindow.xaml", UriKind.RelativeOrAbsolute);

                // Window creation is queued with BeginInvoke, so it runs after this handler
                // completes.
                GetHWND();

                GUI = new GuiManager(); // not dealing in any way with GuiManager before MainWindow() instance is loaded

                
                try
                {
                    BLManager.InitCore(true);
                }
                catch (Exception)
                {
                    MessageBox.Show("Initialization of SteelSeries Engine failed. Please reinstall Engine and try again.");
                    Application.Current.Shutdown();
                    // On failure the return skips loading profile names, creating the detector and
                    // SingleInstance.Stop.
                    return;
                }
                
                BLManager.LoadSenseiProfileNames();
                AppDetector = new ApplicationActivationDetector();
                SingleInstance.Stop();

                // SHOWGUI overrides the saved state and always opens the GUI maximized.
                if (isArgumentPresent("SHOWGUI", e.Args, out argValues))
                {
                    GUI.InitGui();
                    GUI.MainGuiShow(true, WindowState.Maximized); // start processing GuiManager after Gui has been loaded
                }
                else
                {
                    // -1 keeps the GUI hidden, 0 and 1 both open it in normal state, 2 opens it
                    // maximized, and any other value shows nothing.
                    switch (ConfigClass.ConfData.GuiState)
                    {
                        case -1: // keep hidden on startup
                            break;

                        case 0: // show on 1-st monitor in normal state
                            GUI.InitGui();
                            GUI.MainGuiShow(true, WindowState.Normal);
                            break;

                        case 1: // show on the same screen as the cursor position
                            GUI.InitGui();
                            GUI.MainGuiShow(true, WindowState.Normal);
                            break;

                        case 2: // flag for maximised window
                            GUI.InitGui(); // to set rememberd window position
                            GUI.MainGuiShow(true, WindowState.Maximized);
                            break;
                    }
                }
            }
        }

        private void App_DispatcherUnhandledException_log(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            LogWriter.LogSystem(e.Exception.ToString());
        }

        /// <summary>
        /// The first argument that starts with name, ignoring case, decides the result. For name
        /// "VD", "vd=COM3" returns true with val "COM3", "VD=" returns true with val "", and "VDX"
        /// returns true with val "" because the character after the name is not '='.
        /// </summary>
        private bool isArgumentPresent(string name, string[] args, out string val)
        {
            val = "";

            foreach (var commandLineArgument in args)
            {
                if (commandLineArgument.StartsWith(name, StringComparison.InvariantCultureIgnoreCase))
                {
                    // can be in form AppName and AppName="value"
                    if (commandLineArgument.Length > name.Length)
                    {
                        if (commandLineArgument[name.Length] == '=')
                        {
                            if (commandLineArgument.Length > (name.Length + 1))
                            {
                                val = commandLineArgument.Substring(name.Length + 1);
                            }
                        }
                    }

                    return true;
                }
            }

            return false;
        }

        private void GetHWND()
        {
            if (wnd != null)
            {

            }
            else
            {
                // Queued on the dispatcher, so the window is built only after the current handler
                // finishes.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // make fake window

                    wnd = new Window()
                    {
                        Width = 0,
                        Height = 0,
                        WindowStyle = WindowStyle.None,
                        ShowActivated = false,
                        Topmost = true
                    };

                    // The helper window becomes MainWindow in place of any GUI window.
                    MainWindow = wnd;

                    wnd.Loaded += (e, t) =>
                    {
                        wnd.Visibility = Visibility.Hidden;

                        // The HwndSource is taken in Loaded, once the native handle exists, and
                        // the message hook is attached to it.
                        source = (HwndSource)HwndSource.FromDependencyObject(wnd);

                        source.AddHook(WndProcInterop);
                    };

                    wnd.Focusable = false;

                    // Show creates the native window; it is hidden right afterwards, and again in
                    // Loaded.
                    wnd.Show();

                    wnd.Visibility = Visibility.Hidden;
                }));
            }
        }

        private static IntPtr WndProcInterop(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Each message is checked on its own; the method always returns IntPtr.Zero.
            if (msg == SingleInstance.WM_SHOWFIRSTINSTANCE)
            {
                TrayWindow.ShowGui();
                handled = true;
            }

            if (msg == SingleInstance.WM_CLOSINGINSTANCE)
            {
                Application.Current.Shutdown();
                handled = true;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// WPF needs an STA thread. The constructor runs the single-instance and configuration
        /// checks before Run starts the dispatcher.
        /// </summary>
        [DebuggerNonUserCode, STAThread]
        public static void Main()
        {
            App app = new App();
            app.Run();
        }
    }
}
