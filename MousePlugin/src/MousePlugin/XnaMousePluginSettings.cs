using System;
using PluginAbstract;
using Color = System.Windows.Media.Color;

namespace MousePlugin
{
    /// <summary>
    /// One on-board profile of the mouse as the settings editor shows it and the driver stores it.
    /// Immutable; the host keeps it serialized, so the colours are held as ARGB numbers
    /// (System.Windows.Media.Color is not serializable).
    /// </summary>
    [Serializable]
    public class XnaMousePluginSettings : PluginSettings
    {
        /// <summary>
        /// Size of the LCD picture, in pixels, that the driver takes; one bit a pixel.
        /// </summary>
        public static readonly System.Drawing.Size DriverSize = new System.Drawing.Size(128, 32);

        /// <summary>
        /// A blank LCD picture.
        /// </summary>
        public static readonly byte[] DefaultBitmap = new byte[DriverSize.Width * DriverSize.Height / 8];

        /// <summary>
        /// Polling rates in Hz, indexed by the editor's polling-rate value 0..3.
        /// </summary>
        private static uint[] polligValsArr = { 125, 250, 500, 1000 };
        private const uint defaultPollingRate = 1;

        private readonly byte[] bitmap = DefaultBitmap;
        private readonly uint exactLift = 5;
        private readonly bool dcpiEnabled = false;
        private readonly uint cpiLed1On = 800;
        private readonly uint cpiLed2Off = 1600;
        private readonly uint pollingRate = defaultPollingRate;
        private readonly uint ssEtaim = 0;
        private readonly uint ssFreeMove = 0;
        private readonly uint ssExtAccel = 0;
        private readonly bool hardwareAccell = false;
        private readonly uint lcdBrightness = 10;
        private readonly uint lcdContrast = 5;
        private readonly uint illumnationIntensity = 3;
        private readonly uint illumnationPulsation = 0;
        private readonly uint wheelLedColor = 0xFFFFFFFF;
        private readonly uint logoLedColor = 0xFFFFFFFF;
        private readonly uint cpiOffLed = 0xFFFFFFFF;
        private readonly uint cpiOnLed = 0xFFFFFFFF;
        private readonly bool disableIllumination = false;

        public XnaMousePluginSettings()
        {
        }

        public XnaMousePluginSettings(byte[] bitmap, uint exactLift, bool dcpiEnabled, uint cpiLed1On, uint cpiLed2Off, uint pollingRate, uint ssEtaim, uint ssFreeMove, uint ssExtAccel, bool hardwareAccell, uint lcdBrightness, uint lcdContrast, uint illumnationIntensity, uint illumnationPulsation, Color wheelLedColor, Color logoLedColor, Color cpiOffLed, Color cpiOnLed, bool disableIllumination)
        {
            this.bitmap = bitmap;
            this.exactLift = exactLift;
            this.dcpiEnabled = dcpiEnabled;
            this.cpiLed1On = cpiLed1On;
            this.cpiLed2Off = cpiLed2Off;
            this.pollingRate = pollingRate;
            this.ssEtaim = ssEtaim;
            this.ssFreeMove = ssFreeMove;
            this.ssExtAccel = ssExtAccel;
            this.hardwareAccell = hardwareAccell;
            this.lcdBrightness = lcdBrightness;
            this.lcdContrast = lcdContrast;
            this.illumnationIntensity = illumnationIntensity;
            this.illumnationPulsation = illumnationPulsation;
            this.wheelLedColor = ToArgb(wheelLedColor);
            this.logoLedColor = ToArgb(logoLedColor);
            this.cpiOffLed = ToArgb(cpiOffLed);
            this.cpiOnLed = ToArgb(cpiOnLed);
            this.disableIllumination = disableIllumination;
        }

        public byte[] Bitmap
        {
            get { return bitmap; }
        }

        public uint ExactLift
        {
            get { return exactLift; }
        }

        public bool DcpiEnabled
        {
            get { return dcpiEnabled; }
        }

        public uint CpiLed1On
        {
            get { return cpiLed1On; }
        }

        public uint CpiLed2Off
        {
            get { return cpiLed2Off; }
        }

        /// <summary>
        /// Index into the polling-rate table, 0..3 (125, 250, 500, 1000 Hz).
        /// </summary>
        public uint PollingRate
        {
            get { return pollingRate; }
        }

        public uint SsEtaim
        {
            get { return ssEtaim; }
        }

        public uint SsFreeMove
        {
            get { return ssFreeMove; }
        }

        public uint SsExtAccel
        {
            get { return ssExtAccel; }
        }

        public bool HardwareAccell
        {
            get { return hardwareAccell; }
        }

        public uint LcdBrightness
        {
            get { return lcdBrightness; }
        }

        public uint LcdContrast
        {
            get { return lcdContrast; }
        }

        public uint Illumnationuintensity
        {
            get { return illumnationIntensity; }
        }

        public uint IllumnationPulsation
        {
            get { return illumnationPulsation; }
        }

        public Color WheelLedColor
        {
            get { return FromArgb(wheelLedColor); }
        }

        public Color LogoLedColor
        {
            get { return FromArgb(logoLedColor); }
        }

        public Color CpiOffLed
        {
            get { return FromArgb(cpiOffLed); }
        }

        public Color CpiOnLed
        {
            get { return FromArgb(cpiOnLed); }
        }

        public bool DisableIllumination
        {
            get { return disableIllumination; }
        }

        /// <summary>
        /// The polling rate in Hz, as the driver takes it.
        /// </summary>
        internal uint GetPollingRateFromArrValues()
        {
            return polligValsArr[pollingRate];
        }

        /// <summary>
        /// Turns the driver's polling rate in Hz back into the index GetPollingRateFromArrValues
        /// reads. A rate outside the table (a profile never written) gives the default index.
        /// </summary>
        internal static uint ConvertPollingRate(uint pollingRate)
        {
            int index = Array.IndexOf(polligValsArr, pollingRate);
            return index < 0 ? defaultPollingRate : (uint)index;
        }

        private static uint ToArgb(Color c)
        {
            return ((uint)c.A << 24) | ((uint)c.R << 16) | ((uint)c.G << 8) | c.B;
        }

        private static Color FromArgb(uint argb)
        {
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }
    }
}
