/*
 * Builds and runs the application's notification-area icon and its context menu, and uses this
 * window as the place where tray events from BLManager and GuiManager are handled. The constructor
 * creates the icon and menu, fills in translated texts, subscribes to BLManager and statistics
 * events, and starts a silent update check if auto-check is enabled. Tray status events swap the
 * embedded icon and tooltip. A one-second timer blinks the icon while statistics are on. The exit,
 * restart and external-exit paths each hide the icon before ending the process so it does not
 * linger in the tray.
 */
using Localization;
using Microsoft.Win32;
using IxreRia;
using IxreRia.BLManager;
using IxreRia.Utils;
using SSEngineWinGui;
using RenmeRia.Balloon;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;

namespace RenmeRia
{
  public partial class TrayWindow : Window
  {
    private const string SENSEIMETAFILE = "SenseiDevice.meta";
    private readonly DispatcherTimer TMR = new DispatcherTimer();
    public NotifyIcon AppNotifyIcon;
    private readonly ContextMenuStrip ctxTrayMenu;
    private readonly ToolStripMenuItem mnuShowGUI;
    private readonly ToolStripSeparator mnuSeparator;
    private readonly ToolStripMenuItem mnuExit;
    private readonly ToolStripMenuItem mnuAbout;
    private readonly ToolStripMenuItem mnuUpdates;
    private readonly ToolStripMenuItem mnuCheckBinaryUpdates;
    private readonly ToolStripMenuItem mnuCheckProfileUpdates;
    private readonly ToolStripMenuItem mnuAutoCheckUpdates;
    private readonly ToolStripMenuItem mnuSettings;
    private readonly ToolStripMenuItem mnuSSEFix;
    private ToolStripSeparator mnuSeparator2;
    private ToolStripMenuItem mnuUpdateAutoCheck;
    private ToolStripMenuItem mnuD3;
    private readonly ToolStripMenuItem mnuLogOn;
    private readonly ToolStripMenuItem mnuLogoff;
    private readonly ToolStripMenuItem mnuGetAllIds;
    private readonly ToolStripMenuItem mnuLoadTranslation;
    private int LangID = 1033;
    private bool iconWithRecordingOn;
    private System.Threading.Thread t;

    /// <summary>
    /// Recomputed on every read, so the main menu entry follows the current language after a change
    /// instead of keeping the text from start-up.
    /// </summary>
    private string configManager
    {
      get
      {
        return new LString("{80c389e9-d8fd-4c6f-a09e-4fb4ebd0b655}", "Open SteelSeries Engine").Translated;
      }
    }

