using System;
using SSEngineWinGui;

namespace RenmeRia
{
  public partial class TrayWindow
  {
    /// <summary>
    /// The settings dialog shows the start-up state that ConfigClass keeps; what it saves is
    /// stored here: the auto-update switch as the tray menu stores it, the start-up state in
    /// ConfigClass.
    /// </summary>
    private void InitSettings()
    {
      GuiManager.GuiState = ConfigClass.ConfData.GuiState;
      GuiManager.OnSettingsSaved += new GuiManager.SettingsSavedEventHandler(this.GuiManager_OnSettingsSaved);
    }

    private void GuiManager_OnSettingsSaved(bool autoCheckUpdates, int guiState)
    {
      if (this.mnuAutoCheckUpdates.Checked != autoCheckUpdates)
        this.mnuAutoCheckUpdates_Click((object)this, EventArgs.Empty);
      ConfigClass.ConfData.GuiState = guiState;
      ConfigClass.SaveConf();
    }
  }
}
