/*
 * Two WPF editor controls for voice triggers, each usable by a host through ISSEditor.
 * VoiceCommandEditorControl subscribes to the shared Say2Play engine wrapper when it is
 * initialized. While the control is visible, it appends each recognised word to the command text
 * box. Load fills the box from a ZVoiceCommand, Save builds a new one from the text, and Dispose
 * unsubscribes. VoiceChooserTriggerEditorControl keeps whichever trigger was loaded or picked by
 * its two buttons and hands it back from Save. Both raise OnStateChange whenever their save state
 * may have changed, so the host can ask IsValidSaveState again.
 */
using PluginAbstract;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DorviVio.CommunicationsManager.ExtendedTrigger;
using DorviVio.ZScript.SepparateTriggerEditors;
using Say2PlayWrapper = DorviVio.CommunicationsManager.Say2PlayWrapper;


namespace DorviVio.ZScript
{
    /// <summary>
    /// Interaction logic for VoiceCommandEditorControl.xaml
    /// </summary>
    public partial class VoiceCommandEditorControl : System.Windows.Controls.UserControl, IDisposable, ISSPlugin.ISSEditor
    {
        public delegate bool NameIsValidChecker(string name);

        /// <summary>
        /// Shared engine instance from GetInstance; stays null in design mode and is cleared by
        /// Dispose.
        /// </summary>
        Say2PlayWrapper.Say2PlayEngineWrapper wrapper;

        private EventHandler<SSDoneEventArgs> doneEditing;

        /// <summary>
        /// Assigned only by CreateVoiceCommandWithName, so it stays null unless OK was clicked
        /// while a done handler was attached.
        /// </summary>
        ZVoiceCommand recognisedVoiceCommand;

        ZVoiceCommand trigger;

        private EventHandler stateChanged;

        /// <summary>
        /// Tracks the control's visibility, so words are collected only while the editor is on
        /// screen.
        /// </summary>
        private bool enabled;

        private void InitializeEngine()
        {
            // In the designer the engine is never fetched or subscribed, so wrapper stays null.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            wrapper = Say2PlayWrapper.Say2PlayEngineWrapper.GetInstance();
            // Dispose removes this handler with a fresh delegate for the same target and method,
            // which matches because delegate equality compares target and method.
            wrapper.EventHandler += new EventHandler<Say2PlayWrapper.Say2PlayEngineWrapper.WordEvent>(wrapper_EventHandler);
        }


        void wrapper_EventHandler(object sender, Say2PlayWrapper.Say2PlayEngineWrapper.WordEvent e)
        {
            DetectionEventHandler(sender, e);

        }

        private void DetectionEventHandler(object sender, Say2PlayWrapper.Say2PlayEngineWrapper.WordEvent word)
        {
            if (!enabled)
            {
                return;
            }
            string text = word.Word;
            // Words are space-separated: with "jump" already present, the word "left" gives "jump
            // left", while on an empty box it gives just "left".
            if (textBoxCommandString.Text != "")
            {
                textBoxCommandString.Text += " ";
            }
            textBoxCommandString.Text += text;
        }

        public VoiceCommandEditorControl()
        {
            InitializeComponent();

        }

        public event EventHandler<SSDoneEventArgs> ZDoneEditing
        {
            add
            {
                doneEditing += value;
            }
            remove
            {
                doneEditing -= value;
            }
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // With no subscriber, clicking OK does nothing, and the command is not even built.
            if (doneEditing != null)
            {
                // The command is built before the event is raised, so handlers can read
                // RecognisedVoiceCommand.
                CreateVoiceCommandWithName();
                doneEditing(this, new SSDoneEventArgs(System.Windows.Forms.DialogResult.OK));
            }
        }

        private void CreateVoiceCommandWithName()
        {
            recognisedVoiceCommand = new ZVoiceCommand(textBoxCommandString.Text, "");
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (doneEditing != null)
            {
                doneEditing(this, new SSDoneEventArgs(System.Windows.Forms.DialogResult.Cancel));
            }
        }