    /// <summary>
    /// Sets up the tray icon, menu and event wiring in this order: the menu items must exist before
    /// UpdatePopupTranslation runs, because that method writes Text on every one of them.
    /// </summary>
    public TrayWindow()
    {
        this.InitializeComponent();
        Translator.LanguageChanged += new EventHandler(this.OnTranslatorLanguageChanged);
        this.AppNotifyIcon = new NotifyIcon();
        this.AppNotifyIcon.DoubleClick += new EventHandler(this.AppNotifyIcon_DoubleClick);
        // The main icon comes from a resource embedded in the executing assembly. Setting Visible
        // puts it in the tray at once, before the menu is attached.
        this.AppNotifyIcon.Icon = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("RenmeRia.Icons.Main.ico"));
        this.AppNotifyIcon.Visible = true;
        this.ctxTrayMenu = new ContextMenuStrip();
        this.ctxTrayMenu.Items.Clear();
        this.mnuShowGUI = new ToolStripMenuItem();
        // Bold marks the entry that a double-click on the icon also triggers.
        this.mnuShowGUI.Font = new Font(this.mnuShowGUI.Font, System.Drawing.FontStyle.Bold);
        this.mnuShowGUI.Click += new EventHandler(this.mnuShowGUI_Click);
        this.ctxTrayMenu.Items.Add((ToolStripItem)this.mnuShowGUI);
        this.mnuSeparator = new ToolStripSeparator();
        this.ctxTrayMenu.Items.Add((ToolStripItem)this.mnuSeparator);
        this.mnuUpdates = new ToolStripMenuItem();
        this.mnuUpdates.Text = new LString("{cc6482e0-9caa-4265-b5bf-ff8a61d2a8de}", "Updates...").Translated;
        this.ctxTrayMenu.Items.Add((ToolStripItem)this.mnuUpdates);
        this.mnuCheckBinaryUpdates = new ToolStripMenuItem();
        this.mnuCheckBinaryUpdates.Text = new LString("{85931eb8-55f2-43c2-a154-bcfb94108af5}", "Check for application updates").Translated;
        this.mnuCheckBinaryUpdates.Click += new EventHandler(this.mnuCheckBinaryUpdates_Click);
        this.mnuUpdates.DropDown.Items.Add((ToolStripItem)this.mnuCheckBinaryUpdates);
        this.mnuCheckProfileUpdates = new ToolStripMenuItem();
        this.mnuCheckProfileUpdates.Text = new LString("{8bb7b512-27fd-4400-9987-f3fd94c2ce41}", "Check for database updates").Translated;
        this.mnuCheckProfileUpdates.Click += new EventHandler(this.mnuCheckProfileUpdates_Click);
        this.mnuUpdates.DropDown.Items.Add((ToolStripItem)this.mnuCheckProfileUpdates);
        this.mnuAutoCheckUpdates = new ToolStripMenuItem();
        this.mnuAutoCheckUpdates.Text = new LString("{9f56e829-1781-468a-b1aa-6a77ad5342d4}", "Auto-check for updates").Translated;
        // The check mark starts from BLManager's current setting, so the menu matches the
        // persisted preference from the first time it is opened.
        this.mnuAutoCheckUpdates.Checked = BLManager.AutoCheckUpdates;
        this.mnuAutoCheckUpdates.Click += new EventHandler(this.mnuAutoCheckUpdates_Click);
        this.mnuUpdates.DropDown.Items.Add((ToolStripItem)this.mnuAutoCheckUpdates);
        this.mnuSettings = new ToolStripMenuItem();
        this.mnuSettings.Click += new EventHandler(this.mnuSettings_Click);
        // Settings, About, Exit and the main entry get no text here; UpdatePopupTranslation below
        // supplies it.
        this.ctxTrayMenu.Items.Add((ToolStripItem)this.mnuSettings);
        this.mnuSSEFix = new ToolStripMenuItem();
        this.mnuSSEFix.Text = new LString("{6c6ca60e-f9f3-43b7-a145-5f027691cd37}", "Launch SteelSeries Firmware Update Tool").Translated;
        this.mnuSSEFix.Click += new EventHandler(this.mnuSSEFix_Click);
        this.ctxTrayMenu.Items.Add((ToolStripItem)this.mnuSSEFix);
        this.mnuSeparator = new ToolStripSeparator();
        this.ctxTrayMenu.Items.Add((ToolStripItem)this.mnuSeparator);
        this.mnuAbout = new ToolStripMenuItem();
        this.mnuAbout.Click += new EventHandler(this.mnuAbout_Click);
        this.ctxTrayMenu.Items.Add((ToolStripItem)this.mnuAbout);
        this.mnuExit = new ToolStripMenuItem();
        this.mnuExit.Click += new EventHandler(this.mnuExit_Click);
        this.ctxTrayMenu.Items.Add((ToolStripItem)this.mnuExit);
        // Fills every item's text before the strip is attached, so the first right-click already
        // shows translated labels.
        this.UpdatePopupTranslation();
        this.AppNotifyIcon.ContextMenuStrip = this.ctxTrayMenu;
        this.Closed += new EventHandler(this.TrayWindow_Closed);

