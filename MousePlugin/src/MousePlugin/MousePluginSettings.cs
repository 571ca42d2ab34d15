/*
 * Holds a serializable, read-only set of plugin options: a colour as separate R, G and B values,
 * an intensity, a pulse value and an accuracy figure. The constructor fixes every value, and
 * getters are the only way to read them.
 */
using PluginAbstract;

namespace MousePlugin
{
    [System.Serializable]
    public class MousePluginSettings : PluginSettings
    {
        private readonly double accuracy;
        private readonly ushort r;
        private readonly ushort g;
        private readonly ushort b;
        private readonly ushort intencity;
        private readonly ushort pulse;

        public double Accuracy
        {
            get
            {
                return accuracy;
            }
        }

        public ushort R
        {
            get
            {
                return r;
            }
        }
       
        public ushort G
        {
            get
            {
                return g;
            }
        }
        
        public ushort B
        {
            get
            {
                return b;
            }
        }

        public ushort Intencity
        {
            get
            {
                return intencity;
            }
        }

        public ushort Pulse
        {
            get
            {
                return pulse;
            }
        }

        /// <summary>
        /// Arguments arrive as r, g, b, intencity, pulse, accuracy. Callers must keep that order,
        /// because the five ushort values cannot be told apart by type.
        /// </summary>
        public MousePluginSettings(ushort r, ushort g, ushort b, ushort intencity, ushort pulse, double accuracy)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.pulse = pulse;
            this.intencity = intencity;
            this.accuracy = accuracy;
        }
    }
}