        public ZVoiceCommand RecognisedVoiceCommand
        {
            get
            {
                return recognisedVoiceCommand;
            }
        }

        private void gestureDrawingArea1_ZDrawingFinish(object sender, EventArgs e)
        {
            EnableOrDisableOkButton();
        }

        /// <summary>
        /// This touches no button itself; it raises OnStateChange so the host can query
        /// IsValidSaveState and update its controls.
        /// </summary>
        private void EnableOrDisableOkButton()
        {
            if (stateChanged != null)
            {
                stateChanged(this, EventArgs.Empty);
            }
        }

        private bool IsCommandValid()
        {
            // Only the empty string is rejected; text made only of spaces still counts as valid.
            return textBoxCommandString.Text != "";
        }

        private void textBox1_TextChanged(object sender, TextChangedEventArgs e)
        {
            EnableOrDisableOkButton();
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public void Load(object trigger)
        {
            // The argument must be a ZVoiceCommand, or the cast throws.
            this.trigger = (ZVoiceCommand)trigger;
            textBoxCommandString.Text = this.trigger.Command;
        }

        public object Save()
        {
            // Each call returns a new object built from the current text, separate from the loaded
            // trigger and from RecognisedVoiceCommand.
            return new ZVoiceCommand(textBoxCommandString.Text, "");
        }

        public event EventHandler OnStateChange
        {
            add
            {
                stateChanged += value;
            }
            remove
            {
                stateChanged -= value;
            }
        }

        public bool IsValidSaveState()
        {
            return IsCommandValid();
        }

        public void Dispose()
        {
            if (wrapper != null)
            {
                wrapper.EventHandler -= new EventHandler<Say2PlayWrapper.Say2PlayEngineWrapper.WordEvent>(wrapper_EventHandler);
            }
            wrapper = null;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            // NewValue carries the new IsVisible value as a boxed bool.
            if (((bool)e.NewValue) == true)
            {
                enabled = true;
                return;
            }
            else
            {
                enabled = false;
                return;
            }
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
            // The engine is hooked up on Initialized rather than in the constructor, after the
            // designer check is possible.
            InitializeEngine();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Clears the collected words and notifies the host, which will then see an invalid
            // save state.
            textBoxCommandString.Text = "";
            EnableOrDisableOkButton();
        }


    }
}

namespace DorviVio.ZScript.SepparateTriggerEditors
{
    /// <summary>
    /// Interaction logic for VoiceChooserTriggerEditorControl.xaml
    /// </summary>
    public partial class VoiceChooserTriggerEditorControl : System.Windows.Controls.UserControl, IDisposable, ISSPlugin.ISSEditor
    {

        /// <summary>
        /// Null until Load or one of the buttons sets it; that is what IsValidSaveState checks.
        /// </summary>
        PluginAbstract.SSExtendedTrigger trigger;

        public VoiceChooserTriggerEditorControl()
        {
            InitializeComponent();
        }



        public void Dispose()
        {

        }


        public void Load(Object trigger)
        {
            this.trigger = (PluginAbstract.SSExtendedTrigger)trigger;
        }


        public Object Save()
        {
            // Returns the held trigger as it is, which may be null.
            return trigger;
        }

        private EventHandler stateChanged;

        public event EventHandler OnStateChange
        {
            add
            {
                stateChanged += value;
            }

            remove
            {
                stateChanged -= value;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Picks a pattern command as the trigger and notifies the host that saving is now
            // possible.
            trigger = new ZScript.ScriptEnginePlaceholder.ZVoicePatternCommand();
            FireStateChangeEvent();
        }

        private void FireStateChangeEvent()
        {
            if (stateChanged != null)
            {
                stateChanged(this, EventArgs.Empty);
            }
        }

        public bool IsValidSaveState()
        {
            return (trigger != null);
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Picks a plain voice command whose command text starts empty.
            trigger = new DorviVio.CommunicationsManager.ExtendedTrigger.ZVoiceCommand("", "");
            FireStateChangeEvent();


        }
    }
}