        // Handlers are attached before UpdateNotificationIcon, so any tray notification raised by
        // that call reaches this window.
        BLManager.OnShowNotificationWindow += BLManager_OnShowNotificationWindow;
        BLManager.OnTrayNotificationChanged += BLManager_OnTrayNotificationChanged;
        BLManager.OnRebootNeeded += BLManager_OnRebootNeeded;
        BLManager.ExternalExitRequest += new OnExternalExitRequestHandler(this.BLManager_ExternalExitRequest);
        BLManager.UpdateNotificationIcon();
        // Shows the active profile name as the tooltip at start-up. The status passed is the
        // enum's zero value, so the icon changes only if that value matches one of the cases in
        // the handler.
        if (BLManager.DriverProfile != null)
            this.BLManager_OnTrayNotificationChanged(IxreRia.BLManager.BLManager.DriverProfile.Name, default(TrayIconStatus));
        // App.GUI is dereferenced here without a null check, so it has to exist before this window
        // is built, unlike ShowGui, which creates it on demand.
        App.GUI.OnStatisticsStatusChange += new GuiManager.StatisticsStatusChangedEventHandler(this.GUI_OnStatisticsStatusChange);
        this.InitSettings();
        // One-second ticks make one full blink cycle, with two icon swaps, every two seconds while
        // statistics recording is on.
        this.TMR.Interval = TimeSpan.FromMilliseconds(1000.0);
        this.TMR.Tick += new EventHandler(this.TMR_Tick);
        // Start-up check passes false, unlike the menu command, which passes true.
        if (BLManager.AutoCheckUpdates)
            GuiManager.RunCheckForUpdateApplication(false, (GuiManager.CallbackCheckFinished)null);
    }

    /// <summary>
    /// Starts an executable from the same folder as this assembly. Any failure, such as a missing
    /// file, is swallowed, so the click then has no visible effect.
    /// </summary>
    private void mnuSSEFix_Click(object sender, EventArgs e)
    {
      try
      {
        FileInfo fileInfo = new FileInfo(Assembly.GetExecutingAssembly().Location);
        string str = Path.Combine(fileInfo.DirectoryName, "SSEFix.exe");
        Process.Start(str);
      }
      catch
      {
      }
    }

    /// <summary>
    /// Flips the check mark first and then uses the new state for both the registry and BLManager.
    /// For example, unchecked to checked writes DWORD 1 under the current user's key and sets
    /// AutoCheckUpdates to true.
    /// </summary>
    private void mnuAutoCheckUpdates_Click(object sender, EventArgs e)
    {
      this.mnuAutoCheckUpdates.Checked = !this.mnuAutoCheckUpdates.Checked;
      Registry.SetValue("HKEY_CURRENT_USER\\Software\\SteelSeries\\SteelSeries Engine", "AutoUpdates", this.mnuAutoCheckUpdates.Checked ? 1 : 0);
      BLManager.AutoCheckUpdates = this.mnuAutoCheckUpdates.Checked;
    }

    /// <summary>
    /// True starts the blinking timer. False stops it and leaves the steady good icon, replacing
    /// whatever status icon was shown before.
    /// </summary>
    private void GUI_OnStatisticsStatusChange(bool newStatus)
    {
      if (newStatus)
      {
        this.TMR.Start();
      }
      else
      {
        this.TMR.Stop();
        this.AppNotifyIcon.Icon = new Icon(Assembly.GetEntryAssembly().GetManifestResourceStream("RenmeRia.Icons.good.ico"));
      }
    }

    /// <summary>
    /// Alternates between two embedded icons on each tick; the flag records which icon comes next.
    /// </summary>
    private void TMR_Tick(object sender, EventArgs e)
    {
      if (this.iconWithRecordingOn)
      {
        this.AppNotifyIcon.Icon = new Icon(Assembly.GetEntryAssembly().GetManifestResourceStream("RenmeRia.Icons.goodStat.ico"));
      }
      else
      {
        this.AppNotifyIcon.Icon = new Icon(Assembly.GetEntryAssembly().GetManifestResourceStream("RenmeRia.Icons.good.ico"));
      }
      this.iconWithRecordingOn = !this.iconWithRecordingOn;
    }

