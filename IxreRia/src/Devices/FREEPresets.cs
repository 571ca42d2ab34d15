/*
 * Turns a preset number into a ready-made control layout for a profile. Presets maps the numbers 0
 * to 3 to localized names. For one of those numbers, GetPreset builds a fresh table from control
 * GUIDs to action names, plus a fresh FREESettings with joystick options set. RemapByPreset
 * installs those settings on the profile. It then points every control in the table, on every
 * layer, at the first profile action whose name matches. An unknown number leaves the profile
 * untouched.
 */
using System;
using System.Collections.Generic;
using Localization;
using IxreRia.BLManager.Entities;
using DriverCommunication;

namespace IxreRia.Devices
{
    public class FREEPresets
    {
        /// <summary>
        /// Bundles one preset's control-to-action-name table with the settings it installs;
        /// GetPreset always replaces the Settings instance created here with its own new one.
        /// </summary>
        private class PresetDataClass
        {
            /// <summary>
            /// Keys are FreeConstants control ids; values are action names compared against
            /// ProfileAction.Name ignoring case, so "Disabled Key" is resolved the same way as any
            /// other name.
            /// </summary>
            public Dictionary<Guid, String> PresetMappings;
            public FREESettings Settings = new FREESettings();
        }

        /// <summary>
        /// Keys are the ids GetPreset accepts. Each name is read from Translated once, when the
        /// static field is first initialized, so later reads return the strings produced at that
        /// moment.
        /// </summary>
        public static Dictionary<int, String> Presets = new Dictionary<int, string>()
            {
                {0, new LString("{5344a90c-23ae-4ed3-83e0-6b935fc57691}","First Person Shooters").Translated},
                {1, new LString("{64cdb019-957c-47a5-8f5e-1da05d78fb5d}","Fighters").Translated},
                {2, new LString("{cb507fd9-44db-4a90-835f-742b8c6ee669}","Platformers").Translated},
                {3, new LString("{6494bd07-80ba-419c-8db9-ce0364746061}","Racing").Translated},
            };

        /// <summary>
        /// Hands back the shared dictionary, not a copy, so a caller that adds or removes entries
        /// changes the list for every later caller.
        /// </summary>
        public static Dictionary<int, string> GetPresets()
        {
            return Presets;
        }

