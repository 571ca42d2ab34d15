using System;

namespace IxreRia.BLManager.Entities
{
    /// <summary>
    /// The few columns of a profile or master profile that lists show, read without loading the
    /// whole profile.
    /// </summary>
    public struct ProfileInfoStruct
    {
        public Guid ID;
        public String Name;
        public ProfileStateEnum State;
    }
}
