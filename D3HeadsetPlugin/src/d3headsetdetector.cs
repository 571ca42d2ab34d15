/*
 * Pushes the headset's mixer, preamp, mic, illumination intensity and pulsation values to the
 * driver once, when Initialize is called. It uses defaults for the D3 or non-D3 variant if no
 * settings object is given. Statistics mode and disposal do nothing.
 */
using System.Collections.Generic;
using ISSPlugin;

namespace D3HeadsetPlugin.D3 {
    public class D3HeadsetDetector : ISSDetector {
        #region variables
        readonly ISSDriverWrapper _driver;
        readonly bool isD3H = true;
        #endregion

        public D3HeadsetDetector(ISSDriverWrapper driver, bool isD3Headset)
        {
            _driver = driver;
            isD3H = isD3Headset;
        }

        public void Initialize(Dictionary<object, int> triggers2ActionIDs, OnStatisticsEvent onStatisticsCallback, OnActionEvent onActionCallback, object settings, bool isInGameMode)
        {
            // With no saved settings the detector builds defaults, so the driver still gets five
            // mixer bands at 50, mic 50 and intensity 3.
            if (settings==null)
            {
                settings = new D3HeadsetSettings(isD3H);
            }

            // An object of any other type sends nothing to the driver. Preset is not sent, because
            // the driver call takes only the resolved mixer values.
            if (settings is D3HeadsetSettings)
            {
                var modSettings = (D3HeadsetSettings)settings;
                _driver.D3HeadsetSetParams(modSettings.Mixer, modSettings.Preamp, modSettings.Mic, modSettings.Intensity, modSettings.Pulsation); 
            }
           
            
        }

        public void SetStatisticsMode(bool mode)
        {
            
        }

        public void Dispose()
        {
        }
    }
}
