using System;

namespace IxreRia.Actions
{
    /// <summary>
    /// The kind of a macro step. The number is written before each step when an action list is
    /// stored, so a value must never change once lists are saved with it.
    /// </summary>
    public enum ActionType
    {
        ActionKeyboard = 1,
        ActionDelay = 2,
        ActionMouseMove = 3,
        ActionSpecial = 4,
        ActionExternal = 5,
        ActionRepeat = 6,
        ActionLayerChange = 7,
        ActionLed = 8,
        ActionClipboard = 9
    }
}
