using System;
using System.Drawing;

namespace Utilities
{
   public static class ColorHelper
   {
       public static string ColorToHashlessHexString(Color color)
       {
           // ToHtml yields "#RRGGBB" for any color that has been stripped of its name, so only the
           // leading hash is removed here.
           var standardHexString = ColorToHexString(color);
           return standardHexString.Replace("#", "");
       }

       public static string ColorToHexString(Color color)
       {
           // Without this, a known color would come back from ToHtml as its name (for example
           // "Red") instead of a hex string.
           color = ColorToNamelessColor(color);
           return ColorTranslator.ToHtml(color);
       }

       /// <summary>
       ///  Clones the given color while ignoring the Name property usually associated with colors.
       ///  The Name gets offsetted if a color is identified by its wrong name.
       /// </summary>
       private static Color ColorToNamelessColor(Color color)
       {
           return Color.FromArgb(color.ToArgb());
       }
       
       /// <summary>
       /// Calculates a new color to replace the given one that is visible when drawn as black.
       /// For colors that are not very dark, this method will return the original color.
       /// </summary>
       public static Color CalculateVisibleBlack(Color color)
       {
           // keep original color if it's visible on black
           if ((color.R >= 50) || (color.G >= 50) || (color.B >= 50))
           {
               return color;
           }

           var largestComponent = Math.Max(color.R, Math.Max(color.G, color.B));
           // The largest component is below 50 here, so the byte cast cannot wrap. For example,
           // (10, 20, 5) gives an increase of 30.
           var toAdd = (byte) (50 - largestComponent);

           // The same amount is added to every channel so that the hue is kept. The result always
           // has its largest channel at exactly 50, and alpha becomes 255. For example, (10, 20,
           // 5) becomes (40, 50, 35).
           return Color.FromArgb(color.R + toAdd, color.G + toAdd, color.B + toAdd);
       }
   }
}
