/*
 * Shows a MousePluginSettings in two CPI scroll controls, a polling-rate scroll and combo boxes,
 * and builds a new settings object from them on Save. Load writes the controls under an isChanging
 * guard so its own updates do not mark the editor edited; after that, any user change sets the
 * edited flag and raises OnStateChange. Stored values and control positions differ by fixed
 * offsets: combo indexes are the stored values minus one, and the polling scroll runs opposite to
 * the stored code.
 */
#region

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ISSPlugin;
using PluginAbstract;

#endregion

namespace WoWWirelessPlugin
{
    /// <summary>
    /// Interaction logic for MouseSettingsEditor.xaml
    /// </summary>
    public partial class MouseSettingsEditor : System.Windows.Controls.UserControl, ISSSettingsEditor
    {
        private bool edited;
        private EventHandler ss;
        private bool isChanging = false;

        public MouseSettingsEditor()
        {
            InitializeComponent();
            Localization.Translator.LanguageChanged += new EventHandler(Translator_LanguageChanged);
            // Scroll position 1 is the slowest rate; ConvertPollingRate turns these positions into
            // the stored code, in which 1 means 1000 Hz.
            Dictionary<uint, string> arrPolling = new Dictionary<uint, string> {
                {1, new Localization.LString("{ba0e3db9-9592-4576-bdd9-c456165d6fdf}", "125 Hz").Translated},
                {2, new Localization.LString("{77060599-c510-477f-94b8-2cfda0272e16}", "250 Hz").Translated},
                {3, new Localization.LString("{2a12e151-d08b-449f-af7c-7d94d6ad89b2}", "500 Hz").Translated},
                {4, new Localization.LString("{ccc65e6e-b21e-46ba-bc8a-d369280620ae}", "1000 Hz").Translated},
            };
            pollingRateScroll.SetValueNames(arrPolling);

            var cpiVal = new Dictionary<uint, string>();
            // Every CPI position from the control's minimum to its maximum gets a label of 100
            // times its value, so position 16 reads "1600"; both CPI scrolls share this table.
            for (uint i = cpi1Scroll.MinValue; i <= cpi1Scroll.MaxValue; i++)
                cpiVal.Add(i, (i * 100).ToString());

            cpi1Scroll.SetValueNames(cpiVal);
            cpi2Scroll.SetValueNames(cpiVal);
        }

        private void Translator_LanguageChanged(object sender, EventArgs e) {
            Dictionary<uint, string> arrPolling = new Dictionary<uint, string> {
                {1, new Localization.LString("{ba0e3db9-9592-4576-bdd9-c456165d6fdf}", "125 Hz").Translated},
                {2, new Localization.LString("{77060599-c510-477f-94b8-2cfda0272e16}", "250 Hz").Translated},
                {3, new Localization.LString("{2a12e151-d08b-449f-af7c-7d94d6ad89b2}", "500 Hz").Translated},
                {4, new Localization.LString("{ccc65e6e-b21e-46ba-bc8a-d369280620ae}", "1000 Hz").Translated},
            };
            pollingRateScroll.SetValueNames(arrPolling);

            // Re-applies the current position once the translated names are in place.
            pollingRateScroll.Rez = pollingRateScroll.Rez;
        }

        public object Save()
        {
            // Combo indexes start at 0, so 1 is added to each to give the stored value; for
            // example index 3 in the intensity box saves 4. The polling position is converted back
            // to its code.
            var result = new MousePluginSettings(GetInt(illuminationIntensity) + 1, GetInt(illuminationPulsation) + 1, cpi1Scroll.Rez, cpi2Scroll.Rez, ConvertPollingRate(pollingRateScroll.Rez), (uint)(liftDistance.SelectedIndex + 1));
            return result;
        }

        private uint GetInt(ComboBox combo)
        {
            return (uint)combo.SelectedIndex;
        }

        public void Load(object settings)
        {
            edited = false;
            var mpsSettings = settings as MousePluginSettings;
            if (mpsSettings == null)
                mpsSettings = new MousePluginSettings();

            if (mpsSettings != null)
            {
                // While this is set, the change handlers reach FireChange but it returns at once,
                // so loading neither marks the editor edited nor raises OnStateChange.
                isChanging = true;

                cpi1Scroll.Rez = mpsSettings.CPI1;
                cpi2Scroll.Rez = mpsSettings.CPI2;
                // Stored values start at 1 while combo indexes start at 0, hence the minus one
                // here and the plus one in Save.
                SetInt(illuminationIntensity, mpsSettings.LedIntensity - 1);
                SetInt(illuminationPulsation, mpsSettings.LedPulsation - 1);
                pollingRateScroll.Rez = ConvertPollingRate(mpsSettings.PollingRate);
                liftDistance.SelectedIndex = (int)mpsSettings.LiftDistance - 1;

                isChanging = false;
                
            }
        }

        private void SetInt(ComboBox cmb, uint p)
        {
            cmb.SelectedIndex = (int)p;
        }

        public event EventHandler OnStateChange
        {
            add { ss += value; }
            remove { ss -= value; }
        }

        public bool IsEdited()
        {
            return edited;
        }

        public bool IsValidSaveState()
        {
            return true;
        }

        private void scroll_change(object sender, RoutedEventArgs e)
        {
            FireChange();
        }

        private void FireChange()
        {
            if (isChanging) return;
            edited = true;
            if (ss != null)
                ss(this, EventArgs.Empty);
        }




        private void illuminationIntensity_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FireChange();
        }

        /// <summary>
        /// Maps 1 to 4, 2 to 3 and the reverse, so the same function turns positions into codes and
        /// codes into positions: position 4 (1000 Hz) gives code 1, and code 1 gives position 4.
        /// Any other input returns 0.
        /// </summary>
        private uint ConvertPollingRate(uint val)
        {
            uint result = 0;
            switch (val)
            {
                case 1 : result = 4; break;
                case 2 : result = 3; break;
                case 3 : result = 2; break;
                case 4 : result = 1; break;
            }
            return result;
        }

        private void liftDistance_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FireChange();
        }
    }
}