    /// <summary>
    /// Hides the icon before shutting down so no stale entry stays in the notification area after
    /// the process ends.
    /// </summary>
    private void BLManager_ExternalExitRequest()
    {
      this.AppNotifyIcon.Visible = false;
      Process.GetCurrentProcess().CloseMainWindow();
      System.Windows.Application.Current.Shutdown();
    }

    /// <summary>
    /// Restarts the application. A foreground thread waits four seconds and then launches the entry
    /// executable again.
    /// </summary>
    private void BLManager_OnRebootNeeded()
    {
      new System.Threading.Thread((System.Threading.ThreadStart)(() =>
      {
        System.Threading.Thread.Sleep(4000);
        string location = Assembly.GetEntryAssembly().Location;
        Process.Start(location);
      }))
      {
        // Foreground, so the process stays alive after Shutdown until the relaunch has happened. A
        // background thread would be killed when the application ends, and no new copy would
        // start.
        IsBackground = false
      }.Start();
      // The relaunch thread is started before shutdown begins, so the new copy starts roughly four
      // seconds later.
      Process.GetCurrentProcess().CloseMainWindow();
      System.Windows.Application.Current.Shutdown();
    }

    /// <summary>
    /// A null message leaves the tooltip unchanged, and any status outside the listed cases leaves
    /// the icon unchanged.
    /// </summary>
    private void BLManager_OnTrayNotificationChanged(string message, TrayIconStatus status)
    {
      if (message != null)
        this.AppNotifyIcon.Text = message.Length > 63 ? message.Substring(0, 63) : message;
      switch (status)
      {
        case TrayIconStatus.enable:
          this.AppNotifyIcon.Icon = new Icon(Assembly.GetEntryAssembly().GetManifestResourceStream("RenmeRia.Icons.good.ico"));
          break;
        // Both invalid-device states share one icon.
        case TrayIconStatus.invalidMouse:
        case TrayIconStatus.invalidKeyboard:
          this.AppNotifyIcon.Icon = new Icon(Assembly.GetEntryAssembly().GetManifestResourceStream("RenmeRia.Icons.some.ico"));
          break;
        case TrayIconStatus.disabled:
          this.AppNotifyIcon.Icon = new Icon(Assembly.GetEntryAssembly().GetManifestResourceStream("RenmeRia.Icons.bad.ico"));
          break;
      }
    }

    private void BLManager_OnShowNotificationWindow(string title, string message)
    {
      AppBarInfo.ShowNotificationWindow(title, message);
    }

    /// <summary>
    /// Passes true and this window as owner, unlike the silent start-up check.
    /// </summary>
    private void mnuCheckProfileUpdates_Click(object sender, EventArgs e)
    {
      GuiManager.RunCheckForDBUpdate(true, (Window)this);
    }

    private void mnuCheckBinaryUpdates_Click(object sender, EventArgs e)
    {
      GuiManager.RunCheckForUpdateApplication(true, (GuiManager.CallbackCheckFinished)null);
    }

    private void GuiManager_UpdateContextMenuStatus(object sender, EventArgs e)
    {
      if (this.ctxTrayMenu == null || System.Windows.Application.Current == null)
        return;
      this.Dispatcher.Invoke((Action)(() => this.ctxTrayMenu.Enabled = !GuiManager.DialogShowing));
    }

    /// <summary>
    /// Goes through AllowOneDialog, the same wrapper used by About and Exit.
    /// </summary>
    private void mnuSettings_Click(object sender, EventArgs e)
    {
      GuiManager.AllowOneDialog(new GuiManager.dialogMethod(() => GuiManager.ShowSettingsDialog()));
    }

    private void OnTranslatorLanguageChanged(object sender, EventArgs e)
    {
      this.UpdatePopupTranslation();
    }

