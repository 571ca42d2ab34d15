using System;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using DriverCommunication;
using Localization;
using Utilities;
using System.Collections.Generic;

namespace IxreRia.FirmwareFlasher
{
    /// <summary>
    /// Class providing functions to flash the harware.
    /// </summary>
    public static class FlasherUtils
    {
		/// <summary>
		/// Message box from othe thread event.
		/// </summary>
		public static event ShowResultMessageBoxFromOtherThreadEventHandler ShowResultMessageBoxFromOtherThreadEvent;

		/// <summary>
		/// The subfolder in the appdata folder.
		/// </summary>
		private const string SteelSeriesSubfolderInAppData = @"SteelSeries\SteelSeries Engine";
		/// <summary>
		/// Name of the firmware folder.
		/// </summary>
		private const string FirmwareFolder = "Firmware";
		/// <summary>
		/// Firmware file extension.
		/// </summary>
		private const string FirmwareFileExt = "*.bin";
		/// <summary>
		/// Repair tool name.
		/// </summary>
		private const string UpgradeFixTool = "SSEFix.exe";

		/// <summary>
		/// Gets data folder path, eg "C:\ProgramData\SteelSeries\SteelSeries Engine\Firmware"
		/// </summary>
		/// <returns>Program data + Firmware.</returns>
		private static string GetDataFolder()
		{
			string path;

			path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			path = Path.Combine(path, SteelSeriesSubfolderInAppData);
			path = Path.Combine(path, FirmwareFolder);

			return path;
		}
		/// <summary>
		/// Delegate called when reporting progress.
		/// </summary>
		/// <param name="progress"></param>
		/// <returns></returns>
		public delegate bool OnProgress(double progress, Operations operationID, string message);

		/// <summary>
		/// Types of operations.
		/// </summary>
		public enum Operations
		{
			/// <summary>
			/// Flashing operation.
			/// </summary>
			Flash,
			/// <summary>
			/// Verifying operation.
			/// </summary>
			Verify,
			/// <summary>
			/// Error message.
			/// </summary>
			Error
		};

		/// <summary>
		/// Blocks the calling thread for over 20 seconds plus burn time; call it off the UI thread.
		/// </summary>
		public static bool FlashFirmwareBootMode(OnProgress progress, Dispatcher d)
		{
			BusDriverWrapper bm = BusDriverWrapper.BusDriverInstance;

			if (bm.KeyboardInBootMode == false)
			{
				progress(0, Operations.Error, new LString("58ae4fbe-33d8-46b0-a82b-2fc82c0fb5ce", "Keyboard is not in boot mode").Translated);
				return false;
			}

			// The firmware file must have this hardware version in its name and a firmware number
			// of at least 115.
			uint cHardwareVersionSupported = 102;

			// Set before any file check, so it is true even when no firmware is found.
			BusDriverWrapper.IsFlashed = true;

			// Get latest file version that is equal or superior to ("compatible") hardware version on device to update (nr)
			string newFirmwareFileName = GetNewFirmwareFileName(115, cHardwareVersionSupported);

			if (newFirmwareFileName == null)
			{
				progress(0, Operations.Error, new LString("7a80fb2d-3117-4560-862d-5c3bad86c946", "New firmware file not found").Translated);
				return false;
			}
			bool burnError = false;
			bool done = false;

			// The handler is added on each call and never removed, so earlier handlers also fire
			// on later burns.
			bm.OnBurnProgress += delegate (uint percent, uint status)
				{
					if (status != 0)
					{
						progress(0, Operations.Error, new LString("3ed65770-102c-4f1d-b861-9a13e723d49d", "Burning process failed").Translated);
						burnError = true;
						done = true;
						return;
					}

					progress((float)percent / 100, Operations.Flash, "");

					// Mark as done.
					if (percent == 100)
					{
						progress(1, Operations.Flash, new LString("1416d6df-461c-450f-a02d-82d0aab7c297", " done").Translated);
						done = true;
					}
				};

			// Fixed wait before starting the burn.
			Thread.Sleep(11000);

			//Continue flashing
			bm.UpdateFlash(newFirmwareFileName);

			// Only a burn callback ends this loop; if the driver never reports 100 or an error, it
			// never returns.
			while (!done)
			{
				// This should not take infinite time
				Thread.Sleep(1000);
			}
			Thread.Sleep(2000);

			bm.CMP_WaitNoPendingInstallEvents();

			Thread.Sleep(10000);

			// A boot-mode device still present after the waits means the update did not take; the
			// repair tool is then launched.
			CheckIfUpgradeFailed();

			return !burnError;
		}

