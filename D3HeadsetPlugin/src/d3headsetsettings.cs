/*
 * Serializable set of headset settings: five mixer band levels keyed 0–4, preamp, preset index,
 * mic level, illumination intensity and pulsation. Every field except Pulsation is fixed once
 * constructed. Fields a constructor does not assign keep their initial values: mic 50, intensity
 * 3, and 0 for preamp and preset.
 */
using System;
using System.Collections.Generic;
using PluginAbstract;
using ISSPlugin;

namespace D3HeadsetPlugin.D3
{
    [Serializable]
    public class D3HeadsetSettings : PluginSettings
    {
        readonly Dictionary<int, int> mixer;
        readonly int preamp;
        readonly int preset;
        /// <summary>
        /// The mic and intensity initializers act as defaults for the constructors that don't take
        /// those values.
        /// </summary>
        readonly int mic = 50;
        readonly int intensity = 3;
        int pulsation;

        public override string ToString()
        {
            return string.Format("Headset settings Intensity:{0} Pulsation:{1}", intensity, pulsation);
        }

        public Dictionary<int, int> Mixer
        {
            get { return mixer; }
        }

        public int Preamp
        {
            get { return preamp; }
        }

        public int Preset
        {
            get { return preset; }
        }

        public int Mic
        {
            get { return mic; }
        }

        public int Intensity
        {
            get { return intensity; }
        }

        public int Pulsation
        {
            get { return pulsation; }
            set { pulsation = value; }
        }

        public D3HeadsetSettings(bool isD3Headset)
        {
            // Defaults for a new device: mixer bands all at 50 and preset 0. Pulsation is 2 for
            // the D3 variant and 0 otherwise.
            mixer = MakeDefault();
            pulsation = isD3Headset ? 2: 0;
        }

        public static Dictionary<int, int> MakeDefault()
        {
            Dictionary<int, int> defaultSettings = new Dictionary<int, int>();
            // Builds keys 0 to 4, matching the five mixer sliders the settings editor reads and
            // writes.
            for (int i = 0; i < 5; i++)
            {
                defaultSettings.Add(i, 50);
            }

            return defaultSettings;
        }

        /// <summary>
        /// This overload and the next keep preamp at 0 and mic at 50, and take pulsation from the
        /// argument rather than from the variant flag.
        /// </summary>
        public D3HeadsetSettings(Dictionary<int, int> mixer, int intensity, int pulsation, bool isD3Headset)
        {
            this.mixer = mixer;
            this.intensity = intensity;
            this.pulsation = pulsation;
        }

        public D3HeadsetSettings(Dictionary<int, int> mixer, int preset, int intensity, int pulsation, bool isD3Headset)
        {
            this.mixer = mixer;
            this.preset = preset;
            this.intensity = intensity;
            this.pulsation = pulsation;
        }

        public D3HeadsetSettings(Dictionary<int, int> mixer,int preamp, int preset, int mic, int intensity, int pulsation, bool isD3Headset)
        {
            this.mixer = mixer;
            this.preamp = preamp;
            this.preset = preset;
            this.mic = mic;
            this.intensity = intensity;
            this.pulsation = pulsation;
        }
    }
}
