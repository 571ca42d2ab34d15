using System;

namespace IxreRia
{
    /// <summary>
    /// The button the user pressed in a message box shown for the engine.
    /// </summary>
    public enum WPFMessageBoxResult
    {
        Ok,
        Yes,
        No
    }

    /// <summary>
    /// The buttons a message box offers.
    /// </summary>
    public enum WPFMessageBoxButtons
    {
        OK,
        YesNo
    }

    /// <summary>
    /// The picture shown beside the message.
    /// </summary>
    public enum WPFMessageBoxImage
    {
        Alert,
        Asterisk,
        Hand
    }

    /// <summary>
    /// The answer of a message box that also offers a "show this next time" check box.
    /// </summary>
    public class WPFMessageBoxComboResult
    {
        public WPFMessageBoxResult Result { get; set; }
        public bool ShowNextTime { get; set; }
    }

    /// <summary>
    /// Raised by engine code running on a worker thread to have the GUI show a message box and
    /// return the user's answer.
    /// </summary>
    public delegate WPFMessageBoxResult ShowResultMessageBoxFromOtherThreadEventHandler(string message);

    public delegate WPFMessageBoxResult ShowResultMessageBoxFromOtherThreadEventHandler2(string message, WPFMessageBoxButtons buttons, WPFMessageBoxImage image);

    public delegate WPFMessageBoxResult ShowResultMessageBoxFromOtherThreadEventHandler3(string message, string caption, WPFMessageBoxButtons buttons, WPFMessageBoxImage image);

    public delegate WPFMessageBoxComboResult ShowResultMessageBoxFromOtherThreadEventHandler4(string message, WPFMessageBoxButtons buttons, WPFMessageBoxImage image, bool showCheckbox);
}