		private static void CheckIfUpgradeFailed()
		{
			BusDriverWrapper bm = BusDriverWrapper.BusDriverInstance;
			if (bm.CheckIfBootmodeDeviceExists())
			{
				if (ShowResultMessageBoxFromOtherThreadEvent != null)
				{
					ShowResultMessageBoxFromOtherThreadEvent(new LString("7f33b720-d869-4fd1-8e86-458a979104b8", "Shift firmware update has failed. Press OK to launch the repair tool and fix it").Translated);
				}
				try
				{
					// Started by bare name, so the file is resolved from the working directory or
					// PATH.
					System.Diagnostics.Process.Start(UpgradeFixTool);
				}
				catch (Exception exc)
				{
					LogWriter.LogSystem(exc.ToString());
					if (ShowResultMessageBoxFromOtherThreadEvent != null)
					{
						ShowResultMessageBoxFromOtherThreadEvent(new LString("59483388-4453-43f8-b9a6-8f0b4566744d", "Failed launching repair tool, please contact SteelSeries support.").Translated);
					}
				}
			}
		}

		/// <summary>
		/// Updates the first outdated V2 keyboard found; the loop breaks after one, so the list
		/// holds at most one ID.
		/// </summary>
		public static bool FlashFirmware(OnProgress progress, Dispatcher d)
		{
			BusDriverWrapper bm = BusDriverWrapper.BusDriverInstance;

			if (bm.BusDriverState == false)
			{
				progress(0, Operations.Error, new LString("8eda5d1f-4f70-4e37-b80f-4e0a218310bc", "Driver is not connected").Translated);
				return false;
			}

			// Enumerate devices 
			List<uint> outdatedDeviceIDs = new List<uint>();

			bool foundOutdatedDevice = false;
			uint numDevices = bm.EnumerateDevices();

			// Only used when no version is manually specificed
			uint deviceFWV = 102;

			// For each device
			for (uint i = 0; i < numDevices; ++i)
			{
				// Get its ID
				uint deviceID = bm.GetDeviceID(i);

				// If the device has V2 guts
				string hardwareID = bm.GetHardwareID(deviceID);
				DeviceHID hid = new DeviceHID(hardwareID);

				if (BusDriverWrapper.DeviceIsZboardV2(hid))
				{
					// Now check if it is uptodate 
					bool? isUpToDate = bm.V2IsUptoDate(deviceID);

					// A null answer (state unknown) is not treated as outdated.
					if (isUpToDate == false)
					{
						// Get device hw & fw versions 
						uint deviceHWV;
						bm.GetVersion(deviceID, out deviceHWV, out deviceFWV);

						foundOutdatedDevice = true;
						outdatedDeviceIDs.Add(deviceID);
						break;
					}
				}
			}

			// Set even when nothing needs flashing.
			BusDriverWrapper.IsFlashed = true;

			if (foundOutdatedDevice == false)
			{
				progress(0, Operations.Error, new LString("0236f8b5-cb92-482d-998e-57d2746c6096", "No outdated devices found").Translated);
				return false;
			}


			// Get the firmware file to burn
			string newFirmwareFileName = GetNewFirmwareFileName(115,
																																deviceFWV);

			if (newFirmwareFileName == null)
			{
				progress(0, Operations.Error, new LString("7a80fb2d-3117-4560-862d-5c3bad86c946", "New firmware file not found").Translated);
				return false;
			}

			bool burnError = false;

			bool done = false;
			// The shared done flag is never reset, so a second device in the list would skip
			// waiting.
			bm.OnBurnProgress += delegate (uint percent, uint status)
			{
				if (status != 0)
				{
					progress(0, Operations.Error, new LString("3ed65770-102c-4f1d-b861-9a13e723d49d", "Burning process failed").Translated);
					burnError = true;
					done = true;
					return;
				}

				progress((float)percent / 100, Operations.Flash, "");

				if (percent == 100)
				{
					progress(1, Operations.Flash, new LString("1416d6df-461c-450f-a02d-82d0aab7c297", " done").Translated);
					done = true;
				}
			};

			// Iterate the list
			foreach (uint deviceID in outdatedDeviceIDs)
			{
				// Disconnect from bus driver first
				bm.Disconnect();

				// Reboot device into boot mode
				bm.RebootZBoardIntoBootMode(deviceID);

				// Fixed wait for the device to come back in boot mode before the burn starts.
				Thread.Sleep(11000);

				// Upgrade the device
				bm.UpdateFlash(newFirmwareFileName);

				// Do it, but wait for end
				while (!done)
				{
					// This should not take infinite time
					Thread.Sleep(1000);
				}
				Thread.Sleep(2000);

				bm.CMP_WaitNoPendingInstallEvents();

				// Reconnect runs on the dispatcher thread, and Invoke blocks until it finishes.
				d.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => { bm.Reconnect(); }));

