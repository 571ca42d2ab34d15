using System.IO;
using System.IO.Compression;

namespace DBUtils
{
    /// <summary>
    /// GZip packing of the XML that DBUtils exchanges between databases.
    /// </summary>
    public static class Compressor
    {
        public enum CompressionLevel
        {
            Fast
        }

        public static byte[] compress(byte[] data, CompressionLevel level)
        {
            using (var ms = new MemoryStream())
            {
                using (var gz = new GZipStream(ms, System.IO.Compression.CompressionLevel.Fastest))
                {
                    gz.Write(data, 0, data.Length);
                }
                return ms.ToArray();
            }
        }

        public static byte[] decompress(byte[] data)
        {
            using (var gz = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var ms = new MemoryStream())
            {
                gz.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
