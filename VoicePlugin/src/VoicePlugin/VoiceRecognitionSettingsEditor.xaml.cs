/*
 * Runs a WPF settings panel for voice recognition. It mirrors the API key and user from the shared
 * ClientDataStore singleton into text boxes. It switches between the login and logout panels and
 * enables key editing based on registration and key validity. Save packs the two slider values
 * into a VoicePluginSettings object. The host calls Load to fill the controls, Save to read them
 * back, and watches IsEdited and OnStateChange for user changes. A shared ignoreStateChange flag
 * mutes change handling while code writes into controls, so only user edits count.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ISSPlugin;
using SSEngineWinGui;
using Utilities;
using VoicePlugin.Voice;
using SSEWebClnt;
using SSEWebCommon;
using VoicePlugin.UserManagement;
using Localization;

namespace VoicePlugin
{
    /// <summary>
    /// Interaction logic for VoiceRecognitionSettingsEditor.xaml
    /// </summary>
    public partial class VoiceRecognitionSettingsEditor : UserControl, ISSSettingsEditor
    {
        /// <summary>
        /// Set by FireStateChange and cleared at the end of Load, so it reflects only changes made
        /// after the most recent Load.
        /// </summary>
        private bool isEdited;

        public VoiceRecognitionSettingsEditor()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(VoiceRecognitionSettingsEditor_Loaded);
        }
        
        private void VoiceRecognitionSettingsEditor_Loaded(object sender, RoutedEventArgs e)
        {
            // Passes onceOnly as true on load, while the login button passes false to force the
            // registration step.
            RunRegistration(true);
        }

        private void RunRegistration(bool onceOnly)
        {
            SSWebClientRegistrationUtils.CheckRegistration(onceOnly);
            // Refreshes the fields and panels after the registration step, because it may have
            // changed the stored user, key or registration state.
            CheckRegistrationState();
        }

        private void CheckRegistrationState()
        {
            // Writing Text raises apiKeyTxt_TextChanged, and the flag keeps that programmatic
            // write from counting as a user edit.
            ignoreStateChange = true;
            apiKeyTxt.Text = ClientDataStore.Instance.GetApiKey();
            userTxt.Text = ClientDataStore.Instance.GetUser();
            ignoreStateChange = false;
            CheckKeyIsValid();
        }

        private void applyBtn_Click(object sender, RoutedEventArgs e)
        {
            // Sends the stored user and password with the typed key, and stores the key locally
            // only after a Success response, so a rejected key never replaces the saved one.
            Constants.RensposeCode response = SSEWebSrvConnector.ActivateNuanceKey(ClientDataStore.Instance.GetUser(), ClientDataStore.Instance.GetPass(), apiKeyTxt.Text);
            if (response == Constants.RensposeCode.Success)
            {
                GuiManager.ShowResultMessageBoxFromOtherThread("Voice Command Module activated.\nHappy gaming!");
                ClientDataStore.Instance.SetApiKey(apiKeyTxt.Text);
            }
            else
            {
                GuiManager.Instance.ShowResultMessageBoxFromOtherThread2(new LString("{58daca6e-c002-4dc3-9b95-12da0c7cfead}", "Voice Command Module activation failed").Translated, 4, 2);
            }
            // Runs on both success and failure, so any activation attempt marks the editor as
            // edited.
            FireStateChange();
        }

        private void FireStateChange()
        {
            isEdited = true;
            if (OnStateChange != null)
            {
                OnStateChange(this, EventArgs.Empty);
            }
        }

        public object Save()
        {
            // Only the two slider values go into the settings object, because the key and the
            // disable flag are written straight to ClientDataStore elsewhere.
            return new VoicePluginSettings(delayScroll.Rez, accuracyScroll.Rez);
        }

        public void Load(object settings)
        {
            // A null or foreign settings object falls back to a default VoicePluginSettings
            // instead of failing.
            var s = settings as VoicePluginSettings;
            if(s == null)
            {
                s = new VoicePluginSettings();
            }
            // The flag covers every control write below, so scroll_change ignores them, and
            // isEdited is reset last so a fresh Load reports no edits.
            ignoreStateChange = true;
            delayScroll.Rez = s.Delay;
            accuracyScroll.Rez = s.Recognition;
            
            apiKeyTxt.Text = ClientDataStore.Instance.GetApiKey();
            // The checkbox means disabled, so it shows the inverse of the stored state.
            disableVoiceRec.IsChecked = !ClientDataStore.Instance.GetVoconState();
            CheckKeyIsValid();
            UpdateSettingsVisibility();
            ignoreStateChange = false;
            isEdited = false;
        }

        private void CheckKeyIsValid()
        {
            // Gives three outcomes: registration needed shows the login panel with editing off;
            // registered with a valid key shows logout with editing off; registered without a
            // valid key shows logout with key entry enabled.
            if (ClientDataStore.Instance.CheckNeedsRegistration())
            {
                SetEditable(false);
                loginPanel.Visibility = Visibility.Visible;
                logoutPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                loginPanel.Visibility = Visibility.Collapsed;
                logoutPanel.Visibility = Visibility.Visible;
                if (ClientDataStore.Instance.IsKeyValid())
                {
                    SetEditable(false);
                }
                else
                {
                    SetEditable(true);
                }
            }
        }

        private void SetEditable(bool newState)
        {
            // The key box and both key buttons are toggled as one group.
            apiKeyTxt.IsEnabled = newState;
            applyBtn.IsEnabled = newState;
            requestBtn.IsEnabled = newState;
        }

        public bool IsEdited()
        {
            return isEdited;
        }

        public bool IsValidSaveState()
        {
            return true;
        }

        public event EventHandler OnStateChange;

        private bool ignoreStateChange;
        private void apiKeyTxt_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(ignoreStateChange)
            {
                return;
            }
        }

        private void loginBtn_Click(object sender, RoutedEventArgs e)
        {
            RunRegistration(false);
        }

        private void logoutBtn_Click(object sender, RoutedEventArgs e)
        {
            SSWebClientRegistrationUtils.Logout();
            CheckRegistrationState();
        }

        private void scroll_change(object sender, RoutedEventArgs e)
        {
            // Slider changes made by Load are skipped, and only user moves fire a state change.
            if (ignoreStateChange)
            {
                return;
            }
            FireStateChange();
        }

        private void requestBtn_Click(object sender, RoutedEventArgs e)
        {
            // Only sends the request and reports the result; it stores nothing and does not mark
            // the editor as edited.
            Constants.RensposeCode response = SSEWebSrvConnector.RequestNuanceKey(ClientDataStore.Instance.GetUser(), ClientDataStore.Instance.GetPass());
            if (response == Constants.RensposeCode.Success)
            {
                GuiManager.ShowResultMessageBoxFromOtherThread(new LString("{14064f3b-6b9e-40f8-903e-e0058cace6cb}", "Request for Voice Command Activation key has been sent. Please check your email for response").Translated);
            }
            else
            {
                GuiManager.ShowResultMessageBoxFromOtherThread(new LString("{6f9c93c6-dd1e-4fb6-be14-3e050b7eaecf}", "Request for Voice Command Activation key failed.").Translated);
            }
        }

        private void disableVoiceRec_Checked(object sender, RoutedEventArgs e)
        {
            // Writes to the store at once rather than through Save, and does not call
            // FireStateChange, so toggling does not set isEdited.
            ClientDataStore.Instance.SetVoconState(!disableVoiceRec.IsChecked.Value);
            UpdateSettingsVisibility();
        }

        private void UpdateSettingsVisibility()
        {
            settingsPanel.Visibility = GetVisibility();
        }
        private Visibility GetVisibility()
        {
            if(disableVoiceRec.IsChecked.Value)
            {
                return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Visible;
            }
        }
        private void disableVoiceRec_Unchecked(object sender, RoutedEventArgs e)
        {
            // Uses the same logic as the Checked handler, so both directions keep the store and
            // panel visibility in step.
            ClientDataStore.Instance.SetVoconState(!disableVoiceRec.IsChecked.Value);
            UpdateSettingsVisibility();
        }
    }
}
