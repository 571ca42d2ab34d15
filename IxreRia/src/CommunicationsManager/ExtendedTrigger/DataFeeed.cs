/*
 * Bundles one device's trigger configuration into read-only fields: hardware id, custom triggers,
 * key mappings, hotspot mappings, settings, activation actions and a game-mode flag. Every value
 * is set once in a constructor and is then only exposed through getters. The collections are
 * stored as the references passed in, so later changes a caller makes to those lists or
 * dictionaries show through the getters.
 */
using System;
using System.Collections.Generic;
using IxreRia.Actions;
using IxreRia.BLManager.Entities;
using IxreRia.MivoVex;

namespace IxreRia.CommunicationsManager.ExtendedTrigger
{
    public class DataFeeed
    {
        private readonly DeviceCoverID _hardwareID;
        private readonly List<CustomTrigger> _customTriggers;
        private readonly List<Mapping> _keyMappings;
        /// <summary>
        /// Maps a key mapping to the Guid of its hotspot; the short constructor supplies an empty
        /// dictionary here.
        /// </summary>
        private readonly Dictionary<Mapping, Guid> _hotspots;
        private readonly bool _isInGameMode;
        private readonly object _settings;
        private readonly ActionList _activationActions;

        public DeviceCoverID HardwareID
        {
            get { return _hardwareID; }
        }

        public List<CustomTrigger> CustomTriggers
        {
            get { return _customTriggers; }
        }

        public List<Mapping> KeyMappings
        {
            get { return _keyMappings; }
        }

        public Dictionary<Mapping, Guid> Hotspots
        {
            get { return _hotspots; }
        }

        public bool IsInGameMode
        {
            get { return _isInGameMode; }
        }

        public object Settings
        {
            get { return _settings; }
        }

        public ActionList ActivationActions
        {
            get { return _activationActions; }
        }

        /// <summary>
        /// Shortcut for callers without activation actions or hotspots: it delegates to the full
        /// constructor with a new empty ActionList, an empty hotspot dictionary and game mode off.
        /// </summary>
        public DataFeeed(string hardwareID, List<CustomTrigger> customTriggers, List<Mapping> keyMappings, object settings)
            : this(hardwareID, new ActionList(), customTriggers, keyMappings, new System.Collections.Generic.Dictionary<Mapping, Guid>(), settings, false)
        {
        }

        public DataFeeed(string hardwareID, 
                         ActionList activationActions, 
                         List<CustomTrigger> customTriggers, 
                         List<Mapping> keyMappings, 
                         Dictionary<Mapping, Guid> hotspotMappings,
                         object settings, 
                         bool isInGameMode)
        {
            _activationActions = activationActions;
            _customTriggers = customTriggers;
            _keyMappings = keyMappings;
            // The raw string is wrapped in a new DeviceCoverID here, so HardwareID returns that
            // wrapper, not the string that was passed in.
            _hardwareID = new DeviceCoverID(hardwareID);
            _settings = settings;
            _hotspots = hotspotMappings;
            _isInGameMode = isInGameMode;
        }
    }
}
