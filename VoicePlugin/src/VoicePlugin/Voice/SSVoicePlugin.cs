using System.Collections.Generic;
using ISSPlugin;
using PluginAbstract;
using SSEWebClnt;
using DorviVio.CommunicationsManager.Detectors;
using DorviVio.CommunicationsManager.Say2PlayWrapper;
using DorviVio.ZScript.SepparateTriggerEditors;

namespace VoicePlugin.Voice
{
    /// <summary>
    /// The voice plug-in: triggers are voice commands (words the speech engine hears) and voice
    /// patterns (recorded sounds). It needs no device driver.
    /// </summary>
    public class SSVoicePlugin : SSAbstractPlugin
    {
        /// <summary>
        /// The speech engine is one for the whole process, and the host makes a new plug-in
        /// object each time it loads its plug-ins, so it is started once, with the class.
        /// </summary>
        static SSVoicePlugin()
        {
            Say2PlayEngineWrapper.GetInstance().InitializeEngine();
        }

        public override ISSEditor GetEditor()
        {
            return new VoiceCombinedEditorControl();
        }

        /// <summary>
        /// Word recognition follows the "Disable voice recognition" choice of the settings editor.
        /// </summary>
        public override ISSDetector GetDetector()
        {
            if (ClientDataStore.Instance.GetVoconState())
            {
                Say2PlayEngineWrapper.GetInstance().Resume();
            }
            else
            {
                Say2PlayEngineWrapper.GetInstance().Pause();
            }
            return new VoiceCombinedDetector();
        }

        public override bool TestPrerequisities(out Dictionary<int, string> testResults)
        {
            testResults = new Dictionary<int, string>();
            return true;
        }

        public override ISSSettingsEditor GetSettingsEditor()
        {
            return new VoiceRecognitionSettingsEditor();
        }

        /// <summary>
        /// No driver: the host registers the plug-in without a driver instance.
        /// </summary>
        public override string GetDriverID()
        {
            return null;
        }

        public override int InitializeDriverInstance(out string error)
        {
            error = "";
            return 0;
        }
    }
}
