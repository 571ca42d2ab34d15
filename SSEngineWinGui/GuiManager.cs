using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using IxreRia;
using IxreRia.BLManager;
using IxreRia.CoverFlasher;
using IxreRia.DownloaderDB;
using IxreRia.DownloaderEngine;
using IxreRia.FirmwareFlasher;
using Localization;
using Statistics = IxreRia.BLManager.Entities.Statistics;

namespace SSEngineWinGui
{
    /// <summary>
    /// The program's GUI: the main window, the settings dialog, the update checks and the message
    /// boxes that the engine and the plug-ins show from any thread.
    /// </summary>
    public class GuiManager
    {
        public delegate void StatisticsStatusChangedEventHandler(bool newStatus);

        public delegate void CallbackCheckFinished();

        public delegate void dialogMethod();

        /// <summary>
        /// Raised when the settings dialog is closed with OK; the program stores both values.
        /// </summary>
        public delegate void SettingsSavedEventHandler(bool autoCheckUpdates, int guiState);

        /// <summary>
        /// Raised when the main window has closed.
        /// </summary>
        public static event EventHandler OnCloseWindow;

        public static event SettingsSavedEventHandler OnSettingsSaved;

        /// <summary>
        /// The main window's start-up choice that the settings dialog shows: -1 hidden, 0 normal,
        /// 1 normal on the cursor's screen, 2 maximised. The program sets it from its configuration.
        /// </summary>
        public static int GuiState;

        public event StatisticsStatusChangedEventHandler OnStatisticsStatusChange;

        public static GuiManager Instance { get; private set; }

        public static bool DialogShowing { get; private set; }

        public Window MainGui { get; private set; }

        public GuiManager()
        {
            Instance = this;
            BLManager.OnShowResultMessageBoxFromOtherThreadEvent += ShowResultMessageBoxFromOtherThread;
            BLManager.OnShowResultMessageBoxFromOtherThreadEvent2 += ShowResultMessageBoxFromOtherThread;
            BLManager.ComsManager.OnStatisticsFinished += ComsManager_OnStatisticsFinished;
            FlasherUtils.OnCheckFirmware += FlasherUtils_OnCheckFirmware;
            RomFlasherUtils.OnCheckFirmware += RomFlasherUtils_OnCheckFirmware;
        }

        /// <summary>
        /// Creates the main window, hidden, unless it exists.
        /// </summary>
        public void InitGui()
        {
            if (MainGui != null)
                return;

            MainGui = new MainWindow();
            MainGui.IsVisibleChanged += (s, e) => BLManager.IsGUIVisible = (bool)e.NewValue;
            MainGui.Closed += (s, e) =>
            {
                BLManager.IsGUIVisible = false;
                if (OnCloseWindow != null)
                    OnCloseWindow(this, EventArgs.Empty);
            };
        }

        /// <summary>
        /// Shows the main window; a minimised one comes back in its normal state.
        /// </summary>
        public void MainGuiShow()
        {
            InitGui();
            MainGuiShow(true, MainGui.WindowState == WindowState.Minimized ? WindowState.Normal : MainGui.WindowState);
        }

        public void MainGuiShow(bool activate, WindowState state)
        {
            InitGui();
            MainGui.WindowState = state;
            MainGui.Show();
            if (activate)
                MainGui.Activate();
        }

        /// <summary>
        /// Drops the closed main window so the next show creates a new one.
        /// </summary>
        public static void ClearInstance()
        {
            if (Instance != null)
                Instance.MainGui = null;
        }

        public static Window GetMainGuiFromInstance()
        {
            return Instance == null ? null : Instance.MainGui;
        }

        /// <summary>
        /// Runs the dialog unless another one runs; DialogShowing is set while it runs.
        /// </summary>
        public static void AllowOneDialog(dialogMethod method)
        {
            if (DialogShowing)
                return;

            DialogShowing = true;
            try
            {
                method();
            }
            finally
            {
                DialogShowing = false;
            }
        }

        public static void ShowSettingsDialog()
        {
            SettingsWindow settings = new SettingsWindow();
            settings.AutoCheckUpdates = BLManager.AutoCheckUpdates;
            settings.GuiState = GuiState;
            Window owner = GetMainGuiFromInstance();
            if (owner != null && owner.IsVisible)
                settings.Owner = owner;

            if (settings.ShowDialog() == true)
            {
                GuiState = settings.GuiState;
                if (OnSettingsSaved != null)
                    OnSettingsSaved(settings.AutoCheckUpdates, settings.GuiState);
            }
        }

        #region << Message boxes >>

        public static WPFMessageBoxResult ShowResultMessageBoxFromOtherThread(string message)
        {
            return ShowResultMessageBoxFromOtherThread(message, WPFMessageBoxButtons.OK, WPFMessageBoxImage.Asterisk);
        }

