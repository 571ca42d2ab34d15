using System;
using System.Collections.Generic;

namespace ISSPlugin
{
    /// <summary>
    /// A device plug-in as the engine loads it: it names the driver it needs, gets the driver
    /// instance and the device's hardware id from the host, and gives the host its detector and
    /// editors. Serialize/Deserialize store its trigger and settings objects in the database.
    /// </summary>
    public interface ISSPlugin
    {
        ISSEditor GetEditor();
        ISSDetector GetDetector();
        bool TestPrerequisities(out Dictionary<int, string> testResults);
        ISSSettingsEditor GetSettingsEditor();
        string GetDriverID();
        int InitializeDriverInstance(string driverID, out string error);
        object DriverInstance { get; set; }
        string DeviceID { get; set; }
        byte[] Serialize(object obj);
        object Deserialize(byte[] data);
    }

    /// <summary>Edits one object (a trigger or a settings object) that the host stores.</summary>
    public interface ISSEditor
    {
        void Load(object data);
        object Save();
        event EventHandler OnStateChange;
        bool IsValidSaveState();
    }

    public interface ISSSettingsEditor : ISSEditor
    {
        bool IsEdited();
    }

    /// <summary>
    /// Watches a device for the triggers of the active profile and reports actions and
    /// statistics to the host.
    /// </summary>
    public interface ISSDetector : IDisposable
    {
        void Initialize(Dictionary<object, int> triggers2ActionIDs, OnStatisticsEvent onStatisticsCallback, OnActionEvent onActionCallback, object settings, bool isInGameMode);
        void SetStatisticsMode(bool mode);
    }

    /// <summary>A device that keeps numbered profiles of its own.</summary>
    public interface ISSHardwareProfiles
    {
        object GetProfileSettings(int nr);
        void SetProfileSettings(int nr, object settings);
    }

    public delegate void OnStatisticsEvent(ISSDetector detector, int timeStamp, int hid, int page, string genericName, string customTriggerName, bool isPress);

    public delegate void OnActionEvent(ISSDetector detector, object trigger, int action);

    public delegate void MesureKeyEventHandler(uint id, uint usagePage, uint usageID, bool isPress, uint clickTime);

    public delegate void MesureMouseEventHandler(uint id, int moveX, int moveY, int moveW);

    public delegate void ConnectEventHandler(int id, bool isConnect, int device);

    /// <summary>The driver calls that the plug-ins make on the host's device driver.</summary>
    public interface ISSDriverWrapper
    {
        event ConnectEventHandler Connect;
        event MesureKeyEventHandler MesureKey;
        event MesureMouseEventHandler MesureMouse;

        uint EnumerateDevices();
        uint GetDeviceID(uint index);
        string GetHardwareID(uint id);
        void SetMesureMode(uint id, bool mode);

        void WoWWirelessSetParams(uint cpi1, uint cpi2, uint intensity, uint pulsation, uint polling, uint lift, bool isInGameMode);
        void D3HeadsetSetParams(Dictionary<int, int> mixer, int preamp, int mic, int intensity, int pulsation);
        void KKSetParams(string hardwareID, uint cpiLed1, uint cpiLed2, uint cpiIntensity1, uint cpiIntensity2, uint pollingRate);

        void SetWOWBackColor(uint id, ushort red, ushort green, ushort blue);
        void SetWOWLightIntensity(uint id, ushort intensity);
        void SetWOWLightPulsation(uint id, ushort pulsation);
        void X2SetParams(int profileNr, byte[] bitmap, uint exactLift, uint cpiLed1On, uint cpiLed2Off, bool hardwareAccell, uint illumnationIntensity, uint illumnationPulsation, uint lcdBrightness, uint lcdContrast, uint pollingRate, uint ssEtaim, uint ssExtAccel, uint ssFreeMove, byte wheelR, byte wheelG, byte wheelB, byte logoR, byte logoG, byte logoB, byte dpiHiR, byte dpiHiG, byte dpiHiB, byte dpiLoR, byte dpiLoG, byte dpiLoB, bool disableIllumination);
        void X2GetParams(int profileNr, out byte[] bitmap, out uint exactLift, out uint cpiLed1On, out uint cpiLed2Off, out bool hardwareAccell, out uint illumnationIntensity, out uint illumnationPulsation, out uint lcdBrightness, out uint lcdContrast, out uint pollingRate, out uint ssEtaim, out uint ssExtAccel, out uint ssFreeMove, out byte wheelR, out byte wheelG, out byte wheelB, out byte logoR, out byte logoG, out byte logoB, out byte dpiHiR, out byte dpiHiG, out byte dpiHiB, out byte dpiLoR, out byte dpiLoG, out byte dpiLoB, out bool disableIllumination);
    }
}
