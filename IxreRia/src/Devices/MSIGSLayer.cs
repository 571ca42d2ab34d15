using System;
using System.Drawing;

namespace IxreRia.Devices
{
    /// <summary>
    /// One GS70/GS60 lighting layer: a colour mode plus every colour that any mode may use.
    /// </summary>
    [Serializable]
    public class MSIGSLayer
    {
        public MSIGSColorModeEnum ColorMode { get; set; }

        /// <summary>
        /// The zone colours of the normal, breathing and wave modes.
        /// </summary>
        public Color Z1Color { get; set; }
        public Color Z2Color { get; set; }
        public Color Z3Color { get; set; }

        /// <summary>
        /// The two colours of the dual-colour mode.
        /// </summary>
        public Color DualModeColor1 { get; set; }
        public Color DualModeColor2 { get; set; }

        /// <summary>
        /// The single colour of the gaming mode.
        /// </summary>
        public Color GamingColor { get; set; }
    }
}
