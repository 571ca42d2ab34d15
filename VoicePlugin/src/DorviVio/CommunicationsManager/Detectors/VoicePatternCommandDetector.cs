/*
 * Drives a VoicePatternEngine built from pattern-command triggers and turns its detections into
 * action callbacks. Initialize converts the trigger map, creates the engine with the keys and the
 * pattern threshold from settings, subscribes to its three events, and keeps the map for looking
 * up action IDs. The recording, byte-count, ignore-pattern and Stop members pass straight through
 * to that engine. Every member that touches the engine therefore needs Initialize to have run
 * first.
 */
using System;
using System.Collections.Generic;
using ISSPlugin;
using PluginAbstract;
using DorviVio.CommunicationsManager.ExtendedTrigger;
using DorviVio.ZScript.ScriptEnginePlaceholder;
using DorviVio.ZScript.VoicePatterWrapper;

namespace DorviVio.CommunicationsManager.Detectors
{
    public class VoicePatternCommandDetector : DetectorAbstract
    {
        /// <summary>
        /// Re-raised from the engine with this detector as the sender.
        /// </summary>
        public event EventHandler<VoicePatternEngine.PatternDebugEvent> OnPatternSimilarityCheckDebug;

        /// <summary>
        /// Re-raised with the engine's own sender, unlike OnPatternSimilarityCheckDebug.
        /// </summary>
        public event EventHandler<VoicePatternEngine.PatternDebugEvent> OnPatternHyphothesis;

        private Dictionary<ZVoicePatternCommand, int> _mapping;
        private VoicePatternEngine _engine;


        void engine_OnPatternHyphothesis(object sender, VoicePatternEngine.PatternDebugEvent e)
        {
            if (OnPatternHyphothesis != null)
            {
                OnPatternHyphothesis(sender, e);
            }
        }

        public void StartRecording()
        {
            _engine.StartRecording();
        }

        public List<short[]> FinishRecording()
        {
            return _engine.FinishRecording();
        }

        private VoicePlugin.VoicePluginSettings VoiceSettings
        {
            get
            {
                return this.settings as VoicePlugin.VoicePluginSettings;
            }
        }

        void engine_OnPatternSimilarityCheckDebug(object sender, VoicePatternEngine.PatternDebugEvent e)
        {
            if (OnPatternSimilarityCheckDebug != null)
            {
                OnPatternSimilarityCheckDebug(this, e);
            }
        }


        /// <summary>
        /// Copies the keys into a new list, so the engine receives its own collection rather than a
        /// live view of the dictionary's keys.
        /// </summary>
        private IEnumerable<ZVoicePatternCommand> Convert(Dictionary<ZVoicePatternCommand, int> valueCollection)
        {
            List<ZVoicePatternCommand> res = new List<ZVoicePatternCommand>();
            foreach (var item in valueCollection.Keys)
            {
                res.Add(item);
            }
            return res;

        }

        private void engine_OnPatternDetect(object sender, VoicePatternEngine.PatternEvent e)
        {
            if (onActionCallback != null)
            {
                // The engine is built from exactly this map's keys, so detected commands are
                // expected to be keys. A command outside the map would make the indexer throw
                // KeyNotFoundException.
                int actionID = _mapping[e.DetectedCommand];
                var trigger = e.DetectedCommand;
                onActionCallback(this, trigger, actionID);
            }
        }

        /// <summary>
        /// Delegates to the engine, so it needs Initialize to have created it.
        /// </summary>
        public long BytesReceived
        {
            get { return _engine.BytesReceived; }
        }

        /// <summary>
        /// Disposal only stops the engine through Stop.
        /// </summary>
        public override void Dispose()
        {
            Stop();
        }

        public void Stop()
        {
            // The IsWorking check lets Stop be called on an idle engine, so calling Stop and then
            // Dispose is allowed.
            if (_engine.IsWorking())
            {
                _engine.Stop();
            }
        }

        public void Initialize(Dictionary<ZVoicePatternCommand, int> triggers2ActionIDs)
        {
            // The Convert result is copied into a fresh List before it is handed to the engine
            // constructor.
            _engine = new VoicePatternEngine(new List<ZVoicePatternCommand>(Convert(triggers2ActionIDs)), VoiceSettings.VoicePatternRecognitionThreashold);
            _engine.OnPatternDetect += engine_OnPatternDetect;
            _engine.OnPatternSimilarityCheckDebug += engine_OnPatternSimilarityCheckDebug;
            _engine.OnPatternHyphothesis += engine_OnPatternHyphothesis;

            _mapping = triggers2ActionIDs;
        }

        protected override void Initialize(Dictionary<object, int> triggers2ActionIDs)
        {
            Initialize(Convert(triggers2ActionIDs));
        }

        private Dictionary<ZVoicePatternCommand, int> Convert(Dictionary<object, int> triggers2ActionIDs)
        {
            Dictionary<ZVoicePatternCommand, int> res = new Dictionary<ZVoicePatternCommand, int>();

            foreach (var item in triggers2ActionIDs)
            {
                // Each key must be a ZVoicePatternCommand, otherwise the cast throws
                // InvalidCastException.
                res.Add((ZVoicePatternCommand)item.Key, item.Value);
            }
            return res;
        }

        public void SetIgnorePattern(ZVoicePatternCommand zVoicePatternCommand)
        {
            _engine.SetIgnorePattern(zVoicePatternCommand);
        }
    }
}