        /// <summary>
        /// Returns null for any id other than 0 to 3; otherwise every call builds new dictionaries
        /// and settings, so the result can be modified without affecting later calls.
        /// </summary>
        private static PresetDataClass GetPreset(int presetID, FREESettings settings)
        {
            PresetDataClass preset = new PresetDataClass();
            // Starting from a default FREESettings means each preset differs from the defaults
            // only in the few joystick fields set in its case, whatever the profile held before.
            preset.Settings = new FREESettings();

            switch (presetID)
            {
                // This table has no HS_RJ entries, so RemapByPreset leaves each layer's
                // right-joystick directions and corners on whatever actions they already had; the
                // other three presets assign all eight.
                case 0: // First Person Shooters

                    preset.PresetMappings = new Dictionary<Guid, string>()
                    {
                        { FreeConstants.HS_LeftTrigger, "Mouse Button 2" },
                        { FreeConstants.HS_RightTrigger, "Mouse Button 1" },
                        { FreeConstants.HS_ButtonA, "Escape" },
                        { FreeConstants.HS_ButtonB, "Enter" },
                        { FreeConstants.HS_Button1, "q" },
                        { FreeConstants.HS_Button2, "e" },
                        { FreeConstants.HS_Button3, "r" },
                        { FreeConstants.HS_Button4, "Space" },
                        { FreeConstants.HS_DPad_Up, "Arrow Up" },
                        { FreeConstants.HS_DPad_Right, "Arrow Right" },
                        { FreeConstants.HS_DPad_Down, "Arrow Down" },
                        { FreeConstants.HS_DPad_Left, "Arrow Left" },

                        { FreeConstants.HS_LJ_Up, "w" },
                        { FreeConstants.HS_LJ_Right, "d" },
                        { FreeConstants.HS_LJ_Down, "s" },
                        { FreeConstants.HS_LJ_Left, "a" },

                        { FreeConstants.HS_LJ_UpperLeft, "Disabled Key" },
                        { FreeConstants.HS_LJ_UpperRight, "Disabled Key" },
                        { FreeConstants.HS_LJ_LowerLeft, "Disabled Key" },
                        { FreeConstants.HS_LJ_LowerRight, "Disabled Key" },
                    };

                    preset.Settings.LeftJoystickType = 2; // Disabled
                    preset.Settings.LeftJoystickAutoCorners = true;
                    preset.Settings.RightJoystickType = 3; // similar to Mouse
                    // Only this preset sets RightAccelerationMode; the other three leave it at the
                    // FREESettings default.
                    preset.Settings.RightAccelerationMode = 2; // none

                    break;
                // Left-stick directions repeat the d-pad arrow keys here. All eight right-stick
                // entries are given the action named "Disabled Key", as are the left-stick corners
                // in every preset.
                case 1: // Fighters

                    preset.PresetMappings = new Dictionary<Guid, string>()
                    {
                        { FreeConstants.HS_LeftTrigger, "p" },
                        { FreeConstants.HS_RightTrigger, ";" },
                        { FreeConstants.HS_ButtonA, "Escape" },
                        { FreeConstants.HS_ButtonB, "Enter" },
                        { FreeConstants.HS_Button1, "i" },
                        { FreeConstants.HS_Button2, "o" },
                        { FreeConstants.HS_Button3, "l" },
                        { FreeConstants.HS_Button4, "k" },
                        { FreeConstants.HS_DPad_Up, "Arrow Up" },
                        { FreeConstants.HS_DPad_Right, "Arrow Right" },
                        { FreeConstants.HS_DPad_Down, "Arrow Down" },
                        { FreeConstants.HS_DPad_Left, "Arrow Left" },

                        { FreeConstants.HS_LJ_Up, "Arrow Up" },
                        { FreeConstants.HS_LJ_Right, "Arrow Right" },
                        { FreeConstants.HS_LJ_Down, "Arrow Down" },
                        { FreeConstants.HS_LJ_Left, "Arrow Left" },

                        { FreeConstants.HS_LJ_UpperLeft, "Disabled Key" },
                        { FreeConstants.HS_LJ_UpperRight, "Disabled Key" },
                        { FreeConstants.HS_LJ_LowerLeft, "Disabled Key" },
                        { FreeConstants.HS_LJ_LowerRight, "Disabled Key" },

                        { FreeConstants.HS_RJ_Up, "Disabled Key" },
                        { FreeConstants.HS_RJ_Right, "Disabled Key" },
                        { FreeConstants.HS_RJ_Down, "Disabled Key" },
                        { FreeConstants.HS_RJ_Left, "Disabled Key" },
                        
                        { FreeConstants.HS_RJ_UpperLeft, "Disabled Key" },
                        { FreeConstants.HS_RJ_UpperRight, "Disabled Key" },
                        { FreeConstants.HS_RJ_LowerLeft, "Disabled Key" },
                        { FreeConstants.HS_RJ_LowerRight, "Disabled Key" },
                    };

                    preset.Settings.LeftJoystickType = 2; // Disabled
                    preset.Settings.LeftJoystickAutoCorners = true;
                    preset.Settings.RightJoystickType = 3; // similar to Mouse

                    break;
                // Right-stick directions go to single letters, while its diagonals are given the
                // action named "Disabled Key".
                case 2: // Platformers

                    preset.PresetMappings = new Dictionary<Guid, string>()
                    {
                        { FreeConstants.HS_LeftTrigger, "LeftShift" },
                        { FreeConstants.HS_RightTrigger, "Mouse Button 1" },
                        { FreeConstants.HS_ButtonA, "Escape" },
                        { FreeConstants.HS_ButtonB, "Enter" },
                        { FreeConstants.HS_Button1, "z" },
                        { FreeConstants.HS_Button2, "x" },
                        { FreeConstants.HS_Button3, "c" },
                        { FreeConstants.HS_Button4, "Space" },
                        { FreeConstants.HS_DPad_Up, "Arrow Up" },
                        { FreeConstants.HS_DPad_Right, "Arrow Right" },
                        { FreeConstants.HS_DPad_Down, "Arrow Down" },
                        { FreeConstants.HS_DPad_Left, "Arrow Left" },

                        { FreeConstants.HS_LJ_Up, "w" },
                        { FreeConstants.HS_LJ_Right, "d" },
                        { FreeConstants.HS_LJ_Down, "s" },
                        { FreeConstants.HS_LJ_Left, "a" },

                        { FreeConstants.HS_LJ_UpperLeft, "Disabled Key" },
                        { FreeConstants.HS_LJ_UpperRight, "Disabled Key" },
                        { FreeConstants.HS_LJ_LowerLeft, "Disabled Key" },
                        { FreeConstants.HS_LJ_LowerRight, "Disabled Key" },

                        { FreeConstants.HS_RJ_Up, "m" },
                        { FreeConstants.HS_RJ_Right, "e" },
                        { FreeConstants.HS_RJ_Down, "p" },
                        { FreeConstants.HS_RJ_Left, "q" },
                        
                        { FreeConstants.HS_RJ_UpperLeft, "Disabled Key" },
                        { FreeConstants.HS_RJ_UpperRight, "Disabled Key" },
                        { FreeConstants.HS_RJ_LowerLeft, "Disabled Key" },
                        { FreeConstants.HS_RJ_LowerRight, "Disabled Key" },
                    };

                    preset.Settings.LeftJoystickType = 2; // Disabled
                    preset.Settings.LeftJoystickAutoCorners = true;
                    preset.Settings.RightJoystickType = 1; // Keyboard DPad

                    break;
                // Both triggers map to modifier keys and the right-stick directions go to
                // navigation keys, with RightJoystickType set to the same value as the platformer
                // preset.
                case 3: // Racing

                    preset.PresetMappings = new Dictionary<Guid, string>()
                    {
                        { FreeConstants.HS_LeftTrigger, "LeftControl" },
                        { FreeConstants.HS_RightTrigger, "LeftShift" },
                        { FreeConstants.HS_ButtonA, "Escape" },
                        { FreeConstants.HS_ButtonB, "Enter" },
                        { FreeConstants.HS_Button1, "c" },
                        { FreeConstants.HS_Button2, "a" },
                        { FreeConstants.HS_Button3, "Space" },
                        { FreeConstants.HS_Button4, "z" },
                        { FreeConstants.HS_DPad_Up, "Arrow Up" },
                        { FreeConstants.HS_DPad_Right, "Arrow Right" },
                        { FreeConstants.HS_DPad_Down, "Arrow Down" },
                        { FreeConstants.HS_DPad_Left, "Arrow Left" },

                        { FreeConstants.HS_LJ_Up, "Arrow Up" },
                        { FreeConstants.HS_LJ_Right, "Arrow Right" },
                        { FreeConstants.HS_LJ_Down, "Arrow Down" },
                        { FreeConstants.HS_LJ_Left, "Arrow Left" },

                        { FreeConstants.HS_LJ_UpperLeft, "Disabled Key" },
                        { FreeConstants.HS_LJ_UpperRight, "Disabled Key" },
                        { FreeConstants.HS_LJ_LowerLeft, "Disabled Key" },
                        { FreeConstants.HS_LJ_LowerRight, "Disabled Key" },

                        { FreeConstants.HS_RJ_Up, "Home" },
                        { FreeConstants.HS_RJ_Right, "PageDown" },
                        { FreeConstants.HS_RJ_Down, "End" },
                        { FreeConstants.HS_RJ_Left, "Delete" },
                        
                        { FreeConstants.HS_RJ_UpperLeft, "Disabled Key" },
                        { FreeConstants.HS_RJ_UpperRight, "Disabled Key" },
                        { FreeConstants.HS_RJ_LowerLeft, "Disabled Key" },
                        { FreeConstants.HS_RJ_LowerRight, "Disabled Key" },
                    };

                    preset.Settings.LeftJoystickType = 2; // Disabled
                    preset.Settings.LeftJoystickAutoCorners = true;
                    preset.Settings.RightJoystickType = 1; // Keyboard DPad

                    break;
                // Returning here skips the shared return below, so unknown ids yield null and
                // RemapByPreset stops before changing anything.
                default:
                    return null;
            }

            return preset;
        }

