using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ISSPlugin;
using IxreRia;
using IxreRia.BLManager;
using IxreRia.BLManager.Entities;
using Localization;
using Microsoft.Win32;

namespace SSEngineWinGui
{
    /// <summary>
    /// The main window: the profile sets, the connected devices and, for the selected set and
    /// device, the editors of the device's plug-in.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The selected set, loaded for the selected device: its Profile is what the editors edit.
        /// </summary>
        private MasterProfile editedSet;
        private ISSSettingsEditor settingsEditor;
        private ISSEditor triggerEditor;
        private ISSHardwareProfiles hardwareProfiles;
        private bool filling;

        public MainWindow()
        {
            InitializeComponent();
            BLManager.OnReloadDeviceListEvent += BLManager_OnReloadDeviceListEvent;
            Closed += (s, e) => BLManager.OnReloadDeviceListEvent -= BLManager_OnReloadDeviceListEvent;
            GuiManager.Instance.OnStatisticsStatusChange += GuiManager_OnStatisticsStatusChange;
            Closed += (s, e) => GuiManager.Instance.OnStatisticsStatusChange -= GuiManager_OnStatisticsStatusChange;
            GuiManager_OnStatisticsStatusChange(Statistics.CheckIsRecordingState());
            fillLists(BLManager.DriverProfile == null ? Guid.Empty : BLManager.DriverProfile.ID);
        }

        /// <summary>
        /// Raised by the engine, on its own thread, when a device connects or disconnects.
        /// </summary>
        private void BLManager_OnReloadDeviceListEvent()
        {
            Dispatcher.BeginInvoke((System.Action)(() => fillLists(selectedSetId())));
        }

        #region << Statistics >>

        /// <summary>
        /// Raised by GuiManager, on the GUI thread, when statistics recording starts or ends.
        /// </summary>
        private void GuiManager_OnStatisticsStatusChange(bool newStatus)
        {
            statisticsButton.Content = newStatus ? new LString("{e47576bc-015b-4c4b-b7b7-12a433bbeeff}", "Stop statistics").Translated : new LString("{dc503a70-8550-499d-a591-a741b7632dd5}", "Start statistics").Translated;
        }

        /// <summary>
        /// Stops the running recording, which the engine hands to GuiManager to store, or starts one.
        /// </summary>
        private void statisticsButton_Click(object sender, RoutedEventArgs e)
        {
            if (Statistics.CheckIsRecordingState())
                Statistics.FinishStatistics();
            else
                GuiManager.Instance.StartStatistics();
        }

        #endregion << Statistics >>

        #region << Lists >>

        /// <summary>
        /// Lists the sets of the connected devices, the active one marked, and the connected
        /// devices; selects the given set and keeps the selected device while it is connected.
        /// </summary>
        private void fillLists(Guid setToSelect)
        {
            Guid deviceToSelect = selectedDeviceId();
            filling = true;

            setsList.Items.Clear();
            foreach (ProfileInfoStruct info in MasterProfile.GetMasterProfilesForConnectedDevices())
            {
                ListBoxItem item = new ListBoxItem();
                item.Tag = info;
                setsList.Items.Add(item);
                if (info.ID == setToSelect)
                    setsList.SelectedItem = item;
            }
            markActive();

            devicesList.Items.Clear();
            foreach (DeviceInfoStruct device in BLManager.ConnectedDevices)
            {
                devicesList.Items.Add(device);
                if (device.ID == deviceToSelect)
                    devicesList.SelectedIndex = devicesList.Items.Count - 1;
            }
            if (devicesList.SelectedIndex < 0 && devicesList.Items.Count > 0)
                devicesList.SelectedIndex = 0;

            filling = false;
            ListBoxItem selected = setsList.SelectedItem as ListBoxItem;
            setNameBox.Text = selected == null ? "" : ((ProfileInfoStruct)selected.Tag).Name;
            loadEditors();
        }

