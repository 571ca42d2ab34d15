/*
 * Serializable settings for one lighting layer: a color mode plus zone, dual-mode and gaming
 * colors.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Drawing;
using Utilities;

namespace IxreRia.Devices
{
	[Serializable]
	public class MSIGT72Layer
	{
		public MSIGT72ColorModeEnum ColorMode { get; set; }

		public Color Z1And4Color { get; set; }
		public Color Z2Color { get; set; }
		public Color Z3Color { get; set; }
		public Color Z5And6Color { get; set; }
		public Color Z7Color { get; set; }

		public Color DualModeColor1 { get; set; }
		public Color DualModeColor2 { get; set; }
		public Color GamingColor { get; set; }

		private Color calculateVisibleBlack(Color color)
		{
			if (color.R < 50 && color.G < 50 && color.B < 50)
			{
				byte maxRGBvalue = Math.Max(color.R, Math.Max(color.G, color.B));
				// Raises all channels equally so the largest reaches 50, keeping their spacing;
				// e.g. (10, 20, 30) becomes (30, 40, 50).
				byte correct = (byte)(50 - maxRGBvalue);
				return Color.FromArgb(color.R + correct, color.G + correct, color.B + correct);
			}
			return color;
		}
	}
}