        public static WPFMessageBoxResult ShowResultMessageBoxFromOtherThread(string message, WPFMessageBoxButtons buttons, WPFMessageBoxImage image)
        {
            return showMessageBox(GetMainGuiFromInstance(), message, buttons, image);
        }

        public static WPFMessageBoxResult ShowResultMessageBoxFromOtherThreadError(string message)
        {
            return ShowResultMessageBoxFromOtherThread(message, WPFMessageBoxButtons.OK, WPFMessageBoxImage.Hand);
        }

        /// <summary>
        /// The numbers are those of WPFMessageBoxButtons and WPFMessageBoxImage; a number that
        /// names no YesNo gives an OK button.
        /// </summary>
        public WPFMessageBoxResult ShowResultMessageBoxFromOtherThread2(string message, int buttons, int image)
        {
            return ShowResultMessageBoxFromOtherThread(message, (WPFMessageBoxButtons)buttons, (WPFMessageBoxImage)image);
        }

        /// <summary>
        /// Shows the box on the GUI thread, whatever thread asks, and waits for the answer. The
        /// owner is used while it is visible.
        /// </summary>
        private static WPFMessageBoxResult showMessageBox(Window owner, string message, WPFMessageBoxButtons buttons, WPFMessageBoxImage image)
        {
            MessageBoxButton button = buttons == WPFMessageBoxButtons.YesNo ? MessageBoxButton.YesNo : MessageBoxButton.OK;
            MessageBoxImage icon;
            switch (image)
            {
                case WPFMessageBoxImage.Alert:
                    icon = MessageBoxImage.Warning;
                    break;
                case WPFMessageBoxImage.Hand:
                    icon = MessageBoxImage.Error;
                    break;
                default:
                    icon = MessageBoxImage.Information;
                    break;
            }

            string caption = new LString("{2483edc6-78eb-44c9-ab4f-2f0c563589e7}", "RenmeRia").Translated;
            MessageBoxResult result = MessageBoxResult.OK;
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                if (owner != null && owner.IsVisible)
                    result = MessageBox.Show(owner, message, caption, button, icon);
                else
                    result = MessageBox.Show(message, caption, button, icon);
            }));

            switch (result)
            {
                case MessageBoxResult.Yes:
                    return WPFMessageBoxResult.Yes;
                case MessageBoxResult.No:
                    return WPFMessageBoxResult.No;
                default:
                    return WPFMessageBoxResult.Ok;
            }
        }

        #endregion << Message boxes >>

        #region << Updates >>

        /// <summary>
        /// Asks the update server for a newer program on a background thread. A found update is
        /// offered to the user and, when accepted, downloaded and its setup started. A manual check
        /// also reports that nothing was found.
        /// </summary>
        public static void RunCheckForUpdateApplication(bool manual, CallbackCheckFinished callback)
        {
            Thread thread = new Thread(() =>
            {
                bool? found = UpdateClient.NewUpdateAvailable(manual);
                if (found == true)
                {
                    if (ShowResultMessageBoxFromOtherThread(new LString("{17595a81-1f6f-4777-b004-08e403ed2257}", "A new version of the program is available. Download and install it now?").Translated, WPFMessageBoxButtons.YesNo, WPFMessageBoxImage.Asterisk) == WPFMessageBoxResult.Yes)
                    {
                        if (!UpdateClient.DownloadAndApplyUpdate((progress, operation) => true))
                            ShowResultMessageBoxFromOtherThreadError(new LString("{11895dcd-095b-40ae-ac8f-3ee4e49a0ad6}", "The update could not be downloaded or started.").Translated);
                    }
                }
                else if (manual)
                {
                    ShowResultMessageBoxFromOtherThread(new LString("{66c5783e-59c7-434f-aa01-dbef84e27c8c}", "The program is up to date.").Translated);
                }

                if (callback != null)
                    callback();
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Asks the update server for database updates on a background thread. When the user
        /// accepts, they are downloaded and applied, and the program restarts. A manual check also
        /// reports that nothing was found or that the server could not be reached.
        /// </summary>
        public static void RunCheckForDBUpdate(bool manual, Window owner)
        {
            Thread thread = new Thread(() =>
            {
                bool? found = DBUpdateClient.NewUpdateAvailable(manual);
                if (found == true)
                {
                    if (showMessageBox(owner, new LString("{4f1bb68b-e685-463a-9bd5-660dbb84c601}", "Database updates are available. Download them now? The program restarts afterwards.").Translated, WPFMessageBoxButtons.YesNo, WPFMessageBoxImage.Asterisk) == WPFMessageBoxResult.Yes)
                    {
                        if (DBUpdateClient.DownloadUpdate((progress, operation) => true))
                            Application.Current.Dispatcher.Invoke((Action)DBUpdateClient.Reboot);
                        else
                            showMessageBox(owner, new LString("{daf28429-beee-4ac0-9956-4904c5cfcb4f}", "The database updates could not be downloaded.").Translated, WPFMessageBoxButtons.OK, WPFMessageBoxImage.Hand);
                    }
                }
                else if (manual)
                {
                    if (found == false)
                        showMessageBox(owner, new LString("{9cbd41af-a92e-40f4-9827-552f791f67d9}", "The database is up to date.").Translated, WPFMessageBoxButtons.OK, WPFMessageBoxImage.Asterisk);
                    else
                        showMessageBox(owner, new LString("{4638d3ed-c363-41dd-9fa3-aff86821c388}", "The update server could not be reached.").Translated, WPFMessageBoxButtons.OK, WPFMessageBoxImage.Alert);
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        #endregion << Updates >>

        #region << Statistics >>

        /// <summary>
        /// Starts recording statistics; the engine ends the recording itself after ten minutes.
        /// </summary>
        public void StartStatistics()
        {
            Statistics.StartStatistics();
            if (OnStatisticsStatusChange != null)
                OnStatisticsStatusChange(true);
        }

        /// <summary>
        /// Raised by the engine when a recording ends, on the stop's thread or, when its timer ends
        /// it, on a thread of its own. On the GUI thread, before the stop returns, the recorded
        /// events are stored as one statistics session and the listeners learn that recording
        /// stopped.
        /// </summary>
        private void ComsManager_OnStatisticsFinished(object sender, IxreRia.CommunicationsManager.CommunicationsManager.StatisticsFinishedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                if (e.StatisticsData != null)
                {
                    Statistics statistics = new Statistics();
                    statistics.Data = e.StatisticsData;
                    statistics.Save();
                }
                if (OnStatisticsStatusChange != null)
                    OnStatisticsStatusChange(false);
            }));
        }

        #endregion << Statistics >>

        #region << Firmware >>

        private static readonly object flasherBusy = new object();
        private static readonly object romFlasherBusy = new object();

        /// <summary>
        /// Raised by the engine when a connected keyboard has outdated firmware.
        /// </summary>
        private static void FlasherUtils_OnCheckFirmware(object sender, EventArgs e)
        {
            offerFirmware(flasherBusy, (dispatcher, error) => FlasherUtils.FlashFirmware((progress, operation, message) =>
            {
                if (operation == FlasherUtils.Operations.Error)
                    error(message);
                return true;
            }, dispatcher));
        }

        /// <summary>
        /// Raised by the engine when a connected device has an outdated cover ROM.
        /// </summary>
        private static void RomFlasherUtils_OnCheckFirmware(object sender, EventArgs e)
        {
            offerFirmware(romFlasherBusy, (dispatcher, error) => RomFlasherUtils.FlashFirmware((progress, operation, message) =>
            {
                if (operation == RomFlasherUtils.Operations.Error)
                    error(message);
                return true;
            }, dispatcher));
        }

        /// <summary>
        /// Asks the user on a background thread whether to update the firmware and, on yes, runs
        /// the flash there; the flasher reconnects the devices through the GUI's dispatcher, and
        /// the last error it reports is shown if it fails. While a flasher's offer runs, further
        /// checks of the same flasher, such as those of the flash's own reconnect, are skipped.
        /// </summary>
        private static void offerFirmware(object busy, Func<Dispatcher, Action<string>, bool> flash)
        {
            Dispatcher dispatcher = Application.Current.Dispatcher;
            Thread thread = new Thread(() =>
            {
                if (!Monitor.TryEnter(busy))
                    return;
                try
                {
                    if (ShowResultMessageBoxFromOtherThread(new LString("{093ca36d-5993-4f6a-9f14-3348a1909784}", "A connected device has outdated firmware. Update it now? Keep the device connected until the update ends.").Translated, WPFMessageBoxButtons.YesNo, WPFMessageBoxImage.Alert) != WPFMessageBoxResult.Yes)
                        return;

                    string error = null;
                    if (flash(dispatcher, message => error = message))
                        ShowResultMessageBoxFromOtherThread(new LString("{6cfb2020-8d0b-4e68-9549-fed701b4167b}", "The firmware was updated.").Translated);
                    else
                        ShowResultMessageBoxFromOtherThreadError(error ?? new LString("{2296b9a9-80c8-4766-863a-86363aa8a693}", "The firmware could not be updated.").Translated);
                }
                finally
                {
                    Monitor.Exit(busy);
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        #endregion << Firmware >>
    }
}
