using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Utilities;

namespace IxreRia.BLManager.Entities
{
    public class DevicePicture
    {
        public byte[] ImageData { get; set; }
        private readonly Hotspots _hotspots;
        public List<Bitmap> Images
        {
            get
            {
                //if the picture consists of a single image
                try
                {
                    // ImageData is first tried as one whole image; if that decode throws, it is
                    // read as a sequence of length-prefixed pages.
                    return new List<Bitmap> { Utils.ByteArrayToImage(ImageData) };
                }
                catch { }

                //if the picture consists of multiple images (pages)
                List<Bitmap> result = new List<Bitmap>();

                MemoryStream ms = new MemoryStream(ImageData);
                BinaryReader br = new BinaryReader(ms);
                // Each page is a 4-byte Int32 length followed by that many image bytes, so i
                // advances by 4 + len per page. Example: pages of 100 and 200 bytes make ImageData
                // 308 bytes long.
                for (int i = 0, limit = ImageData.Length; i < limit; )
                {
                    //read length of each page
                    Int32 len = br.ReadInt32();

                    i += 4;

                    //move to the next page
                    i += len;

                    //read the image based on the length
                    byte[] imageData = br.ReadBytes(len);

                    result.Add(Utils.ByteArrayToImage(imageData));
                }
                return result;
            }
        }
        /// <summary>
        /// Created once in the constructor and exposed read-only, so callers fill this list rather
        /// than replace it.
        /// </summary>
        public Hotspots Hotspots { get { return _hotspots; } }

        public DevicePicture()
        {
            this._hotspots = new Hotspots();
        }
    }
}
