/*
 * Holds an icon image with its raw bytes and a default flag. Clone copies every field shallowly,
 * then gives the copy its own byte array, while the Bitmap stays shared between both.
 */
using System;
using System.Drawing;
using Utilities;

namespace IxreRia.BLManager.Entities
{
    public class MappingIcon
    {
        public Guid ID { get; set; }
        public Bitmap Icon { get; set; }

        private byte[] _iconData;
        public byte[] IconData
        {
            get { return _iconData; }
            set
            {
                _iconData = value;
            }
        }

        public Boolean IsDefault { get; set; }

        
        public MappingIcon Clone()
        {
            MappingIcon mi = (MappingIcon)this.MemberwiseClone();
            if (this._iconData != null)
            {
                mi.IconData = (byte[])this._iconData.Clone();
            }
            return mi;
        }
    }
}
