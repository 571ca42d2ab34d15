using System;
using IxreRia.Actions;
using IxreRia.BLManager.Entities;

namespace IxreRia.BLManager
{
    /// <summary>
    /// Asks the GUI for a short notification window, for example when a device is connected.
    /// </summary>
    public delegate void OnShowNotificationWindowHandler(string title, string message);

    /// <summary>
    /// The tray tooltip and icon change. A null message keeps the tooltip as it is.
    /// </summary>
    public delegate void OnTrayNotificationChangedHandler(string message, TrayIconStatus status);

    public delegate void OnRebootNeededHandler();

    public delegate void OnShutdownNeededHandler();

    /// <summary>
    /// A macro asks to start an external program; command is the program and its arguments.
    /// </summary>
    public delegate void OnExternalActionExecuteHandler(string command);

    /// <summary>
    /// A macro asks to type the clipboard text.
    /// </summary>
    public delegate void OnClipboardActionExecuteHandler(ClipboardAction clipboardAction);

    /// <summary>
    /// The driver asks the program to exit.
    /// </summary>
    public delegate void OnExternalExitRequestHandler();

    /// <summary>
    /// The charge or charging mode of the wireless mouse changed.
    /// </summary>
    public delegate void OnWoWWirelessBatteryStateChangedHandler();

    /// <summary>
    /// Device or driver state changed: the GUI may offer to save the profile being edited.
    /// </summary>
    public delegate void OfferToSaveEventHandler();

    public delegate void ReloadDeviceListEventHandler();

    public delegate void ReloadProfileCategoriesPanelEventHandler();

    public delegate void ReloadMappingsEventHandler(bool keepSelection);

    /// <summary>
    /// Selects an action in the editor.
    /// </summary>
    public delegate void SelectActionEventHandler(Entities.Action action, bool isDefault);

    /// <summary>
    /// Selects the hotspot of a mapping in the editor.
    /// </summary>
    public delegate void SelectHotSpotEventHandler(Mapping mapping);

    /// <summary>
    /// The GUI skin fitting the device that was connected.
    /// </summary>
    public delegate void SkinRequestHandler(SkinRequestEnum skin);
}
