// Stand-in for the speech engine that the voice plug-in drives through S2PControl. It
// recognises nothing by itself and opens no microphone: a caller hands it words with
// S2PControl.Hear(text, confidence), and every started control raises them as SpeechToText when
// they are in its phrase list, their confidence reaches the one set with SetConfidence and
// recognition is on (PSPEnabled). The phrase list is the one SetPhraseList takes: entries
// "phrase:result;phonetics" joined by "|"; the event's text is "result|confidence".
// GetPhonetics spells a word letter by letter ("blue" gives "b l u e;").
using System;
using System.Collections.Generic;

namespace DorviVio.Language
{
    public class S2PControl
    {
        public class S2PEventArgs : EventArgs
        {
            private readonly string text;

            public string Text
            {
                get { return text; }
            }

            public S2PEventArgs(string text)
            {
                this.text = text;
            }
        }

        private static readonly List<S2PControl> started = new List<S2PControl>();

        private Dictionary<string, string> phrases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private int confidence;

        public event EventHandler<S2PEventArgs> SpeechToText;

        public S2PControl()
        {
            PSPEnabled = true;
        }

        /// <summary>
        /// Recognition is on while this is true; words heard while it is false are dropped.
        /// </summary>
        public bool PSPEnabled { get; set; }

        public void Initialize()
        {
            lock (started)
            {
                if (!started.Contains(this))
                {
                    started.Add(this);
                }
            }
        }

        public void SetPhraseList(string phraseList)
        {
            Dictionary<string, string> list = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string entry in phraseList.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string phrase = entry.Split(';')[0];
                int colon = phrase.IndexOf(':');
                string result = colon < 0 ? phrase : phrase.Substring(colon + 1);
                if (colon >= 0)
                {
                    phrase = phrase.Substring(0, colon);
                }
                list[phrase.Trim()] = result.Trim();
            }
            phrases = list;
        }

        public string GetPhonetics(string word)
        {
            return string.Join(" ", word.ToLowerInvariant().ToCharArray()) + ";";
        }

        public void SetConfidence(int confidence)
        {
            this.confidence = confidence;
        }

        public void Shutdown()
        {
            lock (started)
            {
                started.Remove(this);
            }
        }

        /// <summary>
        /// Hands the words to every started control, as if the engine had heard them with the
        /// given confidence.
        /// </summary>
        public static void Hear(string text, int confidence)
        {
            List<S2PControl> controls;
            lock (started)
            {
                controls = new List<S2PControl>(started);
            }
            foreach (S2PControl control in controls)
            {
                control.OnHeard(text, confidence);
            }
        }

        private void OnHeard(string text, int heardConfidence)
        {
            string result;
            if (!PSPEnabled || heardConfidence < confidence || !phrases.TryGetValue(text.Trim(), out result))
            {
                return;
            }
            EventHandler<S2PEventArgs> handler = SpeechToText;
            if (handler != null)
            {
                handler(this, new S2PEventArgs(result + "|" + heardConfidence));
            }
        }
    }
}
