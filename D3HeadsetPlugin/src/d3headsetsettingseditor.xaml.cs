/*
 * WPF editor for headset settings: five mixer sliders, a preset combo box, a mic control, and
 * illumination intensity and pulsation combos. Load copies a settings object into the controls.
 * Save builds a new one from them. A user change to any control raises OnStateChange and marks the
 * editor as edited. Preset indexes 0–5 fill the sliders from fixed tables, and preset 6 means the
 * user set the sliders by hand. The flags isLoading, ignoreChangeEvent and _presetsLoading keep
 * changes made by code from being treated as user edits.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System;
using ISSPlugin;

namespace D3HeadsetPlugin.D3
{
    public partial class D3HeadsetSettingsEditor : UserControl, ISSSettingsEditor
    {
        readonly bool isD3H;
        bool _presetsLoading;
        /// <summary>
        /// The loops depend on this staying at 5 or lower, because GetSlider returns null for any
        /// index above 4.
        /// </summary>
        int nrOfMixerSliders = 5;
        bool isLoading;

        bool ignoreChangeEvent;
        bool isEdited;

        public D3HeadsetSettingsEditor(bool isD3Headset)
        {
            this.isD3H = isD3Headset;
            InitializeComponent();

            for (int i = 0; i < nrOfMixerSliders; i++)
            {
                VolumeSlider tmp = GetSlider(i);
                tmp.OnChange += slider_OnChange;
            }

            this.Loaded += (d, e) =>
            {
                // The combo's selection handler is attached only after the control has loaded.
                this.presetCmb.SelectionChanged += this.presetCmb_SelectionChanged;
            };

            this.presetCmb.Loaded += OnPresetCmbOnLoaded;
            this.micValue.OnChange += micValue_OnChange;

            illuminationIntensity.SelectionChanged += illuminationIntensity_SelectionChanged;
            illuminationPulsation.SelectionChanged += illuminationPulsation_SelectionChanged;
        }

        void OnPresetCmbOnLoaded(object sender, RoutedEventArgs e)
        {
            // isLoading makes presetCmb_SelectionChanged ignore the selection set here, so showing
            // the stored preset does not overwrite the sliders or fire a change.
            isLoading = true;
            presetCmb.SelectedIndex = Preset;
            isLoading = false;
        }

        void illuminationPulsation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FireOnChange();
        }

        void illuminationIntensity_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FireOnChange();
        }

        void micValue_OnChange(object sender, RoutedEventArgs e)
        {
            FireOnChange();
        }
        
        #region event handling

        void presetCmb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isLoading)
            {
                return;
            }
            
            ComboBox cb = (ComboBox)sender;
        
            // The selected index goes through a string because the preset tables are keyed by
            // string. With no selection the index is -1: Preset becomes -1 and no table matches,
            // so the sliders stay as they are.
            string sID = cb.SelectedIndex.ToString();
            Preset = int.Parse(sID);
            setPresetValues(sID);
            FireOnChange();
        }

        void setPresetValues(string sID)
        {
            // Each table gives the five slider values for one preset. Any other ID leaves the
            // sliders untouched.
            if (sID == "0") PresetMixer(50, 50, 50, 50, 50);
            if (sID == "1") PresetMixer(42, 50, 57, 67, 74);
            if (sID == "2") PresetMixer(67, 57, 50, 57, 54);
            if (sID == "3") PresetMixer(60, 54, 50, 54, 60);
            if (sID == "4") PresetMixer(33, 00, 84, 78, 78);
            if (sID == "5") PresetMixer(63, 70, 40, 60, 75);
        }

        void PresetMixer(int m0, int m1, int m2, int m3, int m4)
        {
            // _presetsLoading stops each slider change from switching Preset to 6, the hand-edited
            // state.
            _presetsLoading = true;
            volumeMix0.Value = m0;
            volumeMix1.Value = m1;
            volumeMix2.Value = m2;
            volumeMix3.Value = m3;
            volumeMix4.Value = m4;
            _presetsLoading = false;
        }

        void slider_OnChange(object sender, RoutedEventArgs e)
        {
            if (!_presetsLoading)
            {
                // Moving any slider by hand switches the preset to 6, so Load later restores the
                // stored mixer values instead of a table.
                Preset = 6;
                FireOnChange();
            }
        }

      

        #endregion

        #region interface methods

        #region EventHandler
       
        EventHandler onStateChange;
        public event EventHandler OnStateChange
        {
            add
            {
                lock (this)
                {
                    onStateChange += value;
                }
            }
            remove
            {
                lock (this)
                {
                    onStateChange -= value;
                }

            }

        }

        void FireOnChange()
        {
            // While Load runs, changes made by code neither mark the editor as edited nor notify
            // subscribers.
            if (ignoreChangeEvent)
            {
                return;
            }
            isEdited = true;
            if (onStateChange != null)
            {
                onStateChange(this, EventArgs.Empty);
            }
        }
        #endregion

        #endregion

        #region class methods

        VolumeSlider GetSlider(int value)
        {
            switch (value)
            {
                case 0:
                    return volumeMix0;
                case 1:
                    return volumeMix1;
                case 2:
                    return volumeMix2;
                case 3:
                    return volumeMix3;
                case 4:
                    return volumeMix4;

            }
            return null;
        }

        Dictionary<int, int> GetMixerValues()
        {
            Dictionary<int, int> result = new Dictionary<int, int>();
            for (int i = 0; i < nrOfMixerSliders; i++)
            {
                VolumeSlider tmp = GetSlider(i);
                result.Add(i, tmp.Value);
            }
            return result;
        }

        void SetMixerValues(Dictionary<int, int> mixer)
        {
            for (int i = 0; i < nrOfMixerSliders; i++)
            {
                // A band missing from the dictionary is reset to 50 rather than left at its old
                // value.
                if (mixer.ContainsKey(i))
                {
                    int value = mixer[i];
                    VolumeSlider tmp = GetSlider(i);
                    tmp.Value = value;
                }
                else
                {
                    VolumeSlider tmp = GetSlider(i);
                    tmp.Value = 50;
                }
            }
        }

        #endregion

        #region ISSSettingsEditor Members

        public object Save()
        {

            // Preamp is always saved as 0. Intensity and pulsation are saved as the combo boxes'
            // selected indexes.
            return new D3HeadsetSettings(GetMixerValues(), 0, Preset, Mic, Ilumination, Pulsation, isD3H);
        }

        int Pulsation
        {
            get
            {
                return illuminationPulsation.SelectedIndex;
            }
            set
            {
                illuminationPulsation.SelectedIndex = value;
            }
        }

        int Ilumination
        {
            get
            {
                return illuminationIntensity.SelectedIndex;
            }
            set
            {
                illuminationIntensity.SelectedIndex = value;
            }
        }

        int Mic
        {
            get
            {
                // Rez is unsigned, so the mic level goes through a uint cast in both directions.
                return (int)micValue.Rez;
            }
            set
            {
                micValue.Rez = (uint)value;
            }
        }

        int Preset { get; set; }

        void SelectPresetsByID(int value)
        {
            presetCmb.SelectedIndex = value;
        }

        public void Load(object settings)
        {
            D3HeadsetSettings mySettings = settings as D3HeadsetSettings;
            if (mySettings == null)
            {
                mySettings = new D3HeadsetSettings(isD3H);
                
            }

            // Both flags are set for the whole load, so no step below counts as a user edit or
            // reruns the preset handler.
            isLoading = true;
            ignoreChangeEvent = true;

            isEdited = false;

            Preset = mySettings.Preset;
            SelectPresetsByID(Preset);

            // For a table preset (e.g. 2) the sliders come from the table, not from the saved
            // mixer. Only preset 6 uses the stored Mixer values.
            if (mySettings.Preset != 6)
                setPresetValues(mySettings.Preset.ToString());
            else 
                SetMixerValues(mySettings.Mixer);

            Mic = mySettings.Mic;
            Ilumination = mySettings.Intensity;
            Pulsation = mySettings.Pulsation;

            ignoreChangeEvent = false;
            isLoading = false;
            
        }



        public bool IsEdited()
        {
            return isEdited;
        }



        public bool IsValidSaveState()
        {
            return true;
        }
        #endregion

        private void btnResetDefault_Click(object sender, RoutedEventArgs e)
        {
            // Unlike Load, the reset leaves change events on, so each control that moves raises
            // OnStateChange and marks the editor edited.
            D3HeadsetSettings defaults = new D3HeadsetSettings(isD3H);
            SetMixerValues(defaults.Mixer);
            // Preset is set after SetMixerValues because the slider changes there set it to 6.
            Preset = defaults.Preset;

            // isLoading suppresses only the combo's handler; the table is applied explicitly
            // below.
            isLoading = true;
            SelectPresetsByID(Preset);
            isLoading = false;

            if (defaults.Preset != 6)
                setPresetValues(defaults.Preset.ToString());
            else
                SetMixerValues(defaults.Mixer);

            Mic = defaults.Mic;
            Ilumination = defaults.Intensity;
            Pulsation = defaults.Pulsation;
        }
    }
}
