using System;
using IxreRia.Actions;

namespace IxreRia.CommunicationsManager
{
    /// <summary>
    /// An external-program step of a macro ran on the device; command is what to start.
    /// </summary>
    public delegate void OnExternalExecuteRequestHandler(string command);

    /// <summary>
    /// A clipboard step of a macro ran on the device.
    /// </summary>
    public delegate void OnClipboardActionRequestedHandler(ClipboardAction clipboardAction);
}