				CheckIfUpgradeFailed();

				// After reconnecting, V1 boards have all macros cleared.
				bm.RunAction(delegate (string hardwareID, uint currentDeviceID)
				{
					DeviceHID hid = new DeviceHID(hardwareID);
					// Is device Sides?
					if (BusDriverWrapper.DeviceIsZboardV1(hid))
					{
						// Yes, it is, so clear all macros that may be left becaused of the bug
						bm.ClearAllMacros(currentDeviceID);
					}
				});
			}

			return !burnError;
		}

		/// <summary>
		/// Gets the name of the hardware name given number and version.
		/// </summary>
		/// <param name="nr">Number of the hardware.</param>
		/// <param name="hardwareVersionSupported">Hardware version.</param>
		/// <returns>Firmware file name or null if none. This is the full path.</returns>
		private static string GetNewFirmwareFileName(uint nr, uint hardwareVersionSupported)
		{
			// E.g name: 71.101.bin
			string dataFolder = GetDataFolder();
			string latestPath = null;
			int latestVersion = -1;

			// For each bin found
			foreach (string file in Directory.GetFiles(dataFolder, FirmwareFileExt))
			{
				// Get filename
				string fileName = Path.GetFileNameWithoutExtension(file);
				string[] nameParts = fileName.Split(".".ToCharArray());

				if (nameParts.Length != 2)
				{
					continue;
				}
				// Capture the last part which is a reprensative interger version
				string hardwareVersion = nameParts[1];

				// Is it the device we expect
				int firmwareVersion;

				if (int.TryParse(hardwareVersion, out firmwareVersion) == false)
				{
					continue;
				}

				if (firmwareVersion != (int)hardwareVersionSupported)
				{
					continue;
				}

				// Is it the firmware we expect
				string version = nameParts[0];
				int number;

				// Can be converted to our format
				if (int.TryParse(version, out number) == false)
				{
					continue;
				}

				// Is this path versin higher than what we have?
				if (number >= latestVersion)
				{
					latestPath = file;
					latestVersion = number;
				}
			}

			if (latestVersion < (int)nr)
			{
				return null;
			}

			return latestPath;
		}
		#region CheckFirmware
		public static event EventHandler OnCheckFirmware;

		/// <summary>
		/// Raisese the check firmware event.
		/// </summary>
		internal static void CheckFirmware()
		{
			if (OnCheckFirmware != null)
			{
				OnCheckFirmware(null, EventArgs.Empty);
			}
		}
		#endregion
	}
}
