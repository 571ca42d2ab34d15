/*
 * Holds a version record that cannot change after construction: a version number, an item kind and
 * a Guid id, all set by the constructor and read back through getters or as text.
 */
using System;

namespace DBUtils
{
    [Serializable]
    public class ItemVersion
    {
        private readonly int _version;
        private readonly ItemType _type;
        private readonly Guid _id;

        public enum ItemType
        {
            Driver,
            Profile,
            MasterProfile
        }

        public int Version { get { return _version; } }
        public ItemType Item { get { return _type; } }
        public Guid Id { get { return _id; } }

        public ItemVersion(int version, ItemType type, Guid id)
        {
            _version = version;
            _type = type;
            _id = id;
        }

        public override string ToString()
        {
            // Joins kind, version and id with single spaces, so a profile at version 3 prints as
            // "Profile 3 " followed by its Guid.
            return String.Format("{0} {1} {2}",_type,_version,Id);
        }
    }
}
