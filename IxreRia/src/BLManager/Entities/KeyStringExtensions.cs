using System;
using System.Linq;

namespace IxreRia.BLManager.Entities
{
    /// <summary>
    /// The key codes of a hotspot are stored in one text column as numbers joined by '|', in the
    /// same way as the coordinates. For example, { 224, 4 } is stored as "224|4".
    /// </summary>
    public static class KeyStringExtensions
    {
        public static int[] ConvertKeyStringToArray(this string keys)
        {
            return keys.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(int.Parse)
                .ToArray();
        }

        public static string ConvertKeyArrayToString(this int[] keys)
        {
            return string.Join("|", keys);
        }
    }
}