    /// <summary>
    /// Runs from the constructor and again on each language change, and sets all menu texts,
    /// including the four the constructor leaves empty.
    /// </summary>
    private void UpdatePopupTranslation()
    {
      this.mnuAbout.Text = new Localization.LString("{5c9ae892-fd7f-4fba-8ebb-e25921bdd258}", "About").Translated;
      this.mnuSettings.Text = new LString("{3397E55D-BDEC-4370-94F1-12A5B0170BB9}", "Settings").Translated;
      this.mnuShowGUI.Text = this.configManager;
      this.mnuExit.Text = new Localization.LString("{b09c29f9-00ac-4e63-b157-fc8f9700ebd2}", "Exit").Translated;
      this.mnuSSEFix.Text = new LString("{6c6ca60e-f9f3-43b7-a145-5f027691cd37}", "Launch SteelSeries Firmware Update Tool").Translated;
      this.mnuUpdates.Text = new LString("{cc6482e0-9caa-4265-b5bf-ff8a61d2a8de}", "Updates...").Translated;
      this.mnuCheckBinaryUpdates.Text = new LString("{85931eb8-55f2-43c2-a154-bcfb94108af5}", "Check for application updates").Translated;
      this.mnuCheckProfileUpdates.Text = new LString("{8bb7b512-27fd-4400-9987-f3fd94c2ce41}", "Check for database updates").Translated;
      this.mnuAutoCheckUpdates.Text = new LString("{9f56e829-1781-468a-b1aa-6a77ad5342d4}", "Auto-check for updates").Translated;
    }

    private void mnuLoadTranslation_Click(object sender, EventArgs e)
    {
      // Uses the WPF file dialog, which reports its result as a nullable bool.
      Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
      openFileDialog.Filter = "Translation tab sepparated text|*.txt";
      bool? nullable = openFileDialog.ShowDialog();
      // Continues only when the dialog returned true; cancel and null both return.
      if (!nullable.GetValueOrDefault() || !nullable.HasValue)
        return;
      // Loads the chosen file as a map from string id to text and applies it to every object
      // registered with the Translator.
      Dictionary<Guid, string> fromFile = LanguageFilesUtils.LoadTranslationsFromFile(openFileDialog.FileName);
      Translator.TranslateAllRegisteredObjects(fromFile);
    }

    private void mnuGetAllIds_Click(object sender, EventArgs e)
    {
      // Puts one tab-separated "id, text" line per registered object on the clipboard, in the same
      // layout the translation loader reads.
      Dictionary<Guid, string> dictionary = Translator.IdentifyAllRegisteredObjects();
      string text = "";
      foreach (Guid key in dictionary.Keys)
        text += string.Format("{0}\t{1}\r\n", (object)key, (object)dictionary[key]);
      System.Windows.Clipboard.SetText(text);
    }

