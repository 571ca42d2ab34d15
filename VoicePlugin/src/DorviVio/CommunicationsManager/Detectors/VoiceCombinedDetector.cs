using System.Collections.Generic;
using ISSPlugin;
using PluginAbstract;
using DorviVio.CommunicationsManager.ExtendedTrigger;
using DorviVio.ZScript.ScriptEnginePlaceholder;

namespace DorviVio.CommunicationsManager.Detectors
{
    /// <summary>
    /// The voice plug-in's detector: hands the voice commands to a VoiceCommandDetector and the
    /// voice patterns to a VoicePatternCommandDetector, each made only when the profile has
    /// triggers of its kind, and reports their actions to the host as its own.
    /// </summary>
    public class VoiceCombinedDetector : DetectorAbstract
    {
        private VoiceCommandDetector commandDetector;
        private VoicePatternCommandDetector patternDetector;

        protected override void Initialize(Dictionary<object, int> triggers2ActionIDs)
        {
            Dictionary<object, int> commands = new Dictionary<object, int>();
            Dictionary<object, int> patterns = new Dictionary<object, int>();
            foreach (var item in triggers2ActionIDs)
            {
                if (item.Key is ZVoicePatternCommand)
                {
                    patterns.Add(item.Key, item.Value);
                }
                else if (item.Key is ZVoiceCommand)
                {
                    commands.Add(item.Key, item.Value);
                }
            }

            // A profile whose settings were never saved has none; the editor shows the same
            // defaults then.
            object voiceSettings = this.settings as VoicePlugin.VoicePluginSettings ?? new VoicePlugin.VoicePluginSettings();
            OnActionEvent onAction = onActionCallback == null ? null : new OnActionEvent(detector_OnAction);

            if (commands.Count > 0)
            {
                commandDetector = new VoiceCommandDetector();
                commandDetector.Initialize(commands, null, onAction, voiceSettings, isInGameMode);
            }
            if (patterns.Count > 0)
            {
                patternDetector = new VoicePatternCommandDetector();
                patternDetector.Initialize(patterns, null, onAction, voiceSettings, isInGameMode);
            }
        }

        private void detector_OnAction(ISSDetector detector, object trigger, int action)
        {
            FireActionEvent(action, trigger);
        }

        public override void Dispose()
        {
            if (commandDetector != null)
            {
                commandDetector.Dispose();
                commandDetector = null;
            }
            if (patternDetector != null)
            {
                patternDetector.Dispose();
                patternDetector = null;
            }
        }
    }
}
