using System.IO;

namespace SpeechRecognitonLib
{
    /// <summary>
    /// A memory stream that stays open when a writer wrapped around it closes it, so its bytes
    /// can still be taken afterwards.
    /// </summary>
    public class NoCloseMS : MemoryStream
    {
        public override void Close()
        {
        }

        public MemoryStream GetMS()
        {
            return this;
        }
    }
}