    /// <summary>
    /// Builds and shows the version dialog inside AllowOneDialog. It starts with the application
    /// version and then queries ComsManager for each supported device's firmware version.
    /// </summary>
    private void mnuAbout_Click(object sender, EventArgs e)
    {
      GuiManager.AllowOneDialog(new GuiManager.dialogMethod(() =>
      {
        string str1 = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        string str2 = string.Format(new LString("{4c4050cc-6876-488b-af67-e2ce6018e246}", "SteelSeries Engine version: {0}").Translated, (object)str1);
        int shiftVersion = BLManager.ComsManager.GetShiftVersion();
        int senseiVersion = BLManager.ComsManager.GetSenseiVersion();
        int d3Mversion = BLManager.ComsManager.GetD3MVersion();
        int kanaVersion = BLManager.ComsManager.GetKanaVersion();
        int kanaV2Version = BLManager.ComsManager.GetKanaV2Version();
        int kinzuV2Version = BLManager.ComsManager.GetKinzuV2Version();
        int kinzuV21Version = BLManager.ComsManager.GetKinzuV21Version();
        int d3Versionheadset = BLManager.ComsManager.GetD3HeadsetVersion();
        int senseiRawVersion = BLManager.ComsManager.GetSenseiRawVersion();
        int mlgSenseiVersion = BLManager.ComsManager.GetMLGSenseiVersion();
        int WoWGoldVersion = BLManager.ComsManager.GetWoWGoldVersion();
        int GW2Version = BLManager.ComsManager.GetGW2Version();
        int CODVersion = BLManager.ComsManager.GetCODVersion();
        int dota2Version = BLManager.ComsManager.GetDoTA2Version();
        int CSGOVersion = BLManager.ComsManager.GetCSGOVersion();
        int WoWMMOBaseVersion = BLManager.ComsManager.GetWoWWirelessBaseVersion();
        int WoWMMOMouseVersion = BLManager.ComsManager.GetWoWWirelessDeviceVersion();
        int ApexRawVersion = BLManager.ComsManager.GetApexRawDeviceVersion();
        int GW2KBVersion = BLManager.ComsManager.GetGW2KBDeviceVersion();
        int ApexVersion = BLManager.ComsManager.GetApexDeviceVersion();
        int WoTMouseVersion = BLManager.ComsManager.GetWoTMouseVersion();
        string FreeVersion = BLManager.ComsManager.GetFreeDeviceVersion();

        // Each device line is added only when its version is greater than zero; for example, a
        // version of 0 adds nothing, while 105 adds a new line with the label and "105". Some
        // labels are translated through LString, and others are fixed English text.
        if (shiftVersion > 0)
          str2 += string.Format("\n{0} {1}", (object)new LString("5dc1155a-a9eb-48c9-a4da-84d2f7d862bb", "Shift firmware version: ").Translated, (object)shiftVersion);
        if (senseiVersion > 0)
          str2 += string.Format("\n{0} {1}", (object)new LString("b7a8afb2-a080-4f74-8117-c0404bfb3d3f", "Sensei firmware version: ").Translated, (object)senseiVersion);
        if (mlgSenseiVersion > 0)
          str2 += string.Format("\n{0} {1}", (object)new LString("1d794d79-44ab-4568-9384-cc088aae9127", "MLG Sensei firmware version: ").Translated, (object)mlgSenseiVersion);
        if (d3Mversion > 0)
          str2 += string.Format("\n{0} {1}", (object)new LString("449db53e-e776-4f1f-8b3d-69a5f7a2d4b3", "Diablo III Mouse firmware version: ").Translated, (object)d3Mversion);
        // The headset line uses one of two labels, depending on ComsManager's connection flag, but
        // the same version number.
        if (d3Versionheadset > 0)
        {
          str2 = BLManager.ComsManager.IsSiberiaFrostConnected
              ? str2 + string.Format("\n{0} {1}", (object)new LString("cccab604-7d1b-479f-9905-8aa91ba27578", "Siberia v2 Illuminated Headset firmware version: ").Translated, (object)d3Versionheadset)
              : str2 + string.Format("\n{0} {1}", (object)new LString("f2d1de3b-1e2b-4ec8-9c58-2615c652aa81", "Diablo III Headset firmware version: ").Translated, (object)d3Versionheadset);
        }
        if (kanaVersion > 0)
          str2 += string.Format("\n{0} {1}", (object)new LString("88511376-89f0-457e-8771-dde9b86a8a45", "Kana Mouse firmware version: ").Translated, (object)kanaVersion);
        if (kanaV2Version > 0)
          str2 += string.Format("\n{0} {1}", (object)"Kana V2 Mouse firmware version: ", (object)kanaV2Version);
        if (kinzuV2Version > 0)
          str2 += string.Format("\n{0} {1}", (object)new LString("c1cba14f-eec9-4b06-b249-6bd25e5cb2c0", "KinzuV2 Mouse firmware version: ").Translated, (object)kinzuV2Version);
        if (kinzuV21Version > 0)
          str2 += string.Format("\n{0} {1}", (object)"KinzuV2 Mouse firmware version: ", (object)kinzuV21Version);
        if (senseiRawVersion > 0)
          str2 += string.Format("\n{0} {1}", (object)new LString("d4c01875-d998-488d-a011-aae5b0d0f938", "Sensei Raw Mouse firmware version: ").Translated, (object)senseiRawVersion);
        if (WoWGoldVersion > 0)
          str2 += string.Format("\n{0} {1} ", (object)new LString("df43f8b8-c1e2-4ae3-b91c-6601c326383a", "World of Warcraft® Gaming Mouse: Gold Edition firmware version: ").Translated, (object)WoWGoldVersion);
        if (GW2Version > 0)
          str2 += string.Format("\n{0} {1} ", (object)"Guild Wars 2 Mouse firmware version: ", (object)GW2Version);
        if (CODVersion > 0)
          str2 += string.Format("\n{0} {1} ", (object)"Call of Duty: Black Ops 2 Mouse firmware version: ", (object)CODVersion);
        if (dota2Version > 0)
          str2 += string.Format("\n{0} {1} ", (object)"Dota 2 Mouse firmware version: ", (object)dota2Version);
        if (CSGOVersion > 0)
          str2 += string.Format("\n{0} {1}  ", (object)"Counter-Strike: Global Offensive Mouse firmware version: ", (object)CSGOVersion);
        if (WoWMMOBaseVersion > 0)
          str2 += string.Format("\n{0} {1}  ", (object)"World of Warcraft Wireless MMO Base Station firmware version: ", (object)WoWMMOBaseVersion);
        if (WoWMMOMouseVersion > 0)
          str2 += string.Format("\n{0} {1}  ", (object)"World of Warcraft Wireless MMO Mouse firmware version: ", (object)WoWMMOMouseVersion);
        // This version is a string, so the check is for non-blank text rather than a positive
        // number.
        if (FreeVersion != null && FreeVersion.Trim() != "")
          str2 += string.Format("\n{0} {1}  ", (object)"FREE Controler firmware version: ", (object)FreeVersion);
        if (ApexRawVersion > 0)
          str2 += string.Format("\n{0} {1}  ", (object)"Apex Raw Keyboard firmware version: ", (object)ApexRawVersion);
        if (ApexVersion > 0)
          str2 += string.Format("\n{0} {1}  ", (object)"Apex Keyboard firmware version: ", (object)ApexVersion);
        if (GW2KBVersion > 0)
          str2 += string.Format("\n{0} {1}  ", (object)"Guild Wars 2 Keyboard firmware version: ", (object)GW2KBVersion);
        if (WoTMouseVersion > 0)
          str2 += string.Format("\n{0} {1}  ", (object)"World of Tanks Mouse firmware version: ", (object)WoTMouseVersion);

        Keys modifierKeys = System.Windows.Forms.Control.ModifierKeys;
        if ((modifierKeys & Keys.Control) != 0 && (modifierKeys & Keys.Shift) != 0 && (modifierKeys & Keys.Alt) != 0)
          str2 = str2 + "\n\n\n" + Encoding.Unicode.GetString(Convert.FromBase64String(""));
        // The finished text is shown in an OK message box through the helper for calls made from
        // other threads.
        GuiManager.ShowResultMessageBoxFromOtherThread(str2, WPFMessageBoxButtons.OK, WPFMessageBoxImage.Asterisk);
      }));
    }

