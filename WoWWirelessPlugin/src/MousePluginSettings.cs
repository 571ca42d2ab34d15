/*
 * Holds the mouse's stored settings as read-only values fixed at construction, with defaults used
 * by the parameterless constructor. Polling rate is kept as a code where 1 means 1000 Hz and 4
 * means 125 Hz, and two helpers translate that code through the tables below.
 */
#region

using System;
using PluginAbstract;

#endregion

namespace WoWWirelessPlugin
{
    [Serializable]
    public class MousePluginSettings : PluginSettings
    {
        /// <summary>
        /// Both tables are indexed by 4 - pollingRate, as the stored code 4 is 125 Hz. For example,
        /// the default 1 reads 1 from this one and 1000 from the next.
        /// </summary>
        private static uint[] polligArr = { 4, 3, 2, 1 };
        private static uint[] polligValsArr = { 125, 250, 500, 1000 };
        /// <summary>
        /// Defaults are LED intensity 4, pulsation 1, CPI codes 16 and 32, polling code 1 and lift
        /// distance 3; the editor shows CPI codes times 100, so 16 appears as 1600.
        /// </summary>
        private readonly uint ledIntensity = 4;
        private readonly uint ledPulsation = 1;
        private readonly uint cpi1 = 16;
        private readonly uint cpi2 = 32;
        private readonly uint pollingRate = 1;
        private readonly uint liftDistance = 3;
        public uint LedIntensity {
            get { return ledIntensity; }
        }

        public uint LedPulsation {
            get { return ledPulsation; }
        }

        public uint CPI1 {
            get { return cpi1; }
        }

        public uint CPI2 {
            get { return cpi2; }
        }

        public uint PollingRate {
            get { return pollingRate; }
        }

        public uint LiftDistance {
            get { return liftDistance; }
        }

        public MousePluginSettings()
        {
        }

        public MousePluginSettings(uint ledIntensity, uint ledPulsation, uint cpi1, uint cpi2, uint pollingRate, uint liftDistance)
        {
            this.ledIntensity = ledIntensity;
            this.ledPulsation = ledPulsation;
            this.cpi1 = cpi1;
            this.cpi2 = cpi2;
            this.pollingRate = pollingRate;
            this.liftDistance = liftDistance;
        }

        /// <summary>
        /// For code 4 the index is 0, giving 125 from this table and 4 from the other.
        /// </summary>
        internal uint GetPollingRateFromArrValues()
        {
            return polligValsArr[polligArr.Length - pollingRate];
        }
        internal uint GetPollingRateFromArr()
        {
            return polligArr[polligArr.Length - pollingRate];
        }
    }
}
