using System;
using System.Windows.Forms;

namespace PluginAbstract
{
    /// <summary>
    /// Tells that a trigger editor was closed, and whether with OK or Cancel.
    /// </summary>
    public class SSDoneEventArgs : EventArgs
    {
        public SSDoneEventArgs(DialogResult dialogResult)
        {
            DialogResult = dialogResult;
        }

        public DialogResult DialogResult { get; }
    }
}