    /// <summary>
    /// Both handlers call the same ComsManager method and differ only in the flag passed.
    /// </summary>
    private void mnuLogOn_Click(object sender, EventArgs e)
    {
      BLManager.ComsManager.SimulateUserSwith(false);
    }

    private void mnuLogoff_Click(object sender, EventArgs e)
    {
      BLManager.ComsManager.SimulateUserSwith(true);
    }

    /// <summary>
    /// Hides the icon, then sends the closing-instance message to the broadcast window handle
    /// (0xFFFF). SendMessage waits until the receiving windows have processed it, so it runs on a
    /// background thread; closing does not wait for it, and the thread does not keep the process
    /// alive.
    /// </summary>
    private void TrayWindow_Closed(object sender, EventArgs e)
    {
      this.AppNotifyIcon.Visible = false;
      new System.Threading.Thread((System.Threading.ThreadStart) (() => WinApi.SendMessage(new IntPtr((int) ushort.MaxValue), SingleInstance.WM_CLOSINGINSTANCE, IntPtr.Zero, IntPtr.Zero)))
      {
        IsBackground = true
      }.Start();
    }

    /// <summary>
    /// Behaves the same as the bold menu entry: it shows the GUI and, if auto-check is on, starts a
    /// silent update check.
    /// </summary>
    private void AppNotifyIcon_DoubleClick(object sender, EventArgs e)
    {
      TrayWindow.ShowGui();
      if (!BLManager.AutoCheckUpdates)
        return;
      GuiManager.RunCheckForUpdateApplication(false, (GuiManager.CallbackCheckFinished)null);
    }

