/*
 * Turns words recognized by the shared Say2Play recognizer into action callbacks for voice-command
 * triggers. The base class's Initialize override casts the generic trigger map to ZVoiceCommand
 * keys, then takes the wrapper singleton, sets its confidence from the plugin settings and
 * subscribes to its word events. Each word event is matched against the command texts, and a match
 * fires the mapped action ID. Dispose unsubscribes from the singleton.
 */
using System;
using System.Collections.Generic;
using DorviVio.CommunicationsManager.ExtendedTrigger;
using DorviVio.CommunicationsManager.Say2PlayWrapper;

namespace DorviVio.CommunicationsManager.Detectors
{
    class VoiceCommandDetector : PluginAbstract.DetectorAbstract
    {
        Say2PlayEngineWrapper wrapper;

        Dictionary<ZVoiceCommand, int> mapping;

        VoicePlugin.VoicePluginSettings VoiceSettings
        {
            get
            {
                return this.settings as VoicePlugin.VoicePluginSettings;
            }
        }

        /// <summary>
        /// Init
        /// </summary>
        /// <param name="mapping"></param>
        private void Initialize(Dictionary<ZVoiceCommand, int> mapping)
        {
            wrapper = Say2PlayEngineWrapper.GetInstance();
            
            // Requires that the shared wrapper's InitializeEngine has already run, because
            // SetConfidence goes straight to the S2P control that only that method creates.
            wrapper.SetConfidence((int)VoiceSettings.VoiceCommandRecognitionThreashold);

            // The wrapper is a process-wide singleton, so this subscription outlives the detector
            // until Dispose removes it.
            wrapper.EventHandler += wrapper_EventHandler;
            this.mapping = mapping;
        }

        /// <summary>
        /// EventHandler
        /// </summary>
        void wrapper_EventHandler(object sender, Say2PlayEngineWrapper.WordEvent e)
        {
            DetectionEventHandler(sender, (e));
        }

        /// <summary>
        /// MakeWordList
        /// </summary>
        private List<string> MakeWordList(Dictionary<ZVoiceCommand, int> mapping)
        {
            List<string> res = new List<string>();

            foreach (ZVoiceCommand command in mapping.Keys)
            {
                res.Add(command.Command);
            }
            return res;
        }

        /// <summary>
        /// Detection Event handler
        /// </summary>
        private void DetectionEventHandler(object sender, Say2PlayEngineWrapper.WordEvent word)
        {
            var str = word.Word;
            // With no action callback registered, recognized words are dropped without any
            // matching.
            if (onActionCallback != null)
            {
                foreach (ZVoiceCommand command in mapping.Keys)
                {
                    // This is an exact, case-sensitive string comparison. Because of the break,
                    // only the first key in enumeration order fires: if two commands both have the
                    // text "blue", a recognized "blue" triggers only one of them.
                    if (command.Command == str)
                    {
                        FireActionEvent(mapping[command], command);
                        break;
                    }
                }
            }
        }

        public override void Dispose()
        {
            if (wrapper != null)
            {
                // Unsubscribing here stops the singleton from calling into this detector after
                // disposal. Clearing the field makes a second Dispose a no-op.
                wrapper.EventHandler -= wrapper_EventHandler;
                wrapper = null;
            }
        }

        protected override void Initialize(Dictionary<object, int> triggers2ActionIDs)
        {
            Initialize(Convert(triggers2ActionIDs));
        }

        private Dictionary<ZVoiceCommand, int> Convert(Dictionary<object, int> triggers2ActionIDs)
        {
            Dictionary<ZVoiceCommand, int> res = new Dictionary<ZVoiceCommand, int>();

            foreach (var item in triggers2ActionIDs)
            {
                // Every trigger key must be a ZVoiceCommand, or the cast throws
                // InvalidCastException and initialization stops.
                res.Add((ZVoiceCommand) item.Key, item.Value);
            }
            return res;
        }
    }
}