        /// <summary>
        /// Applies the new settings to the profile.
        /// </summary>
        public static void RemapByPreset(Profile profile, int presetId)
        {
            PresetDataClass presetData = GetPreset(presetId, profile.Settings as FREESettings);
            // An unrecognized id ends the call here with the profile's settings and mappings
            // untouched.
            if (presetData == null)
            {
                return;
            }
                
            // The whole settings object is swapped, not merged. Any FREESettings value a user
            // tuned that this preset does not set, such as RightAccelerationMode for presets 1 to
            // 3, falls back to its default.
            profile.Settings = presetData.Settings;

            // Actions are collected once up front, and the same list is searched for every mapping
            // and layer.
            var allActions = profile.GetAllActions();
            // The loops nest mapping, then layer, then action, so work grows with their product:
            // the fighter table's 28 mappings over 2 layers with 100 actions is at most 5,600 name
            // comparisons.
            foreach (KeyValuePair<Guid, String> presetMapping in presetData.PresetMappings)
            {
                // Every layer receives the same assignment because the preset does not tell layers
                // apart; layers.Key is passed back to the indexer along with the control id.
                foreach (KeyValuePair<Int32, Mappings> layers in profile.Layers)
                {
                    foreach (ProfileAction action in allActions)
                    {
                        // The comparison ignores case and culture, so an action named "SPACE"
                        // matches "Space". If no action has the name, the control keeps its old
                        // action and is not marked dirty.
                        if (action.Name.Equals(presetMapping.Value, StringComparison.InvariantCultureIgnoreCase))
                        {
                            layers.Value[presetMapping.Key, layers.Key].Action = action;
                            // Set only after the new action is in place, and only for entries
                            // whose name found a match.
                            layers.Value[presetMapping.Key, layers.Key].IsDirty = true;
                            // Stops at the first matching action, so when several actions share a
                            // name, the earliest in GetAllActions order wins.
                            break;
                        }
                    }
                }
            }
        }
    }
}