    private void Switcher()
    {
      bool show = false;
      while (true)
      {
        if (show)
        {
          this.Dispatcher.Invoke((Action)(() => TrayWindow.ShowGui()));
        }
        else
        {
          this.Dispatcher.Invoke((Action) (() =>
          {
            if (App.GUI == null || App.GUI.MainGui == null || App.GUI.MainGui.Visibility != Visibility.Visible)
              return;
            App.GUI.MainGui.Close();
          }));
        }
        show = !show;
        System.Threading.Thread.Sleep(3000);
      }
    }

    private void mnuShowGUI_Click(object sender, EventArgs e)
    {
      TrayWindow.ShowGui();
      if (!BLManager.AutoCheckUpdates)
        return;
      GuiManager.RunCheckForUpdateApplication(false, (GuiManager.CallbackCheckFinished)null);
    }

    /// <summary>
    /// Creates the GUI manager the first time it is needed, then initialises and shows the main
    /// window. It does nothing while a dialog is open, so the main window never appears over a
    /// pending dialog.
    /// </summary>
    public static void ShowGui()
    {
      if (App.GUI == null)
        App.GUI = new GuiManager();
      if (GuiManager.DialogShowing)
        return;
      App.GUI.InitGui();
      App.GUI.MainGuiShow();
    }

    private void mnuExit_Click(object sender, EventArgs e)
    {
      // Starts as No, so if AllowOneDialog never runs the lambda, the application does not exit.
      WPFMessageBoxResult rez = WPFMessageBoxResult.No;
      GuiManager.AllowOneDialog(() => rez = GuiManager.ShowResultMessageBoxFromOtherThread(new LString("{53c25c16-557a-4bec-af18-38a4d2c2022e}", "If you quit the SteelSeries Engine the extended functionality like profiles and macros (with the exception of on-board profiles for certain devices) will stop working. Are you sure you want to proceed?").Translated, WPFMessageBoxButtons.YesNo, WPFMessageBoxImage.Hand));
      if (rez != WPFMessageBoxResult.Yes)
        return;
      if (App.GUI != null && App.GUI.MainGui != null)
      {
        // Stores the WPF WindowState as an int (0 normal, 1 minimised, 2 maximised). It stores -1
        // when no main window exists, so the saved state can tell "no GUI" apart from a real
        // window state.
        int num = (int) App.GUI.MainGui.WindowState;
        ConfigClass.ConfData.GuiState = num;
      }
      else
        ConfigClass.ConfData.GuiState = -1;
      // The configuration is saved before the window closes, and Environment.Exit then ends the
      // process without waiting for other foreground threads.
      ConfigClass.SaveConf();
      this.Close();
      this.AppNotifyIcon.Visible = false;
      System.Environment.Exit(0);
    }

    /// <summary>
    /// Asks ComsManager to run its in-game mode cleanup when this window closes.
    /// </summary>
    private void Window_Closed(object sender, EventArgs e)
    {
      BLManager.ComsManager.PerformWoWInGameModeCleanup();
    }
  }
}
