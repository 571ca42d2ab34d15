/*
 * Hosts three trigger editors in one WPF panel and shows only the one that fits the current
 * trigger. The constructor creates the pattern, command and chooser editors, subscribes to their
 * state changes and adds them to the panel. Load, or a valid save from any child, stores the
 * trigger, picks the editor for its type, shows only that editor and loads the trigger into it. A
 * child save also raises this control's OnStateChange. Save and IsValidSaveState work from the
 * currently selected child and the stored trigger.
 */
using System;
using System.Windows.Controls;
using ISSPlugin;
using PluginAbstract;
using DorviVio.ZScript.ScriptEnginePlaceholder;

namespace DorviVio.ZScript.SepparateTriggerEditors
{
    public partial class VoiceCombinedEditorControl : UserControl, IDisposable, ISSEditor
    {
        private readonly VoicePatternCommandEditorControl voicePatternCommandEditorControl1;
        private readonly VoiceCommandEditorControl voiceCommandEditorControl1;
        private readonly VoiceChooserTriggerEditorControl voiceChoiceEditorControl1;
        private ISSEditor triggerEditor;
        private SSExtendedTrigger trigger;

        public VoiceCombinedEditorControl()
        {
            InitializeComponent();
            voicePatternCommandEditorControl1 = new VoicePatternCommandEditorControl();
            voiceCommandEditorControl1 = new VoiceCommandEditorControl();
            voiceChoiceEditorControl1 = new VoiceChooserTriggerEditorControl();

            voicePatternCommandEditorControl1.OnStateChange += voicePatternCommandEditorControl1_OnStateChange;
            voiceCommandEditorControl1.OnStateChange += voiceCommandEditorControl1_OnStateChange;
            voiceChoiceEditorControl1.OnStateChange += voiceChoiceEditorControl1_OnStateChange;

            mainPanel.Children.Add(voicePatternCommandEditorControl1);
            mainPanel.Children.Add(voiceCommandEditorControl1);
            mainPanel.Children.Add(voiceChoiceEditorControl1);
        }

        private void voiceCommandEditorControl1_OnStateChange(object sender, EventArgs e)
        {
            // All three child handlers go through SaveCurrentTrigger, so a valid change in any
            // child replaces the trigger this control holds.
            SaveCurrentTrigger(voiceCommandEditorControl1);
        }

        private void voicePatternCommandEditorControl1_OnStateChange(object sender, EventArgs e)
        {
            SaveCurrentTrigger(voicePatternCommandEditorControl1);
        }

        private void voiceChoiceEditorControl1_OnStateChange(object sender, EventArgs e)
        {
            SaveCurrentTrigger(voiceChoiceEditorControl1);
        }

        private void SaveCurrentTrigger(ISSEditor editor)
        {
            // Invalid child states are ignored, leaving the stored trigger and the visible editor
            // unchanged.
            if (editor.IsValidSaveState())
            {
                trigger = (SSExtendedTrigger)editor.Save();
                // A non-null trigger saved from the chooser then selects the pattern or command
                // editor, so choosing a type switches what is shown.
                ShowCurrentEditor(trigger);
                
                if (OnStateChange != null)
                {
                    OnStateChange(this, EventArgs.Empty);
                }
            }
        }

        public void Load(Object trigger)
        {
            // A null trigger is accepted and shows the chooser. Any other non-SSExtendedTrigger
            // object makes the cast throw.
            this.trigger = (SSExtendedTrigger)trigger;
            ShowCurrentEditor(this.trigger);
        }

        private void ShowCurrentEditor(SSExtendedTrigger trigger)
        {
            triggerEditor = GetEditor(trigger);
            ShowEditor(triggerEditor as UserControl);
            triggerEditor.Load(trigger);
        }

        private void ShowEditor(UserControl userControl)
        {
            // Removing and re-adding moves the chosen control to the end of the panel's children
            // before all of them are collapsed and it alone is made visible.
            mainPanel.Children.Remove(userControl);
            mainPanel.Children.Add(userControl);
            foreach (UserControl control in mainPanel.Children)
            {
                control.Visibility = System.Windows.Visibility.Collapsed;
            }
            userControl.Visibility = System.Windows.Visibility.Visible;
        }

        private ISSEditor GetEditor(SSExtendedTrigger trigger)
        {
            // No trigger means no type is chosen yet, so the chooser is shown.
            if (trigger == null)
            {
                return voiceChoiceEditorControl1;
            }
            if (trigger is ZVoicePatternCommand)
            {
                return voicePatternCommandEditorControl1;
            }
            if (trigger is DorviVio.CommunicationsManager.ExtendedTrigger.ZVoiceCommand)
            {
                return voiceCommandEditorControl1;
            }
            // Trigger types other than the two voice types are rejected with an exception rather
            // than falling back to an editor.
            throw new Exception("Unknown editor");
        }

        #region ISSEditor Members

        public object Save()
        {
            // Needs triggerEditor to have been set by Load or a valid child change. The result
            // also becomes this control's stored trigger.
            trigger = (SSExtendedTrigger) triggerEditor.Save();
            return trigger;
        }

        public event EventHandler OnStateChange;

        public bool IsValidSaveState()
        {
            // This becomes true once any trigger has been loaded or saved, and it does not
            // re-check the child editor's state.
            return trigger != null;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Only the currently selected child editor is disposed here.
            if (triggerEditor != null)
            {
                (triggerEditor as IDisposable).Dispose();
            }
        }

        #endregion
    }
}
