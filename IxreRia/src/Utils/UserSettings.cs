using System;
using System.Configuration;

namespace IxreRia.Utils
{
    /// <summary>
    /// Choices remembered for the Windows user between runs: the master profile and the device
    /// last selected. Each change is saved at once in the user's settings file.
    /// </summary>
    public static class UserSettings
    {
        private static readonly Store store = new Store();

        public static Guid LastSelectedProfile
        {
            get { return store.LastSelectedProfile; }
            set
            {
                store.LastSelectedProfile = value;
                store.Save();
            }
        }

        public static Guid LastSelectedDevice
        {
            get { return store.LastSelectedDevice; }
            set
            {
                store.LastSelectedDevice = value;
                store.Save();
            }
        }

        private sealed class Store : ApplicationSettingsBase
        {
            [UserScopedSetting]
            [DefaultSettingValue("00000000-0000-0000-0000-000000000000")]
            public Guid LastSelectedProfile
            {
                get { return (Guid)this["LastSelectedProfile"]; }
                set { this["LastSelectedProfile"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("00000000-0000-0000-0000-000000000000")]
            public Guid LastSelectedDevice
            {
                get { return (Guid)this["LastSelectedDevice"]; }
                set { this["LastSelectedDevice"] = value; }
            }
        }
    }
}
