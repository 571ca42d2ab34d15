using System;
using System.Drawing;

namespace IxreRia.Utils
{
    /// <summary>
    /// Colours are stored in the database as their 32-bit ARGB value.
    /// </summary>
    public static class SSUtil
    {
        public static Color IntToColor(int argb)
        {
            return Color.FromArgb(argb);
        }

        public static int ColorToInt(Color color)
        {
            return color.ToArgb();
        }
    }
}