        /// <summary>
        /// Writes each set's name, with a mark on the set the devices run (BLManager.DriverProfile).
        /// </summary>
        private void markActive()
        {
            foreach (ListBoxItem item in setsList.Items)
            {
                ProfileInfoStruct info = (ProfileInfoStruct)item.Tag;
                bool active = BLManager.DriverProfile != null && BLManager.DriverProfile.ID == info.ID;
                item.Content = active ? string.Format(new LString("{cbe42d7e-d623-4c2e-aee9-6962270a007c}", "{0}  (active)").Translated, info.Name) : info.Name;
            }
        }

        private Guid selectedSetId()
        {
            ListBoxItem item = setsList.SelectedItem as ListBoxItem;
            return item == null ? Guid.Empty : ((ProfileInfoStruct)item.Tag).ID;
        }

        /// <summary>
        /// The selected device, or the first connected one; Guid.Empty when none is connected.
        /// </summary>
        private Guid selectedDeviceId()
        {
            if (devicesList.SelectedItem != null)
                return ((DeviceInfoStruct)devicesList.SelectedItem).ID;
            if (devicesList.Items.Count > 0)
                return ((DeviceInfoStruct)devicesList.Items[0]).ID;
            return Guid.Empty;
        }

        private void setsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (filling)
                return;
            ListBoxItem selected = setsList.SelectedItem as ListBoxItem;
            setNameBox.Text = selected == null ? "" : ((ProfileInfoStruct)selected.Tag).Name;
            loadEditors();
        }

        private void devicesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (filling)
                return;
            loadEditors();
        }

        #endregion << Lists >>

        #region << Plug-in editors >>

        /// <summary>
        /// Loads the selected set for the selected device and shows its plug-in's settings editor
        /// with the profile's settings and, where the plug-in has one, its trigger editor with the
        /// profile's custom triggers. Devices without a plug-in show nothing.
        /// </summary>
        private void loadEditors()
        {
            editedSet = null;
            settingsEditor = null;
            triggerEditor = null;
            hardwareProfiles = null;
            settingsHost.Content = null;
            triggerHost.Content = null;
            saveButton.IsEnabled = false;
            triggersPanel.Visibility = Visibility.Collapsed;
            hardwarePanel.Visibility = Visibility.Collapsed;
            appsBox.Text = "";

            Guid setId = selectedSetId();
            if (setId == Guid.Empty || devicesList.SelectedItem == null)
                return;

            DeviceInfoStruct device = (DeviceInfoStruct)devicesList.SelectedItem;
            editedSet = new MasterProfile(setId, device.ID);
            appsBox.Text = string.Join(Environment.NewLine, editedSet.ActivationApps);

            ISSPlugin.ISSPlugin plugin;
            if (!BLManager.Plugins.TryGetValue(device.PhysicalID, out plugin))
                return;

            ISSSettingsEditor editor = plugin.GetSettingsEditor();
            if (editor != null)
            {
                settingsEditor = editor;
                settingsHost.Content = editor;
                editor.Load(editedSet.Profile.Settings);
                editor.OnStateChange += (s, e) => saveButton.IsEnabled = editor.IsEdited() && editor.IsValidSaveState();
                hardwareProfiles = plugin as ISSHardwareProfiles;
                if (hardwareProfiles != null)
                {
                    hardwarePanel.Visibility = Visibility.Visible;
                    hardwareProfileBox.ItemsSource = BLManager.SenseiProfileNames;
                    hardwareProfileBox.SelectedIndex = 0;
                }
            }

            ISSEditor trigEditor = plugin.GetEditor();
            if (trigEditor != null)
            {
                triggerEditor = trigEditor;
                triggersPanel.Visibility = Visibility.Visible;
                triggerHost.Content = trigEditor;
                trigEditor.Load(null);
                trigEditor.OnStateChange += (s, e) => updateAddTrigger();
                actionsBox.ItemsSource = editedSet.Profile.GetAllActions();
                triggersList.ItemsSource = editedSet.Profile.CustomTriggers;
                triggerNameBox.Text = "";
                updateAddTrigger();
            }
        }

        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            if (!canChange())
                return;

            editedSet.Profile.Settings = settingsEditor.Save();
            if (applySet())
            {
                settingsEditor.Load(editedSet.Profile.Settings);
                saveButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Shows the device's own profile of the chosen number (BLManager.SenseiProfileNames, read
        /// from the device on connect) in the settings editor.
        /// </summary>
        private void readButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                settingsEditor.Load(hardwareProfiles.GetProfileSettings((int)hardwareProfileBox.SelectedValue));
            }
            catch (Exception)
            {
                GuiManager.ShowResultMessageBoxFromOtherThreadError(new LString("{4e99cc06-85b0-4b00-bb30-7939da38647f}", "The on-board profile could not be read from the device.").Translated);
            }
        }

        /// <summary>
        /// Writes the settings the editor holds into the device's own profile of the chosen number.
        /// </summary>
        private void writeButton_Click(object sender, RoutedEventArgs e)
        {
            hardwareProfiles.SetProfileSettings((int)hardwareProfileBox.SelectedValue, settingsEditor.Save());
        }

        private void updateAddTrigger()
        {
            addTriggerButton.IsEnabled = triggerEditor != null && triggerEditor.IsValidSaveState()
                && actionsBox.SelectedItem != null && triggerNameBox.Text.Trim() != "";
        }

        private void triggerNameBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            updateAddTrigger();
        }

        private void actionsBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            updateAddTrigger();
        }

        /// <summary>
        /// The trigger the editor holds becomes a custom trigger of the profile, running the
        /// chosen action's lists, and the set is saved and applied.
        /// </summary>
        private void addTriggerButton_Click(object sender, RoutedEventArgs e)
        {
            if (!canChange())
                return;

            IxreRia.BLManager.Entities.Action action = (IxreRia.BLManager.Entities.Action)actionsBox.SelectedItem;
            CustomTrigger trigger = new CustomTrigger(editedSet.Profile);
            trigger.Name = triggerNameBox.Text.Trim();
            trigger.TriggerData = triggerEditor.Save();
            trigger.Action = action.ActionLists == null ? null : action.ActionLists.Combine();
            editedSet.Profile.CustomTriggers.Add(trigger);

            if (applySet())
            {
                triggersList.Items.Refresh();
                triggerNameBox.Text = "";
                triggerEditor.Load(null);
                updateAddTrigger();
            }
        }

        /// <summary>
        /// A profile that comes with the program is never written (Profile.Save), so it is not
        /// changed here either.
        /// </summary>
        private bool canChange()
        {
            if (editedSet.Profile.State != ProfileStateEnum.Default)
                return true;

            GuiManager.ShowResultMessageBoxFromOtherThread(new LString("{0d5cf925-8ebc-4b9d-8dfb-192277657be6}", "This profile set comes with the program and cannot be changed. Copy it and change the copy.").Translated);
            return false;
        }

        /// <summary>
        /// Saves the edited set and makes it the active one, which sends its mappings, custom
        /// triggers and settings to the devices and their detectors.
        /// </summary>
        private bool applySet()
        {
            if (!editedSet.Save())
            {
                GuiManager.ShowResultMessageBoxFromOtherThreadError(new LString("{86d51d26-9a08-414a-b874-11f1051b781f}", "The profile set could not be saved.").Translated);
                return false;
            }

            activate(editedSet);
            return true;
        }

        #endregion << Plug-in editors >>

        #region << Profile sets >>

        /// <summary>
        /// The user's choice also ends an automatic switch, so leaving the program that caused it
        /// does not switch back.
        /// </summary>
        private void activate(MasterProfile set)
        {
            set.SetActive(true);
            BLManager.PreviousProfile = null;
            markActive();
        }

        private string setName()
        {
            string name = setNameBox.Text.Trim();
            return name == "" ? new LString("{b7131a22-0d51-410b-9bd4-04d9df322e79}", "New profile set").Translated : name;
        }

        private void activateButton_Click(object sender, RoutedEventArgs e)
        {
            Guid setId = selectedSetId();
            if (setId == Guid.Empty)
                return;

            activate(new MasterProfile(setId, selectedDeviceId()));
        }

        private void newButton_Click(object sender, RoutedEventArgs e)
        {
            Guid deviceId = selectedDeviceId();
            if (deviceId == Guid.Empty)
                return;

            MasterProfile set = MasterProfile.CreateMasterProfile(deviceId);
            set.Name = setName();
            set.Profile.Name = set.Name;
            if (set.Save())
                fillLists(set.ID);
            else
                GuiManager.ShowResultMessageBoxFromOtherThreadError(new LString("{1a137712-77e3-4163-af50-247723ec4912}", "The profile set could not be created.").Translated);
        }

        private void copyButton_Click(object sender, RoutedEventArgs e)
        {
            Guid setId = selectedSetId();
            if (setId == Guid.Empty)
                return;

            string name = setName();
            Guid copyId = MasterProfile.CreateCopy(setId, selectedDeviceId(), ref name);
            if (copyId != Guid.Empty)
                fillLists(copyId);
            else
                GuiManager.ShowResultMessageBoxFromOtherThreadError(new LString("{d6ebb361-3ab9-4a80-8606-0836290e0dc2}", "The profile set could not be copied.").Translated);
        }

        private void renameButton_Click(object sender, RoutedEventArgs e)
        {
            Guid setId = selectedSetId();
            if (setId == Guid.Empty)
                return;

            MasterProfile set = new MasterProfile(setId, selectedDeviceId());
            set.Name = setName();
            if (set.Save())
                fillLists(setId);
            else
                GuiManager.ShowResultMessageBoxFromOtherThreadError(new LString("{6939838f-2086-4d98-9740-6ee807fd114c}", "The profile set could not be renamed.").Translated);
        }

        /// <summary>
        /// Stores the programs, one file name a line, whose coming to the foreground switches to
        /// the set (ApplicationActivationDetector).
        /// </summary>
        private void appsButton_Click(object sender, RoutedEventArgs e)
        {
            if (editedSet == null)
                return;

            editedSet.ActivationApps = appsBox.Text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(app => app.Trim()).Where(app => app != "").ToList();
            if (!editedSet.Save())
                GuiManager.ShowResultMessageBoxFromOtherThreadError(new LString("{86d51d26-9a08-414a-b874-11f1051b781f}", "The profile set could not be saved.").Translated);
        }

        private void deleteButton_Click(object sender, RoutedEventArgs e)
        {
            Guid setId = selectedSetId();
            if (setId == Guid.Empty)
                return;

            if (GuiManager.ShowResultMessageBoxFromOtherThread(string.Format(new LString("{ad18e605-3cf7-46ac-b7f7-b3554b1de239}", "Delete the profile set {0}?").Translated, setNameBox.Text), WPFMessageBoxButtons.YesNo, WPFMessageBoxImage.Alert) != WPFMessageBoxResult.Yes)
                return;

            if (MasterProfile.Delete(setId))
                fillLists(Guid.Empty);
            else
                GuiManager.ShowResultMessageBoxFromOtherThreadError(new LString("{b5f9c84c-3807-434c-aef8-e1bf1f07ef1e}", "The profile set could not be deleted. Sets that come with the program cannot be deleted.").Translated);
        }

        private void exportButton_Click(object sender, RoutedEventArgs e)
        {
            Guid setId = selectedSetId();
            if (setId == Guid.Empty)
                return;

            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = new LString("{0bdc2d6f-49ef-4929-868d-15cf8ffda603}", "Profile set (*.set)|*.set|All files (*.*)|*.*").Translated;
            dialog.FileName = setNameBox.Text;
            if (dialog.ShowDialog(this) == true)
                File.WriteAllBytes(dialog.FileName, MasterProfile.Export(setId));
        }

        private void importButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = new LString("{0bdc2d6f-49ef-4929-868d-15cf8ffda603}", "Profile set (*.set)|*.set|All files (*.*)|*.*").Translated;
            if (dialog.ShowDialog(this) != true)
                return;

            Guid setId;
            if (MasterProfile.Import(File.ReadAllBytes(dialog.FileName), out setId))
                fillLists(setId);
            else
                GuiManager.ShowResultMessageBoxFromOtherThreadError(new LString("{8046ad75-aaee-45d6-b592-bba4d8a72037}", "The file could not be imported.").Translated);
        }

        #endregion << Profile sets >>
    }
}
