using System.Collections.Generic;
using DriverCommunication;
using D3HeadsetPlugin;
using D3HeadsetPlugin.D3;
using Xunit;
using KK = KKMousePlugin;
using WoW = WoWWirelessPlugin;

namespace RenmeRia.Tests
{
    /// <summary>
    /// The device plug-ins joined to the driver stand-in as BLManager.LoadPlugins joins them:
    /// DriverInstance is the driver, DeviceID the device's hardware id. A profile feeds its
    /// settings through the detector's Initialize; what reaches the driver is read back from
    /// the stand-in.
    /// </summary>
    public class PluginTests
    {
        const string WoWWirelessID = @"USB\VID_1038&PID_1330";
        const string HeadsetID = "VID_1038&PID_8888";
        const string KKID = "VID_1038&PID_1364";
        const string KKV2ID = "VID_1038&PID_137A";

        static BusDriverWrapper Driver
        {
            get { return BusDriverWrapper.BusDriverInstance; }
        }

        static T Join<T>(T plugin, string deviceID) where T : ISSPlugin.ISSPlugin
        {
            plugin.DriverInstance = BusDriverWrapper.BusDriverInstance;
            plugin.DeviceID = deviceID;
            return plugin;
        }

        /// <summary>
        /// Feeds settings to a new detector of the plug-in and returns the arguments of the
        /// driver call, or null when the call was not made.
        /// </summary>
        static object[] Feed(ISSPlugin.ISSPlugin plugin, object settings, string call, bool isInGameMode = false)
        {
            Driver.LastParams.Remove(call);
            plugin.GetDetector().Initialize(new Dictionary<object, int>(), null, null, settings, isInGameMode);
            return Sent(call);
        }

        static object[] Sent(string call)
        {
            object[] args;
            return Driver.LastParams.TryGetValue(call, out args) ? args : null;
        }

        [Fact]
        public void WoWWireless_DetectorSendsSettingsOrDefaultsToConnectedDevice()
        {
            MousePluginTests.WithDevices(handles =>
            {
                var plugin = Join(new WoW.Plugin(), WoWWirelessID);

                object[] sent = Feed(plugin, new WoW.MousePluginSettings(2, 3, 12, 24, 4, 1), "WoWWirelessSetParams", true);
                Assert.Equal(new object[] { 12u, 24u, 2u, 3u, 4u, 1u, true }, sent);
                // The stored code 4 is 125 Hz, as the editor shows it; the default 1 is 1000 Hz.
                Assert.Equal(125u, new WoW.MousePluginSettings(2, 3, 12, 24, 4, 1).GetPollingRateFromArrValues());
                Assert.Equal(1000u, new WoW.MousePluginSettings().GetPollingRateFromArrValues());

                var defaults = new WoW.MousePluginSettings();
                sent = Feed(plugin, null, "WoWWirelessSetParams");
                Assert.Equal(new object[] { defaults.CPI1, defaults.CPI2, defaults.LedIntensity, defaults.LedPulsation, defaults.PollingRate, defaults.LiftDistance, false }, sent);
            }, MousePluginTests.NoVendorDevice, WoWWirelessID);
        }

        [Fact]
        public void WoWWireless_NothingIsSentWhileTheDeviceIsNotConnected()
        {
            BusDriverWrapper.InitializeBusDriver();
            var plugin = Join(new WoW.Plugin(), WoWWirelessID);

            Assert.Null(Feed(plugin, new WoW.MousePluginSettings(), "WoWWirelessSetParams"));
        }

        [Fact]
        public void WoWWireless_SettingsSurviveSerialize()
        {
            var plugin = Join(new WoW.Plugin(), WoWWirelessID);
            var settings = new WoW.MousePluginSettings(2, 3, 12, 24, 4, 1);

            var copy = (WoW.MousePluginSettings)plugin.Deserialize(plugin.Serialize(settings));

            Assert.Equal(
                new[] { settings.LedIntensity, settings.LedPulsation, settings.CPI1, settings.CPI2, settings.PollingRate, settings.LiftDistance },
                new[] { copy.LedIntensity, copy.LedPulsation, copy.CPI1, copy.CPI2, copy.PollingRate, copy.LiftDistance });
        }

        [Fact]
        public void D3Headset_DetectorSendsSettingsToDriver()
        {
            var plugin = Join(new SSD3HeadsetPlugin(), HeadsetID);
            var mixer = new Dictionary<int, int> { { 0, 10 }, { 1, 20 }, { 2, 30 }, { 3, 40 }, { 4, 60 } };

            object[] sent = Feed(plugin, new D3HeadsetSettings(mixer, 7, 6, 30, 2, 1, true), "D3HeadsetSetParams");

            Assert.Equal(new object[] { mixer, 7, 30, 2, 1 }, sent);
        }

        [Theory]
        [InlineData(HeadsetID, 2)]
        [InlineData("VID_1038&PID_140B", 0)]
        public void D3Headset_WithoutSettingsSendsDefaults_PulsationByDeviceID(string deviceID, int pulsation)
        {
            var plugin = Join(new SSD3HeadsetPlugin(), deviceID);

            object[] sent = Feed(plugin, null, "D3HeadsetSetParams");

            Assert.Equal(D3HeadsetSettings.MakeDefault(), (Dictionary<int, int>)sent[0]);
            Assert.Equal(new object[] { 0, 50, 3, pulsation }, new[] { sent[1], sent[2], sent[3], sent[4] });
        }

        [Fact]
        public void KK_DetectorAndSetProfileSettingsSendSettingsToDriver()
        {
            var plugin = Join(new KK.Plugin(), KKID);

            object[] sent = Feed(plugin, new KK.MousePluginSettings(2, 4, 3, 1, 2), "KKSetParams");
            Assert.Equal(new object[] { KKID, 2u, 4u, 3u, 1u, 2u }, sent);

            Driver.LastParams.Remove("KKSetParams");
            plugin.SetProfileSettings(0, new KK.MousePluginSettings(1, 2, 4, 4, 3));
            Assert.Equal(new object[] { KKID, 1u, 2u, 4u, 4u, 3u }, Sent("KKSetParams"));
        }

        [Theory]
        [InlineData(KKV2ID, 7u, 5u)]
        [InlineData(KKID, 3u, 1u)]
        public void KK_WithoutSettingsSendsTheDevicesDefaults(string deviceID, uint cpiLed1, uint cpiLed2)
        {
            var plugin = Join(new KK.Plugin(), deviceID);
            var expected = new object[] { deviceID, cpiLed1, cpiLed2, 1u, 4u, 1u };

            Assert.Equal(expected, Feed(plugin, null, "KKSetParams"));

            Driver.LastParams.Remove("KKSetParams");
            plugin.SetProfileSettings(0, null);
            Assert.Equal(expected, Sent("KKSetParams"));
        }
    }
}
