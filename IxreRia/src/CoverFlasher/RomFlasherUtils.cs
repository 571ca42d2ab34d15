/*
 * Finds the connected devices whose ROM the bus driver reports as outdated and rewrites their
 * firmware one at a time, reporting progress through a caller-supplied callback. FlashFirmware
 * first checks the driver connection and collects outdated ids with GetOutdatedDevices. It then
 * disconnects and flashes each device, reconnects on the given dispatcher, and finally enumerates
 * again to decide whether it succeeded. Messages meant for the user go out through
 * ShowResultMessageBoxFromOtherThreadEvent instead of being shown directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DriverCommunication;
using Localization;

namespace IxreRia.CoverFlasher
{
    public static class RomFlasherUtils
    {
        #region Publics & Delegates

        /// <summary>
        /// Progress runs from 0 to 1 per device in FlashFirmware (0 before writing, 1 after);
        /// FlashFirmware does not read the bool the handler returns.
        /// </summary>
        public delegate bool OnProgress(double progress, Operations operationID, string message);

        public enum Operations
        {
            Flash,
            Verify,
            Error
        }

        #endregion

        #region Privates

        private const string SteelSeriesSubfolderInAppData = "SteelSeries\\SteelSeries Engine";
        private const string FirmwareFolder = "ROM";
        private const string FirmwareFileExt = "*.asm";
        private const string UpgradeFixTool = "FixRom.exe";
        private const string Sepparator = "-";
        /// <summary>
        /// Backing delegate for the public event below; this class invokes it directly and checks
        /// it for null first, since no handler may be attached.
        /// </summary>
        private static ShowResultMessageBoxFromOtherThreadEventHandler showResultMessageBoxFromOtherThreadEvent;
        #endregion

        /// <summary>
        /// Event invoked from the worker thread to request showing of an 
        /// message box on the calling thread dispachter
        /// </summary>
        public static event ShowResultMessageBoxFromOtherThreadEventHandler ShowResultMessageBoxFromOtherThreadEvent
        {
            add { showResultMessageBoxFromOtherThreadEvent += value; }
            remove { showResultMessageBoxFromOtherThreadEvent -= value; }
        }
        #region Upgrade Methods

        /// <summary>
        /// Builds the path as common application data, then the vendor subfolder constant, then
        /// FirmwareFolder.
        /// </summary>
        private static string GetDataFolder()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), SteelSeriesSubfolderInAppData);
            folder = Path.Combine(folder, FirmwareFolder);
            return folder;
        }

        /// <summary>
        /// Acts only when the driver still reports the device id as running an old ROM. It requests
        /// a message box, then starts the repair tool by its bare file name, so the tool must be
        /// found relative to the working directory or on the search path. A failed start is logged
        /// and a second message is requested.
        /// </summary>
        private static void CheckIfUpgradeFailed(uint id)
        {
            var driver = BusDriverWrapper.BusDriverInstance;
            if (driver.CheckIfDeviceIsOldROM(id))
            {
                if (showResultMessageBoxFromOtherThreadEvent != null)
                {
                    showResultMessageBoxFromOtherThreadEvent(new LString("7f33b720-d869-4fd1-8e86-458a979104b8", "Shift firmware update has failed. Press OK to launch the repair tool and fix it").Translated);
                }

                try
                {
                    System.Diagnostics.Process.Start(UpgradeFixTool);
                }
                catch (Exception ex)
                {
                    Utilities.LogWriter.LogSystem(ex.ToString());
                    if (showResultMessageBoxFromOtherThreadEvent != null)
                    {
                        showResultMessageBoxFromOtherThreadEvent(new LString("59483388-4453-43f8-b9a6-8f0b4566744d", "Failed launching repair tool, please contact SteelSeries support.").Translated);
                    }
                }
            }
        }

        /// <summary>
        /// Determines if a cover requires an update
        /// </summary>
        /// <returns>True if at least one cover requires an update</returns>
        public static bool HasOutdatedDevices()
        {
            return GetOutdatedDevices().Count > 0;
        }

        /// <summary>
        /// Update the device firmware
        /// </summary>
        /// <param name="progress"></param>
        public static bool FlashFirmware(OnProgress progress, System.Windows.Threading.Dispatcher d)
        {
            var busDriver = BusDriverWrapper.BusDriverInstance;
            // Without a connected driver nothing is enumerated: the callback gets Error at
            // progress 0 and the method returns false.
            if (busDriver.BusDriverState == false)
            {
                progress(0, Operations.Error, new LString("8eda5d1f-4f70-4e37-b80f-4e0a218310bc", "Driver is not connected").Translated);
                return false;
            }

            var outdatedDevices = GetOutdatedDevices();
            // IsFlashed is set before the empty-list check, so it is true even when the method
            // returns false because no device is outdated.
            BusDriverWrapper.IsFlashed = true;
            if (outdatedDevices.Count <= 0)
            {
                progress(0, Operations.Error, new LString("0236f8b5-cb92-482d-998e-57d2746c6096", "No outdated devices found").Translated);
                return false;
            }

            var upgradeHasFailed = false;
            foreach (var id in outdatedDevices)
            {
                //outdated device found: flash
                busDriver.Disconnect();
                // The ROM number is read per device and turned into its string id, which selects
                // the update file that UpdateKeyset writes to the device.
                uint rom = BusDriverWrapper.BusDriverInstance.GetROMNR(id);
                var stringROM = BusDriverWrapper.ToStringRomID(rom);
                var fileName = BusDriverWrapper.BusDriverInstance.GetRomUpdateFile(stringROM);

                progress(0, Operations.Flash, new LString("{472e3e2d-efbd-4131-8519-8d1e1a99a58d}", "Writing").Translated);
                
                BusDriverWrapper.BusDriverInstance.UpdateKeyset(id, fileName);
                progress(1, Operations.Flash, new LString("{6284fdc6-fd17-46e8-89e3-795a1f8e64bd}", "Done").Translated);
                // Blocks the calling thread for two seconds after each device, so three outdated
                // devices take at least six seconds.
                Thread.Sleep(2000);

                // Invoke is synchronous, so the loop moves on to the next device only after
                // Reconnect has finished on the dispatcher's thread.
                d.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new System.Action( ()=>busDriver.Reconnect()));
            }
            // Success is decided by enumerating again: if any device is still reported outdated,
            // the method returns false.
            upgradeHasFailed = CheckIfUpgradeFailed();

            return upgradeHasFailed == false;
        }

        private static List<uint> GetOutdatedDevices()
        {
            List<uint> outdatedDevIDs = new List<uint>();
            uint nrDevs = BusDriverWrapper.BusDriverInstance.EnumerateDevices();
            for (uint i = 0; i < nrDevs; i++)
            {
                uint id = BusDriverWrapper.BusDriverInstance.GetDeviceID(i);
                uint rom = BusDriverWrapper.BusDriverInstance.GetROMNR(id);
                bool outdated = BusDriverWrapper.BusDriverInstance.DeviceROMIsOutdated(rom);
                if (outdated)
                {
                    outdatedDevIDs.Add(id);
                }
            }

            return outdatedDevIDs;
        }

        /// <summary>
        /// Determines if the last upgrade has failed: true while a device still reports
        /// an outdated ROM.
        /// </summary>
        /// <returns></returns>
        private static bool CheckIfUpgradeFailed()
        {
            return HasOutdatedDevices();
        }

        /// <summary>
        /// Picks from the ROM folder the *.asm file named "&lt;minor&gt;.&lt;hardware&gt;" whose
        /// hardware part equals hardwareVersionSupported and whose minor part is largest; because
        /// of &gt;=, a later-listed file wins a tie. Names that do not split into exactly two
        /// integers are skipped. Example: with files 5.2, 7.2 and 9.3 and hardware 2, file 7.2 is
        /// chosen; nr 6 returns its path and nr 8 returns null.
        /// </summary>
        private static string GetNewFirmwareFileName(uint nr, uint hardwareVersionSupported)
        {
            var firmwareFolder = GetDataFolder();
            string fileName = null;
            int currentMinor = -1;

            foreach (string file in Directory.GetFiles(firmwareFolder, FirmwareFileExt))
            {
                var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(file);
                var parts = fileNameWithoutExtension.Split(".".ToCharArray());
                if (parts.Length == 2)
                {
                    var hardwareVersionStr = parts[1];
                    int hardwareVersionValue;
                    if (int.TryParse(hardwareVersionStr, out hardwareVersionValue)
                            && hardwareVersionValue == hardwareVersionSupported)
                    {
                        var romMinGR = parts[0];
                        int romMinGRVal;
                        if (int.TryParse(romMinGR, out romMinGRVal)
                                && romMinGRVal >= currentMinor)
                        {
                            fileName = file;
                            currentMinor = romMinGRVal;
                        }
                    }
                }
            }

            // currentMinor stays -1 when nothing matches; compared with the uint nr, both sides
            // widen to long, so -1 >= nr is false and the method returns null.
            if (currentMinor >= nr)
                return fileName;
            return null;
        }
        #endregion

        #region ROM Utils

        /// <summary>
        /// Returns a new empty dictionary on every call; no ROM files are read here.
        /// </summary>
        internal static Dictionary<string, BusDriverWrapper.RomFILE> LoadRoms()
        {
           return new Dictionary<string, BusDriverWrapper.RomFILE>();
        }

        /// <summary>
        /// Expects a name like "A-B.ext": the part before the extension is split on the hyphen,
        /// giving oldRom "A" and newRom "B". No hyphen, or more than one, throws ArgumentException.
        /// </summary>
        private static void SplitROMIDsFromName(string fileName, out string oldRom, out string newRom)
        {
            var parts = Path.GetFileNameWithoutExtension(fileName).Split(Sepparator.ToCharArray());
            if (parts.Length != 2)
                throw new ArgumentException("Invalid argument:file name");
            oldRom = parts[0];
            newRom = parts[1];
        }
        #endregion

        #region Firmware flasher

        public static event EventHandler OnCheckFirmware;


        internal static void CheckFirmware()
        {
            // Raises the event with a null sender and empty arguments; with no subscribers the
            // call does nothing.
            if (OnCheckFirmware != null)
            {
                OnCheckFirmware(null, EventArgs.Empty);
            }
        }
        #endregion
    }
}
