/*
 * Translates lighting settings into one parameter table and hands it to the bus driver. Initialize
 * falls back to default settings, then builds five entries keyed 0 to 4: four regular layers and,
 * at key 4, the sleep layer. Each entry is a list of eight ints with colors packed by colorToOle2.
 * The finished table goes to the driver singleton in a single call. The class holds no fields, so
 * each instance keeps no state between calls.
 */
using System;
using System.Collections.Generic;

using ISSPlugin;

using Localization;

using Utilities;

using DriverCommunication;

namespace IxreRia.Devices
{
  /// <summary>
  /// Implementation of MSIGT72Detector
  /// </summary>
  public class MSIGT72Detector : ISSDetector, IDisposable
  {
    #region ISSDetector Members
    /// <summary>
    /// Creates an instance of MSIGT72Detector
    /// </summary>
    /// <returns>returns the instance of created MSIGT72Detector</returns>
    public static MSIGT72Detector CreateInstance()
    {
      // Each call returns a separate detector; since there are no fields, instances share nothing.
      return new MSIGT72Detector();
    }

    /// <summary>
    /// Initialize the device detector
    /// </summary>
    /// <param name="triggers2ActionIDs">Maps the details of triggers to the action Ids mapping</param>
    /// <param name="onStatisticsCallback">Callback handler for statistics event</param>
    /// <param name="onActionCallback">Callback handler for trigger event</param>
    /// <param name="settings">Engine settings</param>
    /// <param name="isInGameMode">Specifies whether the SDK is in game play mode or test screen mode</param>
    public void Initialize(Dictionary<object, int> triggers2ActionIDs, OnStatisticsEvent onStatisticsCallback, OnActionEvent onActionCallback,
                          object settings, bool isInGameMode)
    {
      // A null settings object, or one of another type, gives a fresh default MSIGT72Settings, so
      // Initialize always has settings to read.
      MSIGT72Settings msiGT72Settings = settings as MSIGT72Settings;
      if (msiGT72Settings == null)
      {
        //Use default settings
        msiGT72Settings = new MSIGT72Settings();
      }

      // Keys 0 to 3 hold the regular layers and key 4 the sleep layer. Every list keeps the same
      // order: mode, Z1And4, Z2, Z3, Z5And6, Z7, dual color 1, dual color 2.
      Dictionary<uint, List<int>> msiGT72Params = new Dictionary<uint, List<int>>();

      // Layers is read at indices 0 to 3, so it needs at least four entries or the indexing fails.
      for (uint layerIndex = 0; layerIndex < 4u; layerIndex++)
      {
        // Every color slot starts at 0, so slots the chosen mode doesn't use are sent as 0. A mode
        // matching no case below sends only its mode value with seven zero colors.
        int z1And4Color = 0;
        int z2Color = 0;
        int z3Color = 0;
        int z5And6Color = 0;
        int z7Color = 0;
        int dualColor1 = 0;
        int dualColor2 = 0;
        // Normal, breathing and wave fill the five zone slots. Dual color fills only the two dual
        // slots. Gaming puts GamingColor in the Z1And4 slot alone.
        switch (msiGT72Settings.Layers[layerIndex].ColorMode)
        {
          case MSIGT72ColorModeEnum.MsiLedNormal:
          case MSIGT72ColorModeEnum.MsiLedBreathing:
          case MSIGT72ColorModeEnum.MsiLedWave:
            z1And4Color = colorToOle2(msiGT72Settings.Layers[layerIndex].Z1And4Color.R, msiGT72Settings.Layers[layerIndex].Z1And4Color.G, msiGT72Settings.Layers[layerIndex].Z1And4Color.B);
            z2Color = colorToOle2(msiGT72Settings.Layers[layerIndex].Z2Color.R, msiGT72Settings.Layers[layerIndex].Z2Color.G, msiGT72Settings.Layers[layerIndex].Z2Color.B);
            z3Color = colorToOle2(msiGT72Settings.Layers[layerIndex].Z3Color.R, msiGT72Settings.Layers[layerIndex].Z3Color.G, msiGT72Settings.Layers[layerIndex].Z3Color.B);
            z5And6Color = colorToOle2(msiGT72Settings.Layers[layerIndex].Z5And6Color.R, msiGT72Settings.Layers[layerIndex].Z5And6Color.G, msiGT72Settings.Layers[layerIndex].Z5And6Color.B);
            z7Color = colorToOle2(msiGT72Settings.Layers[layerIndex].Z7Color.R, msiGT72Settings.Layers[layerIndex].Z7Color.G, msiGT72Settings.Layers[layerIndex].Z7Color.B);
            break;
          case MSIGT72ColorModeEnum.MsiLedDualColor:
            dualColor1 = colorToOle2(msiGT72Settings.Layers[layerIndex].DualModeColor1.R, msiGT72Settings.Layers[layerIndex].DualModeColor1.G, msiGT72Settings.Layers[layerIndex].DualModeColor1.B);
            dualColor2 = colorToOle2(msiGT72Settings.Layers[layerIndex].DualModeColor2.R, msiGT72Settings.Layers[layerIndex].DualModeColor2.G, msiGT72Settings.Layers[layerIndex].DualModeColor2.B);
            break;
          case MSIGT72ColorModeEnum.MsiLedGaming:
            z1And4Color = colorToOle2(msiGT72Settings.Layers[layerIndex].GamingColor.R, msiGT72Settings.Layers[layerIndex].GamingColor.G, msiGT72Settings.Layers[layerIndex].GamingColor.B);
            z2Color = 0;
            z3Color = 0;
            z5And6Color = 0;
            z7Color = 0;
            break;
        }
        // The mode enum goes in as its integer value. Dictionary.Add throws on a repeated key;
        // each index from 0 to 3 is added once per call.
        msiGT72Params.Add(layerIndex, new List<int>() { (int)msiGT72Settings.Layers[layerIndex].ColorMode, z1And4Color, z2Color, z3Color, z5And6Color, z7Color, dualColor1, dualColor2 });
      }

      // The sleep layer is packed the same way but is matched against the sleep modes; the
      // sleep-off mode still packs all five zone colors.
      int slpZ1And4Color = 0;
      int slpZ2Color = 0;
      int slpZ3Color = 0;
      int slpZ5And6Color = 0;
      int slpZ7Color = 0;
      int slpDualColor1 = 0;
      int slpDualColor2 = 0;
      switch (msiGT72Settings.SleepLayer.ColorMode)
      {
        case MSIGT72ColorModeEnum.MsiLedSleepOff:
        case MSIGT72ColorModeEnum.MsiLedSleepBreathing:
        case MSIGT72ColorModeEnum.MsiLedSleepWave:
          slpZ1And4Color = colorToOle2(msiGT72Settings.SleepLayer.Z1And4Color.R, msiGT72Settings.SleepLayer.Z1And4Color.G, msiGT72Settings.SleepLayer.Z1And4Color.B);
          slpZ2Color = colorToOle2(msiGT72Settings.SleepLayer.Z2Color.R, msiGT72Settings.SleepLayer.Z2Color.G, msiGT72Settings.SleepLayer.Z2Color.B);
          slpZ3Color = colorToOle2(msiGT72Settings.SleepLayer.Z3Color.R, msiGT72Settings.SleepLayer.Z3Color.G, msiGT72Settings.SleepLayer.Z3Color.B);
          slpZ5And6Color = colorToOle2(msiGT72Settings.SleepLayer.Z5And6Color.R, msiGT72Settings.SleepLayer.Z5And6Color.G, msiGT72Settings.SleepLayer.Z5And6Color.B);
          slpZ7Color = colorToOle2(msiGT72Settings.SleepLayer.Z7Color.R, msiGT72Settings.SleepLayer.Z7Color.G, msiGT72Settings.SleepLayer.Z7Color.B);
          break;
        case MSIGT72ColorModeEnum.MsiLedSleepDualColor:
          slpDualColor1 = colorToOle2(msiGT72Settings.SleepLayer.DualModeColor1.R, msiGT72Settings.SleepLayer.DualModeColor1.G, msiGT72Settings.SleepLayer.DualModeColor1.B);
          slpDualColor2 = colorToOle2(msiGT72Settings.SleepLayer.DualModeColor2.R, msiGT72Settings.SleepLayer.DualModeColor2.G, msiGT72Settings.SleepLayer.DualModeColor2.B);
          break;
      }
      // Key 4 follows the loop's keys 0 to 3, so it cannot collide with them.
      msiGT72Params.Add(4u, new List<int>() { (int)msiGT72Settings.SleepLayer.ColorMode, slpZ1And4Color, slpZ2Color, slpZ3Color, slpZ5And6Color, slpZ7Color, slpDualColor1, slpDualColor2 });
      // The whole table reaches the driver only through this one call, after all five entries are
      // built.
      BusDriverWrapper.BusDriverInstance.MSIGT72SetParams(msiGT72Params);
    }

    /// <summary>
    /// Convert color to ole2
    /// </summary>
    private int colorToOle2(byte r, byte g, byte b)
    {
      // Red occupies bits 0 to 7, green bits 8 to 15 and blue bits 16 to 23, leaving the top byte
      // 0. For example, r=0x12, g=0x34, b=0x56 gives 0x00563412. The largest result is 0x00FFFFFF,
      // so the value is never negative.
      int ret = 0;
      ret |= r;
      ret |= g << 8;
      ret |= b << 16;
      return ret;
    }

    /// <summary>
    /// Set the SetStatisticsMode
    /// </summary>
    /// <param name="mode">Specify whether to enable or disable statistics mode</param>
    public void SetStatisticsMode(bool mode)
    {
    }

    /// <summary>
    /// Dispose the MSIGT72Detector instance
    /// </summary>
    public void Dispose()
    {
    }
    #endregion
  }
}
